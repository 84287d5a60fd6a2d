namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CamposObrigatoriosVisitanteNomeCerto : DbMigration
    {
        /// <summary>
        /// Adds the new name before dropping the old one. Nothing copies values across, so any
        /// stored setting is lost on upgrade.
        /// </summary>
        public override void Up()
        {
            AddColumn("dbo.Condominio", "campos_obrigatorios_visitante", c => c.String());
            DropColumn("dbo.Condominio", "camposObrigatoriosVisitante");
        }
        
        /// <summary>
        /// Restores the old column name, again without copying data, so values are lost on
        /// downgrade too.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Condominio", "camposObrigatoriosVisitante", c => c.String());
            DropColumn("dbo.Condominio", "campos_obrigatorios_visitante");
        }
    }
}
