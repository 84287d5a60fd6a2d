/*
 * Replaces the ethernet_ip and wireless_ip columns of dbo.Client with ip and serial_number, all
 * nullable text; Down restores the old pair and drops the new ones.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class alteracao_tabela_client : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Client", "serial_number", c => c.String());
            AddColumn("dbo.Client", "ip", c => c.String());
            // Nothing copies the old addresses into ip first, so their values are lost here, and
            // Down brings the old columns back empty.
            DropColumn("dbo.Client", "ethernet_ip");
            DropColumn("dbo.Client", "wireless_ip");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Client", "wireless_ip", c => c.String());
            AddColumn("dbo.Client", "ethernet_ip", c => c.String());
            DropColumn("dbo.Client", "ip");
            DropColumn("dbo.Client", "serial_number");
        }
    }
}
