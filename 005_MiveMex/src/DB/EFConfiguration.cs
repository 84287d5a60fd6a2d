using System.Data.Entity;
using System.Data.Entity.Infrastructure.Interception;
using MiveMex.DB.Extension;

namespace MiveMex.DB
{
    /// <summary>
    /// Entity Framework picks up this configuration class for the application context.
    /// </summary>
    public class EFConfiguration : DbConfiguration
    {
        public EFConfiguration()
        {
            // Registers the interceptor on every command the context runs.
            AddInterceptor(new QueryCancellationInterceptor());
        }
    }
}
