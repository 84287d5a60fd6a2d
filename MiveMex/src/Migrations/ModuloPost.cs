/*
 * Moves Modulo's primary key from the modulo column to a new identity column, id_local, and
 * repoints Receptor, DispositivoModulo and MoradorModulo at it through new modulo_id_local
 * columns. Up clears the old keys and builds the new columns and indexes. It then copies each
 * reference across by matching the old modulo_id to modulo, and only after that adds the new
 * foreign keys. Up never drops the old modulo_id columns, so Down can hang its restored keys on
 * them.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class ModuloPost : DbMigration
    {
        public override void Up()
        {
            // These foreign keys go first because the primary key they reference cannot be dropped
            // while they exist.
            DropForeignKey("dbo.Receptor", "modulo_id", "dbo.Modulo");
            DropForeignKey("dbo.DispositivoModulo", "modulo_id", "dbo.Modulo");
            DropForeignKey("dbo.MoradorModulo", "modulo_id", "dbo.Modulo");
            DropIndex("dbo.Receptor", new[] { "modulo_id" });
            DropIndex("dbo.DispositivoModulo", new[] { "modulo_id" });
            DropIndex("dbo.MoradorModulo", new[] { "modulo_id" });
            DropPrimaryKey("dbo.Modulo");
            AddColumn("dbo.Receptor", "modulo_id_local", c => c.Int(nullable: false));
            // The identity column numbers the existing Modulo rows, and those numbers are what the
            // updates below copy.
            AddColumn("dbo.Modulo", "id_local", c => c.Int(nullable: false, identity: true));
            AddColumn("dbo.DispositivoModulo", "modulo_id_local", c => c.Int(nullable: false));
            // This column is nullable, unlike the other two, so MoradorModulo rows with no
            // matching module stay NULL. Its foreign key below has no cascade delete.
            AddColumn("dbo.MoradorModulo", "modulo_id_local", c => c.Int());
            AddPrimaryKey("dbo.Modulo", "id_local");
            CreateIndex("dbo.Receptor", "modulo_id_local");
            // The unique index keeps modulo unique after it stops being the key, so each old
            // modulo_id matches at most one id_local.
            CreateIndex("dbo.Modulo", "modulo", unique: true);
            CreateIndex("dbo.DispositivoModulo", "modulo_id_local");
            CreateIndex("dbo.MoradorModulo", "modulo_id_local");


// Example: a Receptor whose modulo_id equals the modulo of a Modulo row that got id_local 7 ends
// with modulo_id_local 7.
Sql(@"UPDATE dbo.""Receptor""
SET modulo_id_local = subconsulta.id_local
FROM (
    SELECT id_local, modulo
    FROM dbo.""Modulo""
) AS subconsulta
WHERE modulo_id = subconsulta.modulo;");


Sql(@"UPDATE dbo.""MoradorModulo""
SET modulo_id_local = subconsulta.id_local
FROM (
    SELECT id_local, modulo
    FROM dbo.""Modulo""
) AS subconsulta
WHERE modulo_id = subconsulta.modulo;");


Sql(@"UPDATE dbo.""DispositivoModulo""
SET modulo_id_local = subconsulta.id_local
FROM (
    SELECT id_local, modulo
    FROM dbo.""Modulo""
) AS subconsulta
WHERE modulo_id = subconsulta.modulo;");


            // The foreign keys are added after the backfill so that existing rows already point at
            // real id_local values when the constraint is checked.
            AddForeignKey("dbo.Receptor", "modulo_id_local", "dbo.Modulo", "id_local", cascadeDelete: true);
            AddForeignKey("dbo.DispositivoModulo", "modulo_id_local", "dbo.Modulo", "id_local", cascadeDelete: true);
            AddForeignKey("dbo.MoradorModulo", "modulo_id_local", "dbo.Modulo", "id_local");


        }
        
        public override void Down()
        {
            DropForeignKey("dbo.MoradorModulo", "modulo_id_local", "dbo.Modulo");
            DropForeignKey("dbo.DispositivoModulo", "modulo_id_local", "dbo.Modulo");
            DropForeignKey("dbo.Receptor", "modulo_id_local", "dbo.Modulo");
            DropIndex("dbo.MoradorModulo", new[] { "modulo_id_local" });
            DropIndex("dbo.DispositivoModulo", new[] { "modulo_id_local" });
            DropIndex("dbo.Modulo", new[] { "modulo" });
            DropIndex("dbo.Receptor", new[] { "modulo_id_local" });
            DropPrimaryKey("dbo.Modulo");
            DropColumn("dbo.MoradorModulo", "modulo_id_local");
            DropColumn("dbo.DispositivoModulo", "modulo_id_local");
            DropColumn("dbo.Modulo", "id_local");
            DropColumn("dbo.Receptor", "modulo_id_local");
            AddPrimaryKey("dbo.Modulo", "modulo");
            CreateIndex("dbo.MoradorModulo", "modulo_id");
            CreateIndex("dbo.DispositivoModulo", "modulo_id");
            CreateIndex("dbo.Receptor", "modulo_id");
            AddForeignKey("dbo.MoradorModulo", "modulo_id", "dbo.Modulo", "modulo");
            AddForeignKey("dbo.DispositivoModulo", "modulo_id", "dbo.Modulo", "modulo", cascadeDelete: true);
            AddForeignKey("dbo.Receptor", "modulo_id", "dbo.Modulo", "modulo", cascadeDelete: true);
        }
    }
}
