namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class remove_validade_visitante_de_Grupo : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(remove_validade_visitante_de_Grupo));
        
        string IMigrationMetadata.Id
        {
            get { return "202308301622038_remove_validade_visitante_de_Grupo"; }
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
