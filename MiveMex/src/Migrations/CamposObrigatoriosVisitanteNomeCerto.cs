namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CamposObrigatoriosVisitanteNomeCerto : DbMigration
    {
        /// <summary>
        /// Adds the new name and copies stored settings across before dropping the old one,
        /// so values are kept on upgrade.
        /// </summary>
        public override void Up()
        {
            AddColumn("dbo.Condominio", "campos_obrigatorios_visitante", c => c.String());
            Sql("UPDATE dbo.\"Condominio\" SET campos_obrigatorios_visitante = \"camposObrigatoriosVisitante\"");
            DropColumn("dbo.Condominio", "camposObrigatoriosVisitante");
        }
        
        /// <summary>
        /// Restores the old column name without copying data, so values are lost on
        /// downgrade.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Condominio", "camposObrigatoriosVisitante", c => c.String());
            DropColumn("dbo.Condominio", "campos_obrigatorios_visitante");
        }
    }
}
