using System.Collections.Generic;
using System.Linq;
using MiveMex.DB;
using MiveMex.DB.Model;
using Xunit;
using IntegradorGlobal = Integrador.GlobalVariables;
using Util = Integrador.Utility.Util;

namespace Security.Tests.Telas
{
    // Tela de login: as permissões que Login.Logar consulta antes de MainWindow.CarregarPermissoes.
    [Collection("Banco de dados")]
    public class LoginTelaTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        /// <summary>
        /// Dentro da janela de login a lista carregada ainda é a do convidado (vazia): a consulta
        /// responde pelo nível que recebe, lido do banco; com a lista de outro nível carregada, também.
        /// </summary>
        [Fact]
        public void VerificarPermissaoRespondePeloNivelDado()
        {
            using (var db = new IntegradorDbContext())
            {
                db.Permissao.Add(new Permissao(2, "Porteiro", 1, "Moradores", "VDS.COND.MORADOR", true, false, false, false, null, null, false));
                db.Permissao.Add(new Permissao(3, "Síndico", 1, "Moradores", "VDS.COND.MORADOR", true, true, true, true, null, null, true));
                db.SaveChanges();
            }

            IntegradorGlobal.ListaPermissoes = new List<Permissao>();
            Assert.True(Util.VerificarPermissao(2, "VDS.COND.MORADOR", "CON"));
            Assert.False(Util.VerificarPermissao(2, "VDS.COND.MORADOR", "INS"));
            Assert.False(Util.VerificarPermissao(2, "VDS.COND.VISITANTE", "CON"));

            using (var db = new IntegradorDbContext())
                IntegradorGlobal.ListaPermissoes = new List<Permissao>(db.Permissao.Where(x => x.nivel == 3));
            Assert.True(Util.VerificarPermissao(3, "VDS.COND.MORADOR", "INS"));
            Assert.False(Util.VerificarPermissao(2, "VDS.COND.MORADOR", "INS"));
            IntegradorGlobal.ListaPermissoes = new List<Permissao>();
        }
    }
}
