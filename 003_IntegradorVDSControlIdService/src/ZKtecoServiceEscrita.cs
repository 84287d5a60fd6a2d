using System;
using System.Linq;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using MiveMex.DB.Repository;
using MiveMex.Support;
using LogTipo = MiveMex.Enumeration.LogTipo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace IntegradorVDSControlIdService
{
    public partial class ZKtecoService
    {
        /// <summary>
        /// Queues, for every registered terminal, the writes of the credentials the desktop changed:
        /// card and password as a user record, face as user, photo and door authorization. The
        /// device PIN is the user id of the owner on that module (MoradorModulo.userid).
        /// </summary>
        private void BuscarUsuariosParaEscrever()
        {
            using (var db = new IntegradorDbContext())
            {
                foreach (var dm in EscritaPendente.Buscar(db, ModuloTipo.ZKTECO))
                {
                    var zkTeco = OperacoesZkteco.GetZkTecoFromModuloId(dm.modulo_id);
                    var disp = dm.dispositivo;
                    if (zkTeco == null)
                    {
                        continue;
                    }

                    var pin = db.MoradorModulo.Where(x => x.modulo_id == dm.modulo_id && x.morador_id_local == disp.morador_id_local && x.visitante_id_local == disp.visitante_id_local && x.autorizacao_acesso_id_local == disp.autorizacao_acesso_id_local).Select(x => x.userid).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(pin))
                    {
                        LogManager.Add(ModuloTipo.ZKTECO, zkTeco.ip_adress, LogTipo.INFORMACAO, $"Dispositivo {disp.id_local} sem usuário no módulo {dm.modulo_id}: escrita ignorada");
                        continue;
                    }

                    var user = new User(disp.tipo_id == (int)CredencialTipo.Cartao ? disp.serial : null, pin, disp.tipo_id == (int)CredencialTipo.Senha ? (disp.senha ?? disp.serial) : null, disp.identificador, 0, disp.ativo ? 0 : 1) { DispositivoModulo = dm };
                    var operacao = dm.ultima_operacao ?? "I";

                    lock (OperacoesZkteco.ListUltimoComando)
                    {
                        // A newer change of the same credential replaces the commands still queued for it.
                        OperacoesZkteco.ListUltimoComando.RemoveAll(x => x != null && x.device_zkTeco == zkTeco && x.dispositivo_id_local == disp.id_local && x.operacao < ComandoZkteco.LER_CARTOES);

                        if (disp.tipo_id == (int)CredencialTipo.Facial)
                        {
                            var foto = GaleriaRepository.GetImageBytes(disp.morador_id_local, disp.visitante_id_local, disp.autorizacao_acesso_id_local);
                            var bioPhoto = new BioPhoto { Pin = pin, Content = foto != null ? Convert.ToBase64String(foto) : "", Size = foto?.Length ?? 0 };
                            OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ESCREVER_USUARIO, zkTeco, user, disp.id_local, dm.id_local, operacao));
                            OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ESCREVER_FACIAL, zkTeco, (user, bioPhoto), disp.id_local, dm.id_local, operacao));
                        }
                        else
                        {
                            OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ESCREVER_CARTAO, zkTeco, user, disp.id_local, dm.id_local, operacao));
                        }

                        OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ESCREVER_TIMEZONE, zkTeco, (user, new TimeZone(pin, 1, 1)), disp.id_local, dm.id_local, operacao));
                    }
                }
            }
        }
    }
}
