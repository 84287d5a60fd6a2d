using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IntegradorVDSControlIdService.NamedPipes;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.NamedPipeModels;
using Newtonsoft.Json;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace IntegradorVDSControlIdService.Support
{
    /// <summary>
    /// Credentials that the desktop changed and the service must write to the devices that poll it
    /// (ZKTeco terminals, Alphadigi cameras). The desktop hands their ids over through the pipe
    /// message "BuscarDispositivosParaEscrever"; PipeClient keeps them in
    /// OperacoesZkteco.dispositivosParaEscrever.
    /// </summary>
    public static class EscritaPendente
    {
        /// <summary>
        /// Asks the desktop for the changed credentials and returns their DispositivoModulo rows not
        /// yet saved on active modules of the given type. An id leaves the list once no unsaved row
        /// of the other polled type waits for it.
        /// </summary>
        public static List<DispositivoModulo> Buscar(IntegradorDbContext db, ModuloTipo moduloTipo)
        {
            PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem { tipo = "BuscarDispositivosParaEscrever" }));

            List<int> ids;
            lock (OperacoesZkteco.dispositivosParaEscrever)
            {
                ids = OperacoesZkteco.dispositivosParaEscrever.ToList();
            }

            if (!ids.Any())
            {
                return new List<DispositivoModulo>();
            }

            var tipos = new int?[] { (int)ModuloTipo.ZKTECO, (int)ModuloTipo.ALPHADIGI };
            var pendentes = db.DispositivoModulo.Include(x => x.dispositivo).Include(x => x.modulo)
                .Where(x => ids.Contains(x.dispositivo_id_local) && !x.salvo_modulo && x.modulo.ativo && tipos.Contains(x.modulo.modulo_tipo_id))
                .ToList();

            var deOutroTipo = pendentes.Where(x => x.modulo.modulo_tipo_id != (int)moduloTipo).Select(x => x.dispositivo_id_local).ToList();
            lock (OperacoesZkteco.dispositivosParaEscrever)
            {
                OperacoesZkteco.dispositivosParaEscrever.RemoveAll(x => ids.Contains(x) && !deOutroTipo.Contains(x));
            }

            return pendentes.Where(x => x.modulo.modulo_tipo_id == (int)moduloTipo).ToList();
        }
    }
}
