namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class qtd_reserva_simultanea : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(qtd_reserva_simultanea));
        
        string IMigrationMetadata.Id
        {
            get { return "202505191438171_qtd_reserva_simultanea"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
