/*
 * Shows one credential's details and, for each module it is linked to, the last operation, its
 * status, attempt count and dates, and lets the user resend it to a module. CarregarDados reads
 * everything from a fresh database context, rebuilds the row list bound to the list view, then
 * sizes and centers the window once. A row's button stores its module and operation through the
 * repository, then starts a background rewrite that either writes to the equipment directly or
 * sends the credential over the SignalR hub client, and reloads the view when it ends.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Windows.Controls;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Support;
using Xceed.Wpf.Toolkit;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para DispositivoStatus.xaml
    /// </summary>
    public partial class DispositivoStatus : Window
    {
        /// <summary>
        /// Row models bound to the list view; replaced with a new list on every load, and its count
        /// drives the window height.
        /// </summary>
        private SortableBindingList<Dispositivo> listaDispositivos;
        public DispositivoStatus(int? dispositivoIdLocal = null)
        {
            InitializeComponent();

            this.CloseButton.Click += (s, e) => Close();
            
            // Loading runs in the constructor, so the window is already filled when the caller
            // shows it.
            CarregarDados(dispositivoIdLocal);
        }

        private void LvEventosCadastro_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            // Each row's button has that row's model as its data context, so it carries the
            // credential id, module id and last operation.
            var dispositivo = b.DataContext as Dispositivo;
            using (var context = new IntegradorDbContext())
            {
                var dispositivoModuloRepository = new DispositivoModuloRepository(context);
                    
                // Persists the row's credential, module and operation before the rewrite is
                // started.
                dispositivoModuloRepository.InsertOrUpdate(
                    dispositivo.DispositivoIdLocal,
                    dispositivo.ModuloId,
                    dispositivo.Operacao);
                    
                Application.Current.Dispatcher.Invoke(() => CarregarDados(dispositivo.DispositivoIdLocal));
                
                // Not awaited: the click handler goes on while the rewrite runs, and the task
                // reloads the view itself once it finishes or fails.
                ReescreverDispositivoAsync(dispositivo.DispositivoIdLocal);
            }

            CarregarDados(dispositivo.DispositivoIdLocal);
            // When the current navigation view is the monitoring screen, its error list is
            // refreshed; otherwise the null result skips the call.
            GlobalVariables.MainWindow.nvControl.GetCurrentView<Monitoramento>()?.CarregarDispErro();
        }
        // altera tamanho da janela e a centraliza
        private void redimencionar()
        {
            // Runs only while the flag is set; it is cleared at the end, so later reloads keep the
            // user's size and position.
            if (centralizar)
            {
                // With zero rows none of the branches apply and the height is left as it is.
                if (listaDispositivos.Count() > 1 && listaDispositivos.Count() <= 10)
                {
                    // One-row height plus 42 per extra row; 4 rows give 310 + 3 * 42 = 436, and 10
                    // rows give 688, the same as the cap used above ten.
                    this.JanelaStatusCredencial.Height = 310 + ((listaDispositivos.Count() - 1) * 42);
                }
                else if(listaDispositivos.Count() > 10)
                {
                    this.JanelaStatusCredencial.Height = 688;
                }
                else if (listaDispositivos.Count() == 1)
                {
                    this.JanelaStatusCredencial.Height = 310;
                }


                // Obtém a largura e altura da janela atual
                double windowWidth = this.ActualWidth;
                double windowHeight = this.ActualHeight;

                // Obtém a largura e altura da tela do computador atual
                double screenWidth = SystemParameters.PrimaryScreenWidth;
                double screenHeight = SystemParameters.PrimaryScreenHeight;

                // Calcula a posição central da janela
                double left = (screenWidth - windowWidth) / 2;
                // Centers on the primary screen using the window's current rendered size.
                double top = (screenHeight - windowHeight) / 2;

                // Move a janela para a posição central
                this.Left = left;
                this.Top = top;
                this.centralizar = false;
            }
        }
        
        /// <summary>
        /// Public, so a caller can set it back to true to have the next load resize and recenter
        /// the window.
        /// </summary>
        public bool centralizar = true;

        /// <summary>
        /// Maps the stored write status to its label: 1 processing, 2 success, 3 error; any other
        /// value gives null.
        /// </summary>
        private string StatusLabel(int status)
        {
            switch (status)
            {
                case 2: return "Sucesso";
                case 3: return "Erro";
                case 1: return "Processando";
                default: return null;
            }
        }

        /// <summary>
        /// Maps the one-letter last operation to insert, update or delete; any other code, null
        /// included, gives null.
        /// </summary>
        private string OperacaoLabel(string operacao)
        {
            switch (operacao)
            {
                case "I": return "Inserir";
                case "U": return "Alterar";
                case "D": return "Deletar";
                default: return null;
            }
        }

        /// <summary>
        /// Shows the credential (its owner, serial, type and dates) and one row per module it is written to, with the
        /// state of the last write; with no credential the list stays empty.
        /// </summary>
        private void CarregarDados(int? dispositivoIdLocal)
        {
            using (var context = new IntegradorDbContext())
            {
                var disp = context.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                if (disp != null)
                {
                    // The owner name comes from the resident if one is set, else the visitor, else
                    // the access authorization.
                    var dono = disp.morador_id_local != null ? context.Morador.Where(x => x.id_local == disp.morador_id_local).Select(x => x.pessoa.nome).FirstOrDefault()
                        : disp.visitante_id_local != null ? context.Visitante.Where(x => x.id_local == disp.visitante_id_local).Select(x => x.nome).FirstOrDefault()
                        : context.AutorizacaoAcesso.Where(x => x.id_local == disp.autorizacao_acesso_id_local).Select(x => x.nome).FirstOrDefault();
                    var unidade = context.Unidade.Where(x => x.unidade == disp.unidade_id).Select(x => x.bloco.nome + " " + x.nome).FirstOrDefault();
                    // Unit text is the block name and unit name; without a unit only the owner is
                    // shown.
                    tbPessoaInfo.Text = unidade == null ? dono : dono + " - " + unidade;
                    tbStatus.Text = disp.ativo ? "Ativo" : "Inativo";
                    // The display serial is used unless it is null or blank.
                    tbSerial.Text = string.IsNullOrWhiteSpace(disp.serial_exibicao) ? disp.serial : disp.serial_exibicao;
                    // The type id is narrowed to byte and cast to the enum so its name is shown;
                    // an id with no enum member shows as a number.
                    tbTipo.Text = ((TipoDispositivo)(byte)disp.tipo_id).ToString();
                    tbIdentificador.Text = disp.identificador;
                    tbIdUsuario.Text = disp.device_id?.ToString();
                    tbCadEm.Text = disp.dt_insert.ToString("dd/MM/yyyy HH:mm");
                    // The deletion date is the last update time and is shown, with its label, only
                    // for an inactive credential.
                    tbExcEm.Text = disp.ativo ? null : disp.dt_update?.ToString("dd/MM/yyyy HH:mm");
                    lbExcEm.Visibility = tbExcEm.Visibility = disp.ativo ? Visibility.Collapsed : Visibility.Visible;
                }

                // One row per module linked to the credential, joined to the module table for its
                // name and sorted by that name.
                var linhas = context.DispositivoModulo.Where(x => x.dispositivo_id_local == dispositivoIdLocal)
                    .Join(context.Modulo, dm => dm.modulo_id, m => m.modulo, (dm, m) => new { dm, m.nome })
                    .OrderBy(x => x.nome)
                    .ToList();
                // Alteracao falls back to the insert time when the link was never updated.
                listaDispositivos = new SortableBindingList<Dispositivo>(linhas.Select(x => new Dispositivo
                {
                    ModuloId = x.dm.modulo_id,
                    ModuloNome = x.nome,
                    DispositivoIdLocal = x.dm.dispositivo_id_local,
                    Operacao = x.dm.ultima_operacao,
                    OperacaoLabel = OperacaoLabel(x.dm.ultima_operacao),
                    Status = x.dm.status,
                    StatusLabel = StatusLabel(x.dm.status),
                    Tentativas = x.dm.numero_tentativas,
                    Envio = x.dm.dt_salvo_modulo,
                    Alteracao = x.dm.dt_update ?? x.dm.dt_insert
                }));
            }

            lvEventosCadastro.ItemsSource = listaDispositivos;
            // The empty-state panel takes the list's place when the credential has no module
            // links.
            emptyState.Visibility = listaDispositivos.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            redimencionar();
        }

        /// <summary>
        /// With equipment connection enabled, the credential is written by the controller on a
        /// worker task; otherwise it is loaded again and sent through the SignalR hub client.
        /// Errors from either path are shown in a message box, and the reload below runs in both
        /// cases, back on the calling thread after the await.
        /// </summary>
        private async Task ReescreverDispositivoAsync(int dispositivoIdLocal)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos == true)
                {
                    await Task.Factory.StartNew(() => { Integrador.Controller.DispositivoController.EscreverDispositivos(dispositivoIdLocal, false); });
                }
                else
                {
                    await Task.Factory.StartNew(() =>
                    {
                        using (var context = new IntegradorDbContext())
                        {
                            Integrador.Connectivity.SignalR.Client.HubClientController.CadastrarDispositivo(context.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            CarregarDados(dispositivoIdLocal);
            GlobalVariables.MainWindow.nvControl.GetCurrentView<Monitoramento>()?.CarregarDispErro();
        }

        public class Morador
        {
            public int MoradorId { get; set; }
            public string PessoaNome { get; set; }
            public string BlocoNome { get; set; }
            public string UnidadeNome { get; set; }
        }

        /// <summary>
        /// One list row: a credential's link to one module with its labels, attempt count, send
        /// time and last change.
        /// </summary>
        public class Dispositivo
        {
            public int ModuloId { get; set; }
            public string ModuloNome { get; set; }
            public string PessoaNome { get; set; }
            public int DispositivoIdLocal { get; set; }
            public string Operacao { get; set; }
            public string OperacaoLabel { get; set; }
            public int Status { get; set; }
            public string StatusLabel { get; set; }
            public int Tentativas { get; set; }
            public DateTime? Envio { get; set; }
            public DateTime? Alteracao { get; set; }
        }
    }
}
