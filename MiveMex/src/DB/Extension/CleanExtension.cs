/*
 * Detaches every tracked entity from an IntegradorDbContext, so SaveChanges skips their pending
 * changes and the context stops tracking them.
 */
using MiveMex.DB.Persistence.Repositories;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;

namespace MiveMex.DB.Extension
{
    public static class CleanExtension
    {
        public static void CleanAllEntitys(this IntegradorDbContext dbContext)
        {
            // ToList takes a snapshot of the entries first, because their state changes inside the
            // loop.
            foreach (var entry in dbContext.ChangeTracker.Entries().Where(e => e.State != System.Data.Entity.EntityState.Detached).ToList())
            {
                entry.State = System.Data.Entity.EntityState.Detached;
            }
        }
    }
}
