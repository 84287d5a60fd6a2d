namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class ControleVagas3 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ControleVagas3));

        string IMigrationMetadata.Id
        {
            get { return "202304032000387_ControleVagas3"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
