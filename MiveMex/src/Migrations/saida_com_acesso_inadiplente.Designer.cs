namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class saida_com_acesso_inadiplente : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(saida_com_acesso_inadiplente));
        
        string IMigrationMetadata.Id
        {
            get { return "202502211745476_saida_com_acesso_inadiplente"; }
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
