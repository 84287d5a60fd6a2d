using System.Data.Entity.Migrations;

namespace MiveMex.Migrations
{
    public sealed partial class Initial : DbMigration
    {
    }
}
