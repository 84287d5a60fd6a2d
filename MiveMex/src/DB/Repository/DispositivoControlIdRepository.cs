/*
 * Gives each resident or visitor a numeric userid, kept in a MoradorModulo row whose modulo_id is
 * null. Add returns early when such a row already exists; otherwise it builds the row and asks
 * GerarId for the id. GerarId reuses an existing userid or takes the next number from 5000000 up
 * within the condominium. Both static methods open and dispose their own IntegradorDbContext,
 * separate from the context given to the constructor.
 */
using MiveMex.DB.Model;
using System;
using System.Data.Entity;
using System.Linq;

namespace MiveMex.DB.Repository
{
    public class DispositivoControlIdRepository : BaseRepository<MoradorModulo>
    {
        public DispositivoControlIdRepository(DbContext dbContext) : base(dbContext)
        {
        }

        public static string GerarId(int? morador_id_local, int? visitante_id_local, int condominioId, int? condPaiId)
        {
            if (!morador_id_local.HasValue && !visitante_id_local.HasValue)
            {
                // "0" is the no-id result; Add checks for it and refuses to insert.
                return "0";
            }

            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // The modulo_id == null test applies to both the resident and the visitor branch.
                var moradorModuloIdExistente = db.MoradorModulo.Where(x => x.modulo_id == null &&
                    ((morador_id_local.HasValue && morador_id_local == x.morador_id_local) || (visitante_id_local.HasValue && visitante_id_local == x.visitante_id_local)))
                .Select(x => x.userid).FirstOrDefault();

                if (!String.IsNullOrEmpty(moradorModuloIdExistente))
                {
                    return moradorModuloIdExistente;
                }

                // Only hyphen-free userids of this condominium are read, and they are compared as
                // numbers, so "10" ranks above "9". An empty result yields 0.
                long ultimoId = db.MoradorModulo.Where(x => x.condominio_id == condominioId && !x.userid.Contains("-")).Select(x => x.userid).ToList().Select(x => long.Parse(x)).OrderByDescending(x => x).FirstOrDefault();

                // Ids start at 5000000. A highest id of 5000012 gives 5000013; a highest of 1234,
                // or none at all, gives 5000000.
                var idResultado = ultimoId >= 5000000 ? ultimoId + 1 : 5000000;
                return idResultado.ToString();
            }
        }

        public static bool Add(int? morador_id_local, int? morador_id, int? visitante_id_local, int? visitante_id, int condominioId, int? condPaiId)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Uses the same match as GerarId, so a resident or visitor gets at most one
                // module-less row through this path.
                var itemExists = db.MoradorModulo.Any(x => x.modulo_id == null &&
                    ((morador_id_local.HasValue && morador_id_local == x.morador_id_local) || (visitante_id_local.HasValue && visitante_id_local == x.visitante_id_local)));

                if (itemExists)
                {
                    return true;
                }

                var item = new MoradorModulo();
                item.morador_id_local = morador_id_local;
                item.morador_id = morador_id;
                item.visitante_id_local = visitante_id_local;
                item.visitante_id = visitante_id;
                item.condominio_id = condominioId;
                item.dt_insert = DateTime.Now;
                item.sincronizado = false;

                item.userid = GerarId(morador_id_local, visitante_id_local, condominioId, condPaiId);

                // Zero comes back only when both local ids are null.
                if (long.Parse(item.userid) == 0)
                {
                    Support.LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não foi possível gerar id para associar morador à equipamentos");
                    return false;
                }

                // The log names the visitor whenever morador_id_local is null.
                Support.LogManager.Add(null, Enumeration.LogTipo.SEMANTICO, "Inserindo morador módulo com id " + item.userid.ToString() + " para " + (morador_id_local == null ? "visitante " + visitante_id_local : "morador " + morador_id_local));

                db.MoradorModulo.Add(item);
                db.SaveChanges();
            }
            return true;
        }
    }
}
