using System;
using System.IO;
using System.Linq;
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
    /// O serviço ZKTeco com um terminal registrado no módulo 30 (saída no relé 2 ligada ao grupo dos
    /// moradores): cada pessoa sai num só registro de usuário, com o que ela tem, antes da autorização
    /// de porta tirada das saídas e da zona de tempo dela.
    /// </summary>
    [Collection("Banco de dados")]
    public class ZktecoEscritaTests : IClassFixture<BancoVazio>
    {
        private static int moduloLocal;

        public ZktecoEscritaTests(BancoVazio banco)
        {
            CondominioDeTeste.Semear(new[] { 3, 5, 7 }, (int)ModuloTipo.ZKTECO);
            using (var db = new IntegradorDbContext())
            {
                if (db.Modulo.Any(x => x.modulo == 30))
                {
                    return;
                }
                db.Grupo.Add(new Grupo { grupo = 4, condominio_id = 1, nome = "Moradores", ativo = true });
                var modulo = new Modulo { modulo = 30, condominio_id = 1, nome = "Portão", ip = "127.0.0.1", porta = 4370, modulo_tipo_id = (int)ModuloTipo.ZKTECO, ativo = true, dt_insert = DateTime.Now };
                db.Modulo.Add(modulo);
                db.SaveChanges();
                moduloLocal = modulo.id_local;
                db.Receptor.Add(new Receptor { receptor = 31, modulo_id = 30, modulo_id_local = modulo.id_local, receptor_numero = 1, nome = "Leitor", ativo = true });
                db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 32, receptor_id = 31, nome = "Porta 2", numero = 2, rele = 2, ativo = true });
                db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo(33, 32, 4));
                db.SaveChanges();
            }
        }

        // Um morador com usuário "userid" (o seu, sem módulo, como o programa o dá) e as credenciais dadas, pendentes de inclusão; o
        // desktop entrega os ids pelo pipe, aqui eles entram direto na lista. Devolve os DispositivoModulo.
        private static int[] Pessoa(string userid, Func<int, ZonaTempo> zona, params Dispositivo[] credenciais)
        {
            using (var db = new IntegradorDbContext())
            {
                var morador = new Morador { morador = int.Parse(userid), condominio_id = 1, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                db.Morador.Add(morador);
                db.SaveChanges();
                db.MoradorModulo.Add(new MoradorModulo { condominio_id = 1, morador_id_local = morador.id_local, userid = userid, dt_insert = DateTime.Now });
                if (zona != null)
                {
                    db.ZonaTempo.Add(zona(morador.id_local));
                }
                foreach (var credencial in credenciais)
                {
                    credencial.condominio_id = 1;
                    credencial.morador_id_local = morador.id_local;
                    credencial.unidade_id = 101;
                    credencial.grupo_id = 4;
                    credencial.ativo = true;
                    credencial.dt_insert = DateTime.Now;
                    db.Dispositivo.Add(credencial);
                }
                db.SaveChanges();
                var pendentes = credenciais.Select(c => new DispositivoModulo { dispositivo_id_local = c.id_local, modulo_id = 30, modulo_id_local = moduloLocal, status = (int)MiveMex.Enumeration.DispositivoModuloStatus.PENDENTE, ultima_operacao = "I", dt_insert = DateTime.Now }).ToList();
                db.DispositivoModulo.AddRange(pendentes);
                db.SaveChanges();
                lock (OperacoesZkteco.dispositivosParaEscrever)
                {
                    OperacoesZkteco.dispositivosParaEscrever.AddRange(credenciais.Select(c => c.id_local));
                }
                return pendentes.Select(x => x.id_local).ToArray();
            }
        }

        // Sob o Mono o host WCF não entrega ao handler o endereço de quem chama
        // (RemoteEndpointMessageProperty), que Request lê antes de tudo: o teste chama os passos que
        // Request faz para getrequest (GetRequest) e para cada linha de devicecmd (TratarRetorno).
        private static void NoTerminal(Action<Func<string[]>, Action<string, int>> conversa)
        {
            var terminal = new ZkTecoRegistro("SN-ESCRITA", "1", "127.0.0.1", new Integrador.Model.Zkteco { Tipo = ModuloTipo.ZKTECO, Ip = "127.0.0.1", ModuloId = 30 });
            OperacoesZkteco.listZkTeco.Add(terminal);
            var servico = new ZKtecoService();
            Func<string[]> getrequest = () => new StreamReader((Stream)typeof(ZKtecoService).GetMethod("GetRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(servico, new object[] { "SN-ESCRITA" }))
                .ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Action<string, int> devicecmd = (linha, retorno) =>
            {
                var id = linha.Split(':')[1];
                var comando = OperacoesZkteco.ListUltimoComando.Single(x => x != null && x.device_zkTeco == terminal && x.id_comando.ToString() == id);
                typeof(ZKtecoService).GetMethod("TratarRetorno", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(servico, new object[] { comando, retorno, $"ID={id}&Return={retorno}&CMD=DATA" });
            };
            try
            {
                // Sem comando na fila o terminal recebe OK e o serviço busca o que escrever.
                Assert.Equal(new[] { "OK" }, getrequest());
                conversa(getrequest, devicecmd);
            }
            finally
            {
                OperacoesZkteco.listZkTeco.Remove(terminal);
                OperacoesZkteco.ListUltimoComando.RemoveAll(x => x != null && x.device_zkTeco == terminal);
            }
        }

        private static bool Salvo(int dispositivoModulo)
        {
            using (var db = new IntegradorDbContext())
            {
                var dm = db.DispositivoModulo.Single(x => x.id_local == dispositivoModulo);
                return dm.salvo_modulo && dm.status == (int)MiveMex.Enumeration.DispositivoModuloStatus.PROCESSADO;
            }
        }

        [Fact]
        public void CartaoESenhaDeUmaPessoaSaemNumRegistroAntesDaAutorizacao()
        {
            var pendentes = Pessoa("77", morador => new ZonaTempo { zona_tempo = 3, condominio_id = 1, morador_id_local = morador, receptor_saida_id = 32, inicio = TimeSpan.Zero, fim = new TimeSpan(23, 59, 0), ativo = true, dt_insert = DateTime.Now },
                new Dispositivo { tipo_id = 3, serial = "123456", identificador = "MARIA" },
                new Dispositivo { tipo_id = 7, serial = "4321", senha = "4321", identificador = "MARIA" });

            NoTerminal((getrequest, devicecmd) =>
            {
                var linhas = getrequest();
                Assert.Equal(2, linhas.Length);
                Assert.EndsWith(":DATA UPDATE user CardNo=123456\tPin=77\tPassword=4321\tName=MARIA\tPrivilege=0", linhas[0]);
                Assert.EndsWith(":DATA UPDATE userauthorize Pin=77\tAuthorizeTimezoneId=3\tAuthorizeDoorId=2", linhas[1]);

                // O terminal aceita o registro: o cartão e a senha ficam salvos no módulo.
                devicecmd(linhas[0], 0);
                devicecmd(linhas[1], 0);
                Assert.True(pendentes.All(Salvo));
            });
        }

        [Fact]
        public void DigitalSaiPeloTemplateESoEleASalva()
        {
            var pendente = Pessoa("88", null, new Dispositivo { tipo_id = 5, serial = "88", fingerprint1 = new byte[] { 1, 2, 3 }, fingerprint_id = 2, identificador = "JOAO" }).Single();

            NoTerminal((getrequest, devicecmd) =>
            {
                var linhas = getrequest();
                Assert.Equal(3, linhas.Length);
                Assert.EndsWith(":DATA UPDATE user CardNo=\tPin=88\tPassword=\tName=JOAO\tPrivilege=0", linhas[0]);
                Assert.EndsWith(":DATA UPDATE templatev10 Pin=88\tFingerID=2\tValid=1\tTemplate=AQID", linhas[1]);
                Assert.EndsWith(":DATA UPDATE userauthorize Pin=88\tAuthorizeTimezoneId=1\tAuthorizeDoorId=2", linhas[2]);

                // O registro de usuário aceito não salva a digital; o template aceito, sim.
                devicecmd(linhas[0], 0);
                Assert.False(Salvo(pendente));
                devicecmd(linhas[1], 0);
                Assert.True(Salvo(pendente));
            });
        }
    }
}
