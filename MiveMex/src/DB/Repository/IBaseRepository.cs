using System;
using System.Linq;

namespace MiveMex.DB.Persistence.Repositories
{
    /// <summary>
    /// Contrato dos repositórios genéricos sobre o IntegradorDbContext (implementado por BaseRepository).
    /// </summary>
    public interface IBaseRepository<T> : IDisposable where T : class
    {
        T Find(int id);

        IQueryable<T> List();

        void Add(T item);

        void Remove(T item);

        void Edit(T item);
    }
}
