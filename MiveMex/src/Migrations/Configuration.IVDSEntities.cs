/*
 * Sets up Entity Framework 6 migrations for IVDSEntities with automatic migrations turned off, so
 * schema changes apply only through explicit migration classes, and Seed adds no data.
 */
namespace MiveMex.Migrations
{
    using MiveMex.Data;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<IVDSEntities>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(IVDSEntities context)
        {
        }
    }
}
