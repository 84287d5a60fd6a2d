using MiveMex.DB;
using System.Collections.Generic;
using System.Linq;

namespace Integrador.Controller.Intelbras
{
    public partial class IntelbrasCt3000Controller
    {
        /// <summary>
        /// The doors of this controller that the credential's group may open: the relays of the module's active
        /// outputs linked to that group. The controller numbers its doors from zero, the outputs' relays from one.
        /// </summary>
        private List<int> GetDoorNumber(int dispositivoIdLocal)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var grupoId = dbContext.Dispositivo.Where(x => x.id_local == dispositivoIdLocal).Select(x => x.grupo_id).FirstOrDefault();
                return (from recSai in dbContext.ReceptorSaida
                        join recSaiGrupo in dbContext.ReceptorSaidaGrupo on recSai.receptor_saida equals recSaiGrupo.receptor_saida_id
                        where recSai.ativo && recSai.receptor.ativo && recSai.receptor.modulo_id == ct3000.ModuloId && recSaiGrupo.grupo_id == grupoId
                        select recSai.rele - 1).Distinct().OrderBy(x => x).ToList();
            }
        }
    }
}
