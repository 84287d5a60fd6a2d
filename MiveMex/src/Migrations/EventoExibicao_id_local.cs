/*
 * Replaces EventoExibicao's primary key with a new identity column, id_local. Up drops the old key
 * first because a table can hold only one primary key. Down removes id_local and puts the key back
 * on IdLocal.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class EventoExibicao_id_local : DbMigration
    {
        public override void Up()
        {
            DropPrimaryKey("dbo.EventoExibicao");
            AddColumn("dbo.EventoExibicao", "id_local", c => c.Int(nullable: false, identity: true));
            AddPrimaryKey("dbo.EventoExibicao", "id_local");
        }
        
        public override void Down()
        {
            DropPrimaryKey("dbo.EventoExibicao");
            DropColumn("dbo.EventoExibicao", "id_local");
            AddPrimaryKey("dbo.EventoExibicao", "IdLocal");
        }
    }
}
