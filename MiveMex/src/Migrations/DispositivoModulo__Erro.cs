/*
 * Adds an error code column erro_id and a message column erro_mensagem to DispositivoModulo, and
 * removes both on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DispositivoModulo__Erro : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DispositivoModulo", "erro_id", c => c.Int(nullable: false));
            AddColumn("dbo.DispositivoModulo", "erro_mensagem", c => c.String());
        }
        
        public override void Down()
        {
            // Down drops the columns in the reverse of the order Up adds them.
            DropColumn("dbo.DispositivoModulo", "erro_mensagem");
            DropColumn("dbo.DispositivoModulo", "erro_id");
        }
    }
}
