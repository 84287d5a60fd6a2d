/*
 * Adds a device_id to Dispositivo, rg and emissor text columns to Pessoa, and three optional
 * Morador references to Veiculo, two of them indexed and keyed to Morador.id_local; Down undoes
 * each step in reverse.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Proprietario_Veiculo : DbMigration
    {
        public override void Up()
        {
            // c.Long() without arguments leaves the column nullable, like the three Veiculo
            // integers below.
            AddColumn("dbo.Dispositivo", "device_id", c => c.Long());
            // unicode: false asks for a non-Unicode text column type.
            AddColumn("dbo.Pessoa", "rg", c => c.String(unicode: false));
            AddColumn("dbo.Pessoa", "emissor", c => c.String(unicode: false));
            // proprietario_morador_id gets no index or foreign key; only
            // proprietario_morador_id_local and Morador_id_local are constrained.
            AddColumn("dbo.Veiculo", "proprietario_morador_id", c => c.Int());
            AddColumn("dbo.Veiculo", "proprietario_morador_id_local", c => c.Int());
            AddColumn("dbo.Veiculo", "Morador_id_local", c => c.Int());
            CreateIndex("dbo.Veiculo", "proprietario_morador_id_local");
            CreateIndex("dbo.Veiculo", "Morador_id_local");
            AddForeignKey("dbo.Veiculo", "proprietario_morador_id_local", "dbo.Morador", "id_local");
            AddForeignKey("dbo.Veiculo", "Morador_id_local", "dbo.Morador", "id_local");
        }
        
        public override void Down()
        {
            // Foreign keys are dropped before the indexes and columns they use.
            DropForeignKey("dbo.Veiculo", "Morador_id_local", "dbo.Morador");
            DropForeignKey("dbo.Veiculo", "proprietario_morador_id_local", "dbo.Morador");
            DropIndex("dbo.Veiculo", new[] { "Morador_id_local" });
            DropIndex("dbo.Veiculo", new[] { "proprietario_morador_id_local" });
            DropColumn("dbo.Veiculo", "Morador_id_local");
            DropColumn("dbo.Veiculo", "proprietario_morador_id_local");
            DropColumn("dbo.Veiculo", "proprietario_morador_id");
            DropColumn("dbo.Pessoa", "emissor");
            DropColumn("dbo.Pessoa", "rg");
            DropColumn("dbo.Dispositivo", "device_id");
        }
    }
}
