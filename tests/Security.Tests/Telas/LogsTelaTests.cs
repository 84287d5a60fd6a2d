using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Linq;
using Xunit;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Security.Tests.Telas
{
    // Logs screen (logs.xaml.cs): the lines the program writes through LogManager, read as the screen reads them (the
    // type's name through ModuloTipo, the IP box filtering ip with Contains), on an empty database of its own.
    [Collection("Banco de dados")]
    public class LogsTelaTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        public LogsTelaTests(Security.Tests.DB.BancoVazio banco)
        {
            using (var db = new IntegradorDbContext())
            {
                db.Database.Initialize(false);
                if (db.ModuloTipo.Any())
                    return;
                // the types the central service sends (below 1000)
                db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo { modulo_tipo = 40, nome = "controladora control id" });
                db.SaveChanges();
            }
        }

        private static (string tipo, string descricao)[] LinhasDaTela(string ip)
        {
            using (var db = new IntegradorDbContext())
                return db.Log.Where(x => x.ip.Contains(ip)).OrderBy(x => x.id_local).ToList()
                    .Select(x => (x.modulo_tipo == null ? null : x.modulo_tipo.nome, x.descricao)).ToArray();
        }

        // Login, logout and shutdown lines are written as the Integrador's own (999) and a screen's error under a code
        // from 1001: both reach the screen, without a type; a module's line keeps its type.
        [Fact]
        public void LinhasDoIntegradorEDeTelasChegamATela()
        {
            LogManager.Add(ModuloTipo.INTEGRADOR, "127.0.0.11", LogTipo.INFO, "Login: operador");
            LogManager.Add(ModuloTipo.IntegradorGuarita, "127.0.0.11", LogTipo.ERRO, "Erro na tela");
            LogManager.Add(ModuloTipo.CONTROLADORA_CONTROLID, "127.0.0.11", LogTipo.INFO, "Conectado");

            Assert.Equal(new[] { ((string)null, "Login: operador"), (null, "Erro na tela"), ("controladora control id", "Conectado") }, LinhasDaTela("127.0.0.11"));
        }
    }
}
