/*
 * Authenticates a user against the Pessoa table, then adapts the shared main window to that user's
 * permissions before closing itself. Logar is the single path through: it sets
 * GlobalVariables.PessoaLogada, hides main-window rows and context-menu items the user may not
 * use, and may open a modal nickname dialog for this installation. The menu code depends on the
 * fixed order of items in the main window's cmNovo context menu, which are taken by index.
 */
using Integrador.Controller;
using Integrador.Model;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Integrador.View
{
    public partial class Login : Window
    {
        string loginAdm = "", senhaAdm = "";
        public Login(string login = "", string senha = "")
        {
            InitializeComponent();
            CloseButton.Click += (s, e) =>
            {
                this.Close();
            };
        }

        public void Logar(string login, string senhaDigitada)
        {
            using (var context = new IntegradorDbContext())
            {
                // The typed password is encrypted before the query and compared with the stored
                // value, so matching is done on the encrypted form; the user name comparison
                // ignores case and inactive people are never found.
                var senha = MiveMex.Support.Security.Encrypt(senhaDigitada, false);
                var p = context.Pessoa.Where(x => x.ativo && x.usuario.ToLower() == login.ToLower() && x.senha == senha).FirstOrDefault();
                if (p == null)
                {
                    // On failure the window stays open, so the user can try again.
                    MessageBoxPersonalizada.Show(this, "Usuário ou senha inválido", "Erro", "error");
                    return;
                }

                GlobalVariables.PessoaLogada = p;
                LogManager.Add(null, LogTipo.INFO, "Login de " + p.nome);

                // Items are taken by position: index 0 goes with VDS.COND.MORADOR, 1 with
                // VDS.COND.VISITANTE and 2 with VDS.CAPESSOA and VDS.CAVEICULO, so reordering
                // cmNovo would pair permissions with the wrong entries.
                var menu = GlobalVariables.MainWindow.FindResource("cmNovo") as ContextMenu;
                MenuItem itMoradorPessoa = (MenuItem)menu.Items[0];
                bool moradorPessoaIns = Integrador.Utility.Util.VerificarPermissao(p.nivel, "VDS.COND.MORADOR", ref itMoradorPessoa, "INS");

                bool moradorCon = Integrador.Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.MORADOR", "CON");
                bool veiculoCon = Integrador.Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.AUTOMOVEL", "CON");

                // The resident rows are hidden only when the user can consult neither residents
                // nor vehicles; a zero row height removes them from the layout.
                if(!moradorCon && !veiculoCon)
                {
                    GlobalVariables.MainWindow.moradorLinha1.Height = new GridLength(0);
                    GlobalVariables.MainWindow.moradorLinha2.Height = new GridLength(0);
                }

                MenuItem itVisitaPessoa = (MenuItem)menu.Items[1];
                bool visitaPessoaIns = Integrador.Utility.Util.VerificarPermissao(p.nivel, "VDS.COND.VISITANTE", ref itVisitaPessoa, "INS");
                bool visitaCon = Integrador.Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.VISITANTE", ref GlobalVariables.MainWindow.btVisita, "CON");
                if (!visitaCon)
                {
                    GlobalVariables.MainWindow.visitanteLinha1.Height = new GridLength(0);
                    GlobalVariables.MainWindow.visitanteLinha2.Height = new GridLength(0);
                }

                MenuItem itEnc = (MenuItem)menu.Items[3];

                MenuItem itVeiculoPessoa = (MenuItem)menu.Items[2];
                bool pessoaIns = Integrador.Utility.Util.VerificarPermissao(p.nivel, "VDS.CAPESSOA", "INS");
                
                bool veiculoIns = Integrador.Utility.Util.VerificarPermissao(p.nivel, "VDS.CAVEICULO", "INS");
                bool veiculoMoradorIns = Integrador.Utility.Util.VerificarPermissao(p.nivel, "VDS.COND.AUTOMOVEL", "INS");
                // Permission for residents' vehicles does not keep item 2 visible; only person or
                // vehicle insertion does.
                if (!pessoaIns && !veiculoIns)
                {
                    itVeiculoPessoa.Visibility = Visibility.Collapsed;
                }

                // With no insert permission of any kind, the four "novo" rows of the main window
                // are also collapsed.
                if(!pessoaIns && !veiculoIns && !visitaPessoaIns && !moradorPessoaIns && !veiculoMoradorIns)
                {
                    itVeiculoPessoa.Visibility = Visibility.Collapsed;
                    GlobalVariables.MainWindow.novoLinha1.Height = new GridLength(0);
                    GlobalVariables.MainWindow.novoLinha2.Height = new GridLength(0);
                    GlobalVariables.MainWindow.novoLinha3.Height = new GridLength(0);
                    GlobalVariables.MainWindow.novoLinha4.Height = new GridLength(0);
                }

                // The nickname dialog appears only for a registered installation whose client
                // record has a blank apelido; ShowDialog blocks, so this window closes after the
                // dialog is dismissed.
                var uuid = SetUpController.LerChaveDeRegistroDaAplicacao();
                if (!string.IsNullOrWhiteSpace(uuid))
                {
                    var cliente = context.Client.FirstOrDefault(x => x.serial_number == uuid);
                    if (cliente != null && string.IsNullOrWhiteSpace(cliente.apelido))
                    {
                        var apelido = new ApelidoJanela {
                            Owner = GlobalVariables.MainWindow
                        };
                        apelido.ShowDialog();
                    }
                }
            }

            // A null logged person counts as 0 here, and only the person whose id equals
            // PESSOA_ADMINCA gets the config button.
            if((GlobalVariables.PessoaLogada?.pessoa ?? 0) == GlobalVariables.PESSOA_ADMINCA)
            {
                GlobalVariables.MainWindow.btConfig.Visibility = Visibility.Visible;
            }

            this.Close();
        }

        private void BtLogin_Click(object sender, RoutedEventArgs e)
        {
            // Both fields are required before Logar is called.
            if (tbLogin.Text == string.Empty || tbSenha.Password == string.Empty)
            {
                MessageBoxPersonalizada.Show(this, "Preencha os campos obrigatórios", "Erro", "error");
                return;
            }

            Logar(this.tbLogin.Text, this.tbSenha.Password);
        }

        private void BtCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
