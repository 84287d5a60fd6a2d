/*
 * Replaces the dbo.Client ipv4 column with ethernet_ip, wireless_ip and tipo_adaptador, all
 * nullable text up to 100 characters.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class client_alteracao : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Client", "ethernet_ip", c => c.String(maxLength: 100));
            AddColumn("dbo.Client", "wireless_ip", c => c.String(maxLength: 100));
            AddColumn("dbo.Client", "tipo_adaptador", c => c.String(maxLength: 100));
            DropColumn("dbo.Client", "ipv4");
        }
        
        public override void Down()
        {
            // Rollback re-adds ipv4 without its former values, then drops the three added columns
            // in reverse order of creation.
            AddColumn("dbo.Client", "ipv4", c => c.String(maxLength: 100));
            DropColumn("dbo.Client", "tipo_adaptador");
            DropColumn("dbo.Client", "wireless_ip");
            DropColumn("dbo.Client", "ethernet_ip");
        }
    }
}
