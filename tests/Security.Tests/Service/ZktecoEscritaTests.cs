using System;
using System.Linq;
using System.IO;
using System.Reflection;
using IntegradorVDSControlIdService;
using MiveMex.DB;
using MiveMex.DB.Model;
using Security.Tests.DB;
using Xunit;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Security.Tests.Service
{
    /// <summary>
    /// O serviço ZKTeco com um terminal registrado: o cartão e a senha de um morador saem num só
    /// registro de usuário, antes da autorização de porta tirada das saídas e da zona de tempo dele.
    /// </summary>
    [Collection("Banco de dados")]
    public class ZktecoEscritaTests : IClassFixture<BancoVazio>
    {
        public ZktecoEscritaTests(BancoVazio banco)
        {
        }

        [Fact]
        public void CartaoESenhaDeUmaPessoaSaemNumRegistroAntesDaAutorizacao()
        {
            int cartaoId, senhaId;
            using (var db = new IntegradorDbContext())
            {
                db.Database.Initialize(false);
                db.Condominio.Add(new Condominio { condominio = 1, nome = "Residencial Teste" });
                db.Bloco.Add(new Bloco { bloco = 10, condominio_id = 1, nome = "Bloco A", ativo = true });
                db.MoradorTipo.Add(new MoradorTipo { morador_tipo = 1 });
                db.Unidade.Add(new Unidade { unidade = 101, bloco_id = 10, nome = "101", cond = 1, ativo = true });
                db.DispositivoTipo.Add(new DispositivoTipo { dispositivo_tipo = 3 });
                db.DispositivoTipo.Add(new DispositivoTipo { dispositivo_tipo = 7 });
                db.Grupo.Add(new Grupo { grupo = 4, condominio_id = 1, nome = "Moradores", ativo = true });
                db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo { modulo_tipo = (int)ModuloTipo.ZKTECO, nome = "ZKTeco" });
                var modulo = new Modulo { modulo = 30, condominio_id = 1, nome = "Portão", ip = "127.0.0.1", porta = 4370, modulo_tipo_id = (int)ModuloTipo.ZKTECO, ativo = true, dt_insert = DateTime.Now };
                db.Modulo.Add(modulo);
                db.SaveChanges();
                db.Receptor.Add(new Receptor { receptor = 31, modulo_id = 30, modulo_id_local = modulo.id_local, receptor_numero = 1, nome = "Leitor", ativo = true });
                db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 32, receptor_id = 31, nome = "Porta 2", numero = 2, rele = 2, ativo = true });
                db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo(33, 32, 4));
                db.SaveChanges();
                var morador = new Morador { morador = 1, condominio_id = 1, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                db.Morador.Add(morador);
                db.SaveChanges();
                db.MoradorModulo.Add(new MoradorModulo { condominio_id = 1, morador_id_local = morador.id_local, modulo_id = 30, modulo_id_local = modulo.id_local, userid = "77", dt_insert = DateTime.Now });
                db.ZonaTempo.Add(new ZonaTempo { zona_tempo = 3, condominio_id = 1, morador_id_local = morador.id_local, receptor_saida_id = 32, inicio = TimeSpan.Zero, fim = new TimeSpan(23, 59, 0), ativo = true, dt_insert = DateTime.Now });
                var cartao = new Dispositivo { condominio_id = 1, tipo_id = 3, serial = "123456", morador_id_local = morador.id_local, unidade_id = 101, grupo_id = 4, identificador = "MARIA", ativo = true, dt_insert = DateTime.Now };
                var senha = new Dispositivo { condominio_id = 1, tipo_id = 7, serial = "4321", senha = "4321", morador_id_local = morador.id_local, unidade_id = 101, grupo_id = 4, identificador = "MARIA", ativo = true, dt_insert = DateTime.Now };
                db.Dispositivo.Add(cartao);
                db.Dispositivo.Add(senha);
                db.SaveChanges();
                cartaoId = cartao.id_local;
                senhaId = senha.id_local;
                foreach (var id in new[] { cartaoId, senhaId })
                {
                    db.DispositivoModulo.Add(new DispositivoModulo { dispositivo_id_local = id, modulo_id = 30, modulo_id_local = modulo.id_local, status = (int)MiveMex.Enumeration.DispositivoModuloStatus.PENDENTE, ultima_operacao = "I", dt_insert = DateTime.Now });
                }
                db.SaveChanges();
            }

            var terminal = new ZkTecoRegistro("SN-ESCRITA", "1", "127.0.0.1", new Integrador.Model.Zkteco { Tipo = ModuloTipo.ZKTECO, Ip = "127.0.0.1", ModuloId = 30 });
            OperacoesZkteco.listZkTeco.Add(terminal);
            // O desktop entrega pelo pipe os ids das credenciais alteradas; aqui eles já estão na lista.
            lock (OperacoesZkteco.dispositivosParaEscrever)
            {
                OperacoesZkteco.dispositivosParaEscrever.AddRange(new[] { cartaoId, senhaId });
            }
            // Sob o Mono o host WCF não entrega ao handler o endereço de quem chama
            // (RemoteEndpointMessageProperty), que Request lê antes de tudo: o teste chama os passos que
            // Request faz para getrequest e devicecmd.
            var servico = new ZKtecoService();
            Func<string> getrequest = () => new StreamReader((Stream)typeof(ZKtecoService).GetMethod("GetRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(servico, new object[] { "SN-ESCRITA" })).ReadToEnd();
            try
            {
                // Sem comando na fila o terminal recebe OK e o serviço busca o que escrever.
                Assert.Equal("OK", getrequest());
                var linhas = getrequest().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                Assert.Equal(2, linhas.Length);
                Assert.EndsWith(":DATA UPDATE user CardNo=123456\tPin=77\tPassword=4321\tName=MARIA\tPrivilege=0", linhas[0]);
                Assert.EndsWith(":DATA UPDATE userauthorize Pin=77\tAuthorizeTimezoneId=3\tAuthorizeDoorId=2", linhas[1]);

                // O terminal aceita o registro: o cartão e a senha ficam salvos no módulo.
                foreach (var id in linhas.Select(l => l.Split(':')[1]))
                {
                    var comando = OperacoesZkteco.ListUltimoComando.Single(x => x != null && x.device_zkTeco == terminal && x.id_comando.ToString() == id);
                    typeof(ZKtecoService).GetMethod("TratarRetorno", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(servico, new object[] { comando, 0, $"ID={id}&Return=0&CMD=DATA" });
                }

                using (var db = new IntegradorDbContext())
                {
                    Assert.True(db.DispositivoModulo.Where(x => x.modulo_id == 30).All(x => x.salvo_modulo && x.status == (int)MiveMex.Enumeration.DispositivoModuloStatus.PROCESSADO));
                }
            }
            finally
            {
                OperacoesZkteco.listZkTeco.Remove(terminal);
                OperacoesZkteco.ListUltimoComando.RemoveAll(x => x != null && x.device_zkTeco == terminal);
            }
        }
    }
}
