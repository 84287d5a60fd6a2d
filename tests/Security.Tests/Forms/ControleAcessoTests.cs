using System;
using System.Reflection;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.View;
using Xunit;

namespace Security.Tests.Forms
{
    [Collection("Banco de dados")]
    public class ControleAcessoTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        // O projeto dos testes não referencia o Windows Forms: os controles da tela são lidos por reflexão.
        private static object Campo(object tela, string nome)
        {
            return typeof(ControleAcesso).GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tela);
        }

        private static object Propriedade(object tela, string campo, string propriedade)
        {
            var controle = Campo(tela, campo);
            return controle.GetType().GetProperty(propriedade).GetValue(controle);
        }

        // Controle de visitantes: marcar "Mostrar histórico de visitas" já troca a grade pelas visitas, então
        // o duplo clique numa linha lê a visita dela e não a lista de visitantes de antes.
        [Fact]
        public void HistoricoDeVisitasRecarregaAGrade()
        {
            ServidorX.Garantir();
            Security.Tests.DB.CondominioDeTeste.Semear(new int[0]);
            using (var db = new IntegradorDbContext())
            {
                var ana = db.Visitante.Add(new Visitante { condominio_id = 1, nome = "Ana", nome_busca = "ana", ativo = true, dt_insert = DateTime.Now });
                db.Visitante.Add(new Visitante { condominio_id = 1, nome = "Bruno", nome_busca = "bruno", ativo = true, dt_insert = DateTime.Now });
                db.SaveChanges();
                db.Ocorrencia.Add(new Ocorrencia { visitante_id_local = ana.id_local, dt_chegada = DateTime.Now, dt_insert = DateTime.Now });
                db.SaveChanges();
            }
            var anterior = MiveMex.GlobalVariables.PessoaLogada;
            MiveMex.GlobalVariables.PessoaLogada = new Pessoa { nome = "Porteiro" };
            try
            {
                object tela = new ControleAcesso(null);
                try
                {
                    Assert.Equal("0 - 2 de 2", Propriedade(tela, "lbPagina", "Text"));

                    Campo(tela, "cbHistoricoVisitas").GetType().GetProperty("Checked").SetValue(Campo(tela, "cbHistoricoVisitas"), true);

                    Assert.Equal("0 - 1 de 1", Propriedade(tela, "lbPagina", "Text"));
                }
                finally
                {
                    ((IDisposable)tela).Dispose();
                }
            }
            finally
            {
                MiveMex.GlobalVariables.PessoaLogada = anterior;
            }
        }
    }
}
