/*
 * Drops validade_visitante from dbo.Grupo; Down recreates it as nullable text, without its former
 * values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class remove_validade_visitante_de_Grupo : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Grupo", "validade_visitante");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Grupo", "validade_visitante", c => c.String());
        }
    }
}
