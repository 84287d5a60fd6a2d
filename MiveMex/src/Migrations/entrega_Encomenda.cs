namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class entrega_Encomenda : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(entrega_Encomenda));
        
        public override void Up()
        {
            CreateTable(
                "dbo.EntregaEtiqueta",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        entregador_id_ext = c.Int(nullable: false),
                        unidade_id_ext = c.String(maxLength: 100, unicode: false),
                        condominio_id_ext = c.String(maxLength: 100, unicode: false),
                        entrega_data = c.DateTime(nullable: false),
                        created_at = c.DateTime(nullable: false),
                        atribuicao_id_ext = c.Int(),
                        entregas_etiqueta = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .Index(t => t.entregas_etiqueta);
            
        }
        
        public override void Down()
        {
            DropIndex("dbo.EntregaEtiqueta", new[] { "entregas_etiqueta" });
            DropTable("dbo.EntregaEtiqueta");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202610071738224_entrega_Encomenda"; }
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
