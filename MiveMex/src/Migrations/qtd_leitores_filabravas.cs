namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class qtd_leitores_filabravas : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn(
                "dbo.FilaBravas",
                "dt_insert",
                c => c.DateTime()
            );
            AddColumn(
                "dbo.FilaBravas", 
                "qtd_leitores", 
                c => c.Int()
            );
        }
        
        public override void Down()
        {
            DropColumn("dbo.FilaBravas", "qtd_leitores");
            DropColumn("dbo.FilaBravas", "dt_insert");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202312181616570_qtd_leitores_filabravas"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(qtd_leitores_filabravas));
    }
}
