/*
 * Shows a visitor's other access authorizations for one destination and lets the operator register
 * access for the ones they pick. The constructor fills the visitor and destination labels from the
 * database and then calls LoadAutorizacoes. That method asks VisitanteController for the
 * authorizations and resolves their related names with batched queries. It then turns each one
 * into an AuthorizationItem, stored in _authItems and bound to the list. The select-all handlers
 * and BtRegistrar_Click all work on that shared list, and registration runs on a worker thread.
 * Status messages hide themselves after a delay, guarded by a version counter.
 */
using Integrador.Controller;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Integrador.View
{
    /// <summary>
    /// Lógica interna para AutorizarAcesso.xaml
    /// </summary>
    public partial class AutorizarAcesso : Window
    {
        /// <summary>
        /// Local id of the visitor, used to query the authorizations and to register access for the
        /// selected ones.
        /// </summary>
        private int _visitanteIdLocal;
        /// <summary>
        /// Destination the visitor was searched by; LoadAutorizacoes substitutes a placeholder when
        /// it is null.
        /// </summary>
        private VisitanteHelper.BuscaDestinoItem _buscaDestinoItem;
        /// <summary>
        /// Starts empty so the select-all and register handlers have a list even if loading fails
        /// or returns null.
        /// </summary>
        private List<AuthorizationItem> _authItems = new List<AuthorizationItem>();

        public AutorizarAcesso(int visitanteIdLocal, VisitanteHelper.BuscaDestinoItem buscaDestino)
        {
            InitializeComponent();
            _visitanteIdLocal = visitanteIdLocal;
            _buscaDestinoItem = buscaDestino;

            CloseButton.Click += (s, e) => { this.Close(); };

            // Any failure while reading the labels is swallowed, leaving them blank, and the list
            // still loads afterwards.
            try
            {
                using (var db = new IntegradorDbContext())
                {
                    var visitante = db.Visitante.FirstOrDefault(x => x.id_local == _visitanteIdLocal);
                    if (visitante != null)
                    {
                        runVisitanteNome.Text = visitante.nome.PrimeiraEmMaiusculo();
                    }

                    // A destination type other than MORADOR or UNIDADE leaves the unit labels
                    // unset.
                    switch (buscaDestino.Tipo)
                    {
                        case VisitanteHelper.BuscaTipo.MORADOR:
                            // For a resident, the unit is reached through the resident's
                            // unidade_id rather than through buscaDestino.Id directly.
                            var morador = db.Morador.FirstOrDefault(x => x.id_local == buscaDestino.Id);
                            var unidadeM = db.Unidade.FirstOrDefault(x => x.unidade == morador.unidade_id);
                            runUnidadeNome.Text = unidadeM.bloco.nome + " - " + unidadeM.nome;
                            tbIgnorar.Text = "Manter apenas " + unidadeM.bloco.nome + " - " + unidadeM.nome;
                            break;
                        case VisitanteHelper.BuscaTipo.UNIDADE:
                            var unidadeUn = db.Unidade.FirstOrDefault(x => x.unidade == buscaDestino.Id);
                            runUnidadeNome.Text = unidadeUn.bloco.nome + " - " + unidadeUn.nome;
                            tbIgnorar.Text = "Manter apenas " + unidadeUn.bloco.nome + " - " + unidadeUn.nome;
                            break;
                    }
                }



            }
            catch { }

            LoadAutorizacoes();
        }

        private void LoadAutorizacoes()
        {
            try
            {
                // Without a destination, a placeholder of type UNIDADE with Id -1 is passed to the
                // controller.
                var destinoBusca = _buscaDestinoItem ?? new VisitanteHelper.BuscaDestinoItem { Id = -1, Tipo = VisitanteHelper.BuscaTipo.UNIDADE };

                var allAut = VisitanteController.GetAutorizacaoAcessoFromVisitante(_visitanteIdLocal, destinoBusca);
                
                // A null result clears the list but leaves the count label unchanged.
                if (allAut == null)
                {
                    lvAutorizacoes.ItemsSource = null;
                    return;
                }

                using (var dbContext = new IntegradorDbContext())
                {
                    // Each related table is read once, filtered with Contains over the distinct
                    // ids, instead of once per authorization.
                    var tipoIds = allAut.Where(X => X.visitante_tipo_id.HasValue).Select(a => a.visitante_tipo_id).Distinct().ToList();
                    var tipos = dbContext.VisitanteTipo.Where(vt => vt.ativo && tipoIds.Contains(vt.visitante_tipo))
                        .Select(x => new { x.visitante_tipo, x.nome }).Distinct().ToList();

                    var unidadeIds = allAut.Where(a => a.unidade_id.HasValue).Select(a => a.unidade_id.Value).Distinct().ToList();
                    var unidades = dbContext.Unidade.Where(u => unidadeIds.Contains(u.unidade)).ToList();

                    var blocoIds = unidades.Select(u => u.bloco_id).Distinct().ToList();
                    var blocos = dbContext.Bloco.Where(b => blocoIds.Contains(b.bloco)).ToList();

                    var condIds = allAut.Select(a => a.condominio_id).Distinct().ToList();
                    var condominios = dbContext.Condominio.Where(c => condIds.Contains(c.condominio)).ToList();

                    var pessoasIds = allAut.Where(a => a.pessoa.HasValue).Select(a => a.pessoa.Value).Distinct().ToList();
                    var pessoas = dbContext.Pessoa.Where(p => p.pessoa.HasValue && pessoasIds.Contains(p.pessoa.Value)).ToList();

                    // create lookup dictionaries to avoid null-propagating member access inside LINQ-to-Entities
                    var unidadeLookup = unidades.ToDictionary(u => u.unidade);
                    var blocoLookup = blocos.ToDictionary(b => b.bloco);
                    var condLookup = condominios.ToDictionary(c => c.condominio);
                    var pessoasLookup = pessoas.ToDictionary(p => p.pessoa.Value);
                    var tiposLookup = tipos.ToDictionary(t => t.visitante_tipo);

                    var query = allAut.Select(a =>
                    {
                        // The label starts from a.nome and is replaced by the unit or condominium
                        // name when one is found. For example, block "A" and unit "101" give "A -
                        // 101", a unit without a known block gives just "101", and an unknown unit
                        // id keeps a.nome.
                        string destino = a.nome ?? "";
                        if (a.unidade_id != null)
                        {
                            if (unidadeLookup.TryGetValue(a.unidade_id.Value, out var unid))
                            {
                                string nomeBloco = null;
                                if (blocoLookup.TryGetValue(unid.bloco_id, out var bloc)) nomeBloco = bloc.nome;
                                destino = (string.IsNullOrEmpty(nomeBloco) ? "" : nomeBloco + " - ") + unid.nome;
                            }
                        }
                        else if (a.condominio_id != 0 && condLookup.TryGetValue(a.condominio_id, out var cond))
                        {
                            destino = cond.nome ?? destino;
                        }

                        string status = VisitanteHelper.GetInfoStatusFromAutorizacao(a.status);
                        // Hex colours for the status text: green when the authorization is active,
                        // red otherwise.
                        string corStatus = a.ativo ? "#25B04C" : "#fc6868";

                        // A null pessoa is looked up as 0 and, unless that key exists, becomes
                        // "Não identificado".
                        string autorizPor = (pessoasLookup.TryGetValue(a.pessoa.GetValueOrDefault(), out var autorizadorPor) ? autorizadorPor.nome : "Não identificado").PrimeiraEmMaiusculo();
                        string tipo = (a.visitante_tipo_id.HasValue && tiposLookup.TryGetValue(a.visitante_tipo_id.Value, out var tipoVisitante) ? tipoVisitante.nome : "Não identificado");

                        return new AuthorizationItem {
                            IdLocal = a.id_local,
                            Destino = destino,
                            AutorizadorPor = autorizPor,
                            Status = status,
                            CorStatus = corStatus,
                            DtInicio = a.dt_inicio,
                            DtFim = a.dt_fim,
                            IsChecked = false,
                            Tipo = tipo
                        };
                    }).ToList();

                    _authItems = query.Cast<AuthorizationItem>().ToList();
                    lvAutorizacoes.ItemsSource = _authItems;
                    var qtdAutorizacoes = _authItems.Count();

                    // Worked cases: 1 item gives "outra autorização", 3 give "outras 3
                    // autorizações", 0 gives "nenhuma outra autorização".
                    if(qtdAutorizacoes == 1)
                    {
                        runQuantidadeAutorizacoes.Text = "outra autorização";
                    }
                    else if(qtdAutorizacoes > 1)
                    {
                        runQuantidadeAutorizacoes.Text = "outras " + qtdAutorizacoes + " autorizações";
                    }
                    else
                    {
                        runQuantidadeAutorizacoes.Text = "nenhuma outra autorização";
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception here is only logged, so the list keeps whatever it showed before.
                LogManager.AddLogExcecao(null, "Erro ao carregar autorizações", ex);
            }
        }

        /// <summary>
        /// AuthorizationItem raises no change notifications, so the list view is refreshed to
        /// redraw every checkbox after the flags change.
        /// </summary>
        private void CbSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_authItems == null) return;
                foreach (var item in _authItems)
                    item.IsChecked = true;
                lvAutorizacoes.Items.Refresh();
            }
            catch { }
        }

        private void CbSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_authItems == null) return;
                foreach (var item in _authItems)
                    item.IsChecked = false;
                lvAutorizacoes.Items.Refresh();
            }
            catch { }
        }

        private void BtRegistrar_Click(object sender, RoutedEventArgs e)
        {
            // Only the IdLocal of checked items is sent, so an empty selection stops here with an
            // error message.
            var selectedIds = _authItems ?.Where(x => x.IsChecked).Select(x => x.IdLocal).ToList() ?? new List<int>();

            if (selectedIds == null || selectedIds.Count == 0)
            {
                TratarMensagem(true, "Por favor selecione ao menos uma autorização.", true);
                return;
            }

            // The controller call runs off the UI thread, so every control access goes through the
            // dispatcher. The button is disabled before the task starts, so a second click cannot
            // start another registration.
            btRegistrar.IsEnabled = false;
            Task.Run(() => { 
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        btRegistrar.IsEnabled = false;
                    });

                    // The controller's boolean result decides, in the continuation, whether the
                    // window closes.
                    return VisitanteController.RegistrarAutorizacoesSelecionadas(_visitanteIdLocal, selectedIds);
                }
                catch(Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(() => {
                        MessageBoxPersonalizada.Show(Window.GetWindow(this), "Erro ao registrar acesso de visitante para autorizações selecionadas", "Erro", "error", "OK", ex);
                        TratarMensagem(true, "Erro ao registrar acesso de visitante para autorizações selecionadas", true);
                    });
                }

                // Reached only after an exception, so the window stays open for another try.
                return false;
            }).ContinueWith((t) => { 
                Application.Current.Dispatcher.Invoke(() =>
                {
                    btRegistrar.IsEnabled = true;
                });

                if (t.Result)
                {
                    Application.Current.Dispatcher.Invoke(() => this.Close());
                }
            });

            
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and reports false to its
        /// caller.
        /// </summary>
        private void BtIgnorar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Sets the message text, takes the red or green brush from application resources and
        /// switches the icon text between "warning" and "check_circle". Passing visivel false
        /// collapses the panel at once.
        /// </summary>
        private void TratarMensagem(bool visivel, string texto, bool erro)
        {
            tbMensagemErro.Text = texto;

            if (erro)
            {
                tbIconeMsg.Foreground = (Brush)Application.Current.Resources["CorVermelhoPadrao"];
                tbMensagemErro.Foreground = (Brush)Application.Current.Resources["CorVermelhoPadrao"];
                tbIconeMsg.Text = "warning";
            }
            else
            {
                tbIconeMsg.Foreground = (Brush)Application.Current.Resources["CorVerdePadrao"];
                tbMensagemErro.Foreground = (Brush)Application.Current.Resources["CorVerdePadrao"];
                tbIconeMsg.Text = "check_circle";
            }

            if (visivel)
            {
                spMensagemErro.Visibility = Visibility.Visible;
                // Fire-and-forget: every call starts its own 6 s timer, and only the timer of the
                // latest message hides it.
                _ = HideMessageAfterDelay();
            }
            else
            {
                spMensagemErro.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Counts shown messages so that only the most recent delayed hide takes effect.
        /// </summary>
        private int mensagemVersao;

        private async Task HideMessageAfterDelay()
        {
            // Example: a message at 0 s takes version 1 and another at 2 s takes version 2. At 6 s
            // the first timer sees 2 and does nothing, and the panel hides at 8 s. Hidden keeps
            // the panel's layout space, unlike Collapsed.
            int versao = ++mensagemVersao;
            await Task.Delay(6000);
            if (versao == mensagemVersao)
                spMensagemErro.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Display row for one authorization. CorFonte is never set by the loader, so every row
        /// keeps the grey default.
        /// </summary>
        private class AuthorizationItem
        {
            public int IdLocal { get; set; }
            public string Destino { get; set; }
            public string AutorizadorPor { get; set; }
            public string Status { get; set; }
            public string CorFonte { get; set; } = "#666666";
            public string CorStatus { get; set; }
            public DateTime? DtInicio { get; set; }
            public DateTime? DtFim { get; set; }
            public bool IsChecked { get; set; }
            public string Tipo { get; internal set; }
        }


    }


}
