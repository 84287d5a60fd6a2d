/*
 * Adds four nullable integer columns to dbo.Evento as pairs, each plain id beside an _id_local
 * twin, with no foreign keys or indexes. Down drops them in reverse order.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class evento_visitante_e_autorizacao : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Evento", "visitante_id", c => c.Int());
            AddColumn("dbo.Evento", "visitante_id_local", c => c.Int());
            AddColumn("dbo.Evento", "autorizacao_acesso_id", c => c.Int());
            AddColumn("dbo.Evento", "autorizacao_acesso_id_local", c => c.Int());
        }
        
        /// <summary>
        /// Dropping the columns loses their stored values, so running Up again starts them all as
        /// null.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.Evento", "autorizacao_acesso_id_local");
            DropColumn("dbo.Evento", "autorizacao_acesso_id");
            DropColumn("dbo.Evento", "visitante_id_local");
            DropColumn("dbo.Evento", "visitante_id");
        }
    }
}
