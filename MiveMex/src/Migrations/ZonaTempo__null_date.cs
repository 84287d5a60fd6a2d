/*
 * Turns '-infinity' values in ZonaTempo's dt_ini and dt_fim into NULL, one column per statement.
 * Down leaves the data unchanged.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class ZonaTempo__null_date : DbMigration
    {
        public override void Up()
        {
            Sql(@"UPDATE dbo.""ZonaTempo"" SET dt_ini = NULL WHERE dt_ini = '-infinity';");
            Sql(@"UPDATE dbo.""ZonaTempo"" SET dt_fim = NULL WHERE dt_fim = '-infinity';");
        }
        
        public override void Down()
        {
        }
    }
}
