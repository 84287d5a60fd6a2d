using System;
using System.Linq;
using System.Data;
using System.Data.Entity;
using MiveMex.DB.Persistence.Repositories;

namespace MiveMex.DB.Repository
{
    /// <summary>
    /// Generic repository over IntegradorDbContext. Add, Remove and Edit only change the tracked
    /// state; nothing is written until SaveChanges is called on the context.
    /// </summary>
    public class BaseRepository<T> : IDisposable, IBaseRepository<T> where T : class
    {
        private IntegradorDbContext _context;

        public BaseRepository(DbContext dbContext)
        {
            if (dbContext == null)
                throw new ArgumentNullException("dbContext");
            // The "as" cast gives null for a DbContext of another type, and every method would
            // then throw NullReferenceException.
            _context = dbContext as IntegradorDbContext;
        }

        /// <summary>
        /// Função que retorna o registro em uma tabela pela chave primária id
        /// </summary>
        /// <param name="id">Chave primária do registro</param>
        /// <returns>Registro da tabela filtrado pelo campo ID</returns>
        public T Find(int id)
        {
            // Find checks the tracked entities first and only queries the database when no match
            // is loaded.
            return _context.Set<T>().Find(id);
        }

        /// <summary>
        /// Função que retorna uma lista da tabela sem filtro
        /// </summary>
        /// <returns>Lista sem filtro de registros em uma tabela</returns>
        public IQueryable<T> List()
        {
            // The query stays deferred, so filters added by the caller run in the database.
            return _context.Set<T>();
        }

        /// <summary>
        /// Função que adiciona um registro genérico a uma tabela
        /// </summary>
        /// <param name="item">Registro herdado por T contendo os dados do objeto a ser inserido em uma tabela</param>
        public void Add(T item)
        {
            _context.Set<T>().Add(item);
        }

        /// <summary>
        /// Função que marca um registro genérico para ser removido de uma tabela
        /// </summary>
        /// <param name="item">Registro herdado por T contendo os dados do objeto a ser removido de uma tabela</param>
        public void Remove(T item)
        {
            _context.Set<T>().Remove(item);
        }

        /// <summary>
        /// Função que atualiza o estado de um registro genérico para ser atualizado em uma tabela
        /// </summary>
        /// <param name="item">Registro herdado por T contendo os dados do objeto a ser atualizado atualizar em uma tabela</param>
        public void Edit(T item)
        {
            // Attaches the entity if needed and marks every property as modified, so the update
            // writes all columns.
            _context.Entry(item).State = EntityState.Modified;
        }

        /// <summary>
        /// Função para executar o dispose do IntegratorDbContext
        /// </summary>
        public void Dispose()
        {
            // This disposes the context that was passed to the constructor, so the caller must not
            // use it afterwards.
            _context.Dispose();
        }
    }
}
