/*
 * Makes condominio the primary key of Condominio instead of id_local and rewrites each Ocorrencia
 * reference to the new key; Down reverses this.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class DestinoCondominio1 : DbMigration
    {
        public override void Up()
        {
            // Dropped first because the UPDATE writes values that need not exist in id_local, and
            // the key it references is dropped next.
            DropForeignKey("dbo.Ocorrencia", "condominio_id", "dbo.Condominio");
            // Example: a Condominio with id_local 5 and condominio 12 turns each condominio_id of
            // 5 into 12.
            Sql("UPDATE dbo.\"Ocorrencia\" o SET condominio_id = c.condominio FROM dbo.\"Condominio\" c WHERE o.condominio_id = c.id_local");
            DropPrimaryKey("dbo.Condominio");
            AddPrimaryKey("dbo.Condominio", "condominio");
            AddForeignKey("dbo.Ocorrencia", "condominio_id", "dbo.Condominio", "condominio");
            DropColumn("dbo.Condominio", "id_local");
        }
        
        public override void Down()
        {
            // id_local returns as a new identity column with freshly generated values, and
            // references are then mapped onto them.
            AddColumn("dbo.Condominio", "id_local", c => c.Int(nullable: false, identity: true));
            DropForeignKey("dbo.Ocorrencia", "condominio_id", "dbo.Condominio");
            Sql("UPDATE dbo.\"Ocorrencia\" o SET condominio_id = c.id_local FROM dbo.\"Condominio\" c WHERE o.condominio_id = c.condominio");
            DropPrimaryKey("dbo.Condominio");
            AddPrimaryKey("dbo.Condominio", "id_local");
            AddForeignKey("dbo.Ocorrencia", "condominio_id", "dbo.Condominio", "id_local");
        }
    }
}
