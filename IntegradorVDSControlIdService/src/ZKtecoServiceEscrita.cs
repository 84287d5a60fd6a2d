using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Support;
using LogTipo = MiveMex.Enumeration.LogTipo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace IntegradorVDSControlIdService
{
    public partial class ZKtecoService
    {
        /// <summary>
        /// Queues, for every registered terminal, the writes of the credentials the desktop changed.
        /// A person is one user record on the terminal (its PIN is the owner's MoradorModulo.userid):
        /// the record carries all of the person's cards and passwords on that module, then come the
        /// face photo or fingerprint template and the door authorization.
        /// </summary>
        private void BuscarUsuariosParaEscrever()
        {
            using (var db = new IntegradorDbContext())
            {
                foreach (var pessoa in EscritaPendente.Buscar(db, ModuloTipo.ZKTECO).GroupBy(x => new { x.modulo_id, x.dispositivo.morador_id_local, x.dispositivo.visitante_id_local, x.dispositivo.autorizacao_acesso_id_local }))
                {
                    int moduloId = pessoa.Key.modulo_id;
                    int? moradorId = pessoa.Key.morador_id_local, visitanteId = pessoa.Key.visitante_id_local, autorizacaoId = pessoa.Key.autorizacao_acesso_id_local;
                    var zkTeco = OperacoesZkteco.GetZkTecoFromModuloId(moduloId);
                    if (zkTeco == null)
                    {
                        continue;
                    }

                    // o usuário da pessoa no próprio módulo, senão o seu usuário sem módulo
                    var pin = db.MoradorModulo.Where(x => (x.modulo_id == moduloId || x.modulo_id == null) && x.morador_id_local == moradorId && x.visitante_id_local == visitanteId && x.autorizacao_acesso_id_local == autorizacaoId).ToList().OrderBy(x => x.modulo_id == null).Select(x => x.userid).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(pin))
                    {
                        LogManager.Add(ModuloTipo.ZKTECO, zkTeco.ip_adress, LogTipo.INFORMACAO, $"Dispositivos {string.Join(",", pessoa.Select(x => x.dispositivo_id_local))} sem usuário no módulo {moduloId}: escrita ignorada");
                        continue;
                    }

                    // Credenciais da pessoa que ficam no terminal: ativas e não excluídas deste módulo.
                    var removido = (int)MiveMex.Enumeration.DispositivoStatusEscrita.REMOVIDO;
                    var ativas = db.DispositivoModulo.Where(x => x.modulo_id == moduloId && x.status != removido && x.ultima_operacao != "D" && x.dispositivo.ativo && x.dispositivo.morador_id_local == moradorId && x.dispositivo.visitante_id_local == visitanteId && x.dispositivo.autorizacao_acesso_id_local == autorizacaoId).Select(x => x.dispositivo).ToList();
                    var cartao = ativas.FirstOrDefault(x => x.tipo_id == (int)CredencialTipo.Cartao);
                    var senha = ativas.FirstOrDefault(x => x.tipo_id == (int)CredencialTipo.Senha);
                    var primeira = pessoa.First();
                    var registro = pessoa.Where(x => x.dispositivo.tipo_id == (int)CredencialTipo.Cartao || x.dispositivo.tipo_id == (int)CredencialTipo.Senha).ToList();
                    var idRegistro = (registro.FirstOrDefault() ?? primeira).dispositivo_id_local;
                    // Sem credencial que fique, o usuário sai do terminal; senão o registro é reescrito com as que ficam.
                    var operacaoRegistro = ativas.Any() ? (pessoa.Any(x => x.ultima_operacao == "I") ? "I" : "U") : "D";
                    var user = new User(cartao?.serial, pin, senha != null ? (senha.senha ?? senha.serial) : null, (cartao ?? senha ?? ativas.FirstOrDefault() ?? primeira.dispositivo).identificador, 0, 0) { DispositivoModulo = primeira, Credenciais = registro };

                    lock (OperacoesZkteco.ListUltimoComando)
                    {
                        // A newer change replaces the commands still queued for the same credentials and the
                        // person's previous user record and authorization, whose credentials the new record takes on.
                        var idsPessoa = ativas.Select(x => x.id_local).Union(pessoa.Select(x => x.dispositivo_id_local)).ToList();
                        var substituidos = OperacoesZkteco.ListUltimoComando.Where(x => x != null && x.device_zkTeco == zkTeco && x.operacao < ComandoZkteco.LER_CARTOES && (pessoa.Any(p => p.dispositivo_id_local == x.dispositivo_id_local) || (idsPessoa.Contains(x.dispositivo_id_local) && (x.operacao == ComandoZkteco.ESCREVER_CARTAO || x.operacao == ComandoZkteco.ESCREVER_TIMEZONE)))).ToList();
                        user.Credenciais.AddRange(substituidos.Select(x => x.object_command).OfType<User>().SelectMany(x => x.Credenciais).Where(x => !user.Credenciais.Any(c => c.dispositivo_id_local == x.dispositivo_id_local)));
                        OperacoesZkteco.ListUltimoComando.RemoveAll(x => substituidos.Contains(x));

                        OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ESCREVER_CARTAO, zkTeco, user, idRegistro, (registro.FirstOrDefault() ?? primeira).id_local, operacaoRegistro));

                        foreach (var dm in pessoa.Where(x => x.dispositivo.tipo_id == (int)CredencialTipo.Facial || x.dispositivo.tipo_id == (int)CredencialTipo.Biometria))
                        {
                            var disp = dm.dispositivo;
                            var userCredencial = new User(user.CardNo, pin, user.Password, user.Name, 0, 0) { DispositivoModulo = dm };
                            if (disp.tipo_id == (int)CredencialTipo.Facial)
                            {
                                var foto = GaleriaRepository.GetImageBytes(disp.morador_id_local, disp.visitante_id_local, disp.autorizacao_acesso_id_local);
                                var bioPhoto = new BioPhoto { Pin = pin, Content = foto != null ? Convert.ToBase64String(foto) : "", Size = foto?.Length ?? 0 };
                                OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ESCREVER_FACIAL, zkTeco, (userCredencial, bioPhoto), disp.id_local, dm.id_local, dm.ultima_operacao ?? "I"));
                            }
                            else
                            {
                                var template = new TemplateV10 { Pin = pin, FingerId = disp.fingerprint_id ?? 0, Valid = true, Template = disp.fingerprint1 != null ? Convert.ToBase64String(disp.fingerprint1) : "", Size = disp.fingerprint1?.Length ?? 0 };
                                OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ESCREVER_BIOMETRIA, zkTeco, (userCredencial, template), disp.id_local, dm.id_local, dm.ultima_operacao ?? "I"));
                            }
                        }

                        OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ESCREVER_TIMEZONE, zkTeco, (user, Autorizacao(db, pin, moduloId, ativas)), idRegistro, (registro.FirstOrDefault() ?? primeira).id_local, operacaoRegistro));
                    }
                }
            }
        }

        /// <summary>
        /// Door authorization of a person: the doors are the relays of the module's active outputs
        /// linked to the groups of the person's credentials (AuthorizeDoorId is a bit mask, door 1 = 1,
        /// door 2 = 2, door 3 = 4); the time zone is that of the person or of its groups on those outputs.
        /// </summary>
        private static TimeZone Autorizacao(IntegradorDbContext db, string pin, int moduloId, List<Dispositivo> credenciais)
        {
            var grupos = credenciais.Where(x => x.grupo_id != null).Select(x => x.grupo_id.Value).Distinct().ToList();
            var saidas = (from recSai in db.ReceptorSaida
                          join recSaiGrupo in db.ReceptorSaidaGrupo on recSai.receptor_saida equals recSaiGrupo.receptor_saida_id
                          where recSai.ativo && recSai.receptor.ativo && recSai.receptor.modulo_id == moduloId && grupos.Contains(recSaiGrupo.grupo_id)
                          select new { recSai.receptor_saida, recSai.rele }).Distinct().ToList();
            var idsSaida = saidas.Select(x => x.receptor_saida).ToList();
            var dono = credenciais.FirstOrDefault();
            int? moradorId = dono?.morador_id_local, visitanteId = dono?.visitante_id_local, autorizacaoId = dono?.autorizacao_acesso_id_local;
            var zona = db.ZonaTempo.Where(x => x.ativo && x.zona_tempo != null
                    && (x.receptor_saida_id == null || idsSaida.Contains(x.receptor_saida_id.Value))
                    && ((moradorId != null && x.morador_id_local == moradorId) || (visitanteId != null && x.visitante_id_local == visitanteId)
                        || (autorizacaoId != null && x.autorizacao_acesso_id_local == autorizacaoId) || (x.grupo_id != null && grupos.Contains(x.grupo_id.Value))))
                .OrderBy(x => x.zona_tempo).Select(x => x.zona_tempo).FirstOrDefault();

            // Sem saída ligada aos grupos fica a porta 1, e sem zona de tempo a zona 1 do terminal (o dia todo).
            var portas = saidas.Where(x => x.rele > 0).Select(x => 1 << (x.rele - 1)).Distinct().Sum();
            return new TimeZone(pin, zona ?? 1, portas > 0 ? portas : 1);
        }
    }
}
