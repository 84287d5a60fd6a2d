using System.Linq;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace IntegradorVDSControlIdService
{
    partial class AlphadigiService
    {
        /// <summary>
        /// Adds to ListPlacaParaEscrever the plates the desktop changed for each active camera. A
        /// plate already waiting takes the newer operation and validity, so a batch sent before the
        /// change is not confirmed in its place.
        /// </summary>
        private void BuscarUsuariosParaEscrever()
        {
            using (var db = new IntegradorDbContext())
            {
                var pendentes = EscritaPendente.Buscar(db, ModuloTipo.ALPHADIGI);

                lock (lockPlacas)
                {
                    foreach (var dm in pendentes)
                    {
                        var placa = ListPlacaParaEscrever.FirstOrDefault(x => x.dispositivo_id_local == dm.dispositivo_id_local && x.modulo_id == dm.modulo_id);
                        if (placa == null)
                        {
                            placa = new PlateModulo { dispositivo_id_local = dm.dispositivo_id_local, modulo_id = dm.modulo_id };
                            ListPlacaParaEscrever.Add(placa);
                        }

                        placa.ipModulo = dm.modulo.ip;
                        placa.carnum = dm.dispositivo.serial?.Trim().Replace(" ", "").ToUpperInvariant();
                        placa.startime = (dm.dispositivo.dt_inicio ?? dm.dt_insert).ToString("yyyy-MM-dd HH:mm:ss");
                        placa.endtime = (dm.dispositivo.dt_fim ?? new System.DateTime(2037, 12, 31, 23, 59, 59)).ToString("yyyy-MM-dd HH:mm:ss");
                        placa.ultima_operacao = (dm.ultima_operacao ?? "I").ToUpperInvariant();
                        placa.dt_referencia = dm.dt_update ?? dm.dt_insert;
                    }
                }
            }
        }
    }
}
