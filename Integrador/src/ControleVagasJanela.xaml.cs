/*
 * Lists the occupied spots of one unit and lets the operator free one. The constructor keeps the
 * unit id and loads the list. Each row's button asks for confirmation, hands the occupant to
 * VagasController with the Desocupar action, logs it when an operator is logged in, and reloads
 * the list with the kept id. Each load and each release opens its own short-lived database
 * context.
 */
using Integrador.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Integrador
{
    public partial class ControleVagasJanela : Window
    {
        /// <summary>
        /// Unit found by id, used only for the title; when it is null the title has no suffix.
        /// </summary>
        private Unidade vaga;
        private int? unidadeIdSelecionada;

        public ControleVagasJanela(int? unidadeId)
        {
            InitializeComponent();
            CloseButton.Click += (s, e) =>
            {
                Close();
            };
            unidadeIdSelecionada = unidadeId;
            CarregarOcupanteVaga(unidadeId);
        }

        /// <summary>
        /// Lists the occupied parking spots of the unit (spots whose parent or renting unit it is) with the vehicle or
        /// visitor in each.
        /// </summary>
        private void CarregarOcupanteVaga(int? unidadeId)
        {
            using (IntegradorDbContext contexto = new IntegradorDbContext())
            {
                vaga = contexto.Unidade.FirstOrDefault(x => x.unidade == unidadeId);
                titulo.Text = "Vagas ocupadas" + (vaga == null ? "" : " - " + vaga.nome);
                // A spot is listed when its parent or renting unit is the selected one and it
                // holds a resident or a visitor. For a resident the vehicle text is the model name
                // and plate, otherwise the visitor's name and plate. ToList runs the query before
                // the context is disposed.
                lvVagas.ItemsSource = contexto.UnidadeOcupante
                    .Where(x => (x.unidade.unidade_pai == unidadeId || x.unidade.unidade_locadora == unidadeId)
                        && (x.ocupante_id_local != null || x.ocupante_visitante_id_local != null))
                    .OrderBy(x => x.unidade.nome)
                    .Select(x => new ControleVagaRow
                    {
                        UniOcuIdLocal = x.id_local,
                        VagaId = x.unidade_id,
                        OcupanteIdLocal = x.ocupante_id_local,
                        OcupanteId = x.ocupante_id,
                        OcupanteVisitanteIdLocal = x.ocupante_visitante_id_local,
                        OcupanteVisitanteId = x.ocupante_visitante_id,
                        UnidadeId = unidadeId,
                        VagaNome = x.unidade.nome,
                        VeiculoNome = x.ocupante_id_local != null
                            ? x.ocupante.veiculo.modelo.nome + " " + x.ocupante.veiculo.placa
                            : x.ocupante_visitante.nome + " " + x.ocupante_visitante.veiculo_placa
                    }).ToList();
            }
            AjustarTamanhoJanela();
        }

        private void AjustarTamanhoJanela()
        {
            int quantidade = lvVagas.Items.Count;
            // 100 plus 42 per row: three rows give 226, and an empty list gives 100.
            janelaVagas.Height = 100 + 42 * quantidade;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button botao = sender as Button;
            // The button sits inside a list row, so its DataContext is that row; anything else
            // ends the handler.
            ControleVagaRow vagaRow = botao.DataContext as ControleVagaRow;
            if (vagaRow == null)
                return;

            if (MessageBoxPersonalizada.Show(this, "Desocupar vaga \"" + vagaRow.VagaNome + "\"?", "Atenção", "warning", "YesNo", null) == MessageBoxResult.Yes)
            {
                using (IntegradorDbContext contexto = new IntegradorDbContext())
                {
                    // The occupant is fetched again by the row's local id in a fresh context
                    // before it is saved.
                    UnidadeOcupante ocupante = contexto.UnidadeOcupante.FirstOrDefault(x => x.id_local == vagaRow.UniOcuIdLocal);
                    VagasController.SalvarOcupante(contexto, ocupante, null, null, null, null, ControleVagaAcao.Desocupar);

                    // The message names the operator, so the log is written only when someone is
                    // logged in; a row without a unit id is logged with 0.
                    if (GlobalVariables.PessoaLogada != null)
                    {
                        string mensagem = string.Format("Vaga {0}({1}) desocupada manualmente por operador {2}({3})",
                            vagaRow.VagaNome, vagaRow.VagaId, GlobalVariables.PessoaLogada.nome, GlobalVariables.PessoaLogada.id_local);

                        VagasController.AddAcessoVagaLog(
                            vagaRow.UnidadeId.GetValueOrDefault(),
                            vagaRow.VagaId,
                            vagaRow.OcupanteIdLocal,
                            vagaRow.OcupanteId,
                            vagaRow.OcupanteVisitanteIdLocal,
                            vagaRow.OcupanteVisitanteId,
                            null,
                            null,
                            ControleVagaAcao.Desocupar,
                            true,
                            0,
                            mensagem,
                            null,
                            null,
                            null,
                            null,
                            DateTime.Now);
                    }
                }
                // Reloading drops the freed spot and resizes the window.
                CarregarOcupanteVaga(unidadeIdSelecionada);
            }
        }

        /// <summary>
        /// Flattened row holding the ids the release handler needs to save and log.
        /// </summary>
        private class ControleVagaRow
        {
            public int UniOcuIdLocal { get; set; }
            public int VagaId { get; set; }
            public int? OcupanteIdLocal { get; set; }
            public int? OcupanteId { get; set; }
            public int? OcupanteVisitanteIdLocal { get; set; }
            public int? OcupanteVisitanteId { get; set; }
            public int? UnidadeId { get; set; }
            public string VagaNome { get; set; }
            public string VeiculoNome { get; set; }
        }
    }
}
