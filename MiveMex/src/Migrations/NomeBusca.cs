/*
 * Adds a nullable text column with the same name to dbo.AutorizacaoAcesso and dbo.Visitante, and
 * drops both in reverse order on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NomeBusca : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AutorizacaoAcesso", "nome_busca", c => c.String());
            AddColumn("dbo.Visitante", "nome_busca", c => c.String());
        }
        
        /// <summary>
        /// Reverting discards whatever values were stored.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.Visitante", "nome_busca");
            DropColumn("dbo.AutorizacaoAcesso", "nome_busca");
        }
    }
}
