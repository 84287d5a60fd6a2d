/*
 * Backfills AutorizacaoAcesso.visitante_id from Visitante.visitante by matching visitante_id_local
 * to Visitante.id_local; it changes no schema.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateAutorizacao_Visitante : DbMigration
    {
        public override void Up()
        {
            // Only null visitante_id values are filled, so rows already set stay untouched, and a
            // second run finds nothing new to copy.
            Sql(
                "UPDATE dbo.\"AutorizacaoAcesso\" \r\n" +
                "SET visitante_id = v.visitante\r\n" +
                "FROM dbo.\"Visitante\" v \r\n" +
                "WHERE dbo.\"AutorizacaoAcesso\".visitante_id_local = v.id_local \r\n" +
                "  AND dbo.\"AutorizacaoAcesso\".visitante_id IS NULL \r\n" +
                "  AND dbo.\"AutorizacaoAcesso\".visitante_id_local IS NOT NULL \r\n" +
                "  AND v.visitante IS NOT NULL;"
            );
        }
        
        /// <summary>
        /// Rolling back does nothing, so the copied values stay in place.
        /// </summary>
        public override void Down()
        {
        }
    }
}
