/*
 * Adds morador_id and morador_id_local to dbo.ZonaTempo, both nullable. Only morador_id_local is
 * tied to dbo.Morador, through an index and a foreign key on Morador's id_local column.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class zona_tempo_morador : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ZonaTempo", "morador_id", c => c.Int());
            AddColumn("dbo.ZonaTempo", "morador_id_local", c => c.Int());
            CreateIndex("dbo.ZonaTempo", "morador_id_local");
            AddForeignKey("dbo.ZonaTempo", "morador_id_local", "dbo.Morador", "id_local");
        }
        
        /// <summary>
        /// The foreign key is removed before the index and the columns it relies on.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.ZonaTempo", "morador_id_local", "dbo.Morador");
            DropIndex("dbo.ZonaTempo", new[] { "morador_id_local" });
            DropColumn("dbo.ZonaTempo", "morador_id_local");
            DropColumn("dbo.ZonaTempo", "morador_id");
        }
    }
}
