/*
 * A WPF user control that shows one morador's credentials (dispositivos). Active credentials go in
 * lvDispositivo and inactive ones in lvHistoricoCredencial. The host first calls carregaMorador to
 * set the morador from the database, then CarregarDispositivos to query and bind both lists. The
 * call in the constructor loads nothing, because no morador is set yet. Clicks and buttons do not
 * change data themselves: they raise events carrying the credential id, plus the morador id for
 * show and edit, for the host to handle. Permissions of GlobalVariables.PessoaLogada decide
 * whether the lists load and whether the delete button shows.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Integrador.Utility;
using Integrador.View;

namespace Integrador
{

    public partial class Credencial : UserControl
    {
        public event EditarCredencial EditarCredencial;
        public event ExcluirCredencial ExcluirCredencial;
        public event ExibirCredencial ExibirCredencial;
        public event StatusCredencial StatusCredencial;
        /// <summary>
        /// Active credentials, bound to lvDispositivo. The list is replaced on each load, so
        /// reloading rebuilds it rather than appending to it.
        /// </summary>
        private SortableBindingList<DispositivoRow> listaDispositivos;
        /// <summary>
        /// Inactive credentials, bound to lvHistoricoCredencial, with who removed each one and
        /// when.
        /// </summary>
        private SortableBindingList<DispositivoRow> listaDispositivosExcluidos;
        private Morador morador;
        private NovoDispositivo novoDispositivo;

        public Credencial()
        {
            InitializeComponent();
            CarregarDispositivos();
        }

        /// <summary>
        /// Only id_local of the argument is used: the morador is read fresh in a short-lived
        /// context. If no row matches, morador becomes null and later loads return early. The lists
        /// are not refreshed here, so call CarregarDispositivos afterwards.
        /// </summary>
        public void carregaMorador(Morador CarregarMorador)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                this.morador = dbContext.Morador.FirstOrDefault(x => x.id_local == CarregarMorador.id_local);

            }
        }

        public void CarregarDispositivos()
        {
            // With no logged-in person, or without "CON" rights on VDS.CAPESSOA, the method
            // returns before touching the lists, so whatever was bound before stays on screen.
            if (GlobalVariables.PessoaLogada != null)
            {
                if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAPESSOA", "CON"))
                {
                    return;
                }
            }
            else {
                return;            
            }

            // A NaN width makes the last GridView column size itself to its content. This runs
            // before the morador check, so it also happens on the constructor's call.
            this.gvDispositivos.Columns[this.gvDispositivos.Columns.Count - 1].Width = Double.NaN;

            if (this.morador == null)
                return;

            bool permiteExcluirDisp = false;

            // The delete permission depends on the kind of morador. One linked to a pessoa is
            // checked against VDS.CAPESSOA, and any other against VDS.CAVEICULO. The result sets
            // ExcluirVisibity on every active row.
            if (this.morador.pessoa_id_local != null)
            {
                permiteExcluirDisp = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAPESSOA", "DEL");
            }
            else {
                permiteExcluirDisp = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAVEICULO", "DEL");
            }


            using (var dbContext = new IntegradorDbContext())
            {
                // The left join on Pessoa via disp.pessoa keeps credentials that have no matching
                // person; in that case nome comes back null.
                var results = from disp in dbContext.Dispositivo
                              from pes in dbContext.Pessoa.Where(x => x.pessoa == disp.pessoa).DefaultIfEmpty()
                              where disp.ativo == true &&
                              (
                                (disp.morador_id_local == this.morador.id_local)
                              )
                              select new
                              {
                                  disp.id_local,
                                  disp.serial,
                                  disp.serial_exibicao,
                                  disp.tipo_id,
                                  disp.identificador,
                                  disp.dt_ultimo_acesso,
                                  pes.nome,
                                  disp.dt_insert,
                                  disp.grupo,
                                  disp.fingerprint_id
                              };

                this.listaDispositivos = new SortableBindingList<DispositivoRow>();

                // ToList runs the query before the projection, so the concatenation and enum casts
                // run in memory. Numero example: with serial_exibicao "123", a DT_BIOMETRIA type,
                // a group maker of LINEAR, SAMSUNG or ORBITA, and fingerprint_id 5, Numero is "123
                // - bio 5". Any other case gives just "123".
                foreach (var item in results.ToList().Select(x => new DispositivoRow
                {
                    Id_local = x.id_local,
                    Serial = x.serial,
                    Numero = x.serial_exibicao + 
                             (((byte)x.tipo_id == (byte)TipoDispositivo.DT_BIOMETRIA &&
                            (x.grupo.equipamento_fabricante == (int)Equipamento.Fabricante.LINEAR || 
                             x.grupo.equipamento_fabricante == (int)Equipamento.Fabricante.SAMSUNG ||
                             x.grupo.equipamento_fabricante == (int)Equipamento.Fabricante.ORBITA)) ? 
                                               " - bio " + x.fingerprint_id : ""),
                    Tipo = (TipoDispositivo)(byte)x.tipo_id,
                    Identificador = x.identificador,
                    UltimoAcesso = x.dt_ultimo_acesso,
                    NomeCadastrou = x.nome,
                    DataCadastrou = (DateTime?)x.dt_insert,
                    ExcluirVisibity = permiteExcluirDisp ? Visibility.Visible : Visibility.Collapsed
                }).ToList())

                {
                    this.listaDispositivos.Add(item);

                }
                this.lvDispositivo.ItemsSource = this.listaDispositivos;
            }
            using (var dbContext = new IntegradorDbContext())
            {
                // Inactive credentials are joined to the person in pessoa_exclusao, the one who
                // removed them. dt_fim becomes the removal date.
                var results = from dispositivo in dbContext.Dispositivo
                              from pessoa in dbContext.Pessoa.Where(x => x.pessoa == dispositivo.pessoa_exclusao).DefaultIfEmpty()
                              where dispositivo.ativo == false &&
                              dispositivo.morador_id_local == this.morador.id_local
                              select new
                              {

                                  dispositivo.id_local,
                                  dispositivo.serial,
                                  dispositivo.serial_exibicao,
                                  dispositivo.tipo_id,
                                  dispositivo.identificador,
                                  dispositivo.dt_ultimo_acesso,
                                  dispositivo.grupo,
                                  dispositivo.fingerprint_id,
                                  dispositivo.dt_fim,
                                  pessoaExclusaoNome = pessoa.nome

                              };

                this.listaDispositivosExcluidos = new SortableBindingList<DispositivoRow>();

                // Unlike the active list, this Select is composed onto the IQueryable. The whole
                // projection is therefore translated by the query provider and run by the ToList
                // below.
                foreach (var item in results.Select(x => new DispositivoRow
                {
                    Id_local = x.id_local,
                    Serial = x.serial,
                    Numero = x.serial_exibicao +
                             (((byte)x.tipo_id == (byte)TipoDispositivo.DT_BIOMETRIA &&
                            (x.grupo.equipamento_fabricante == (int)Equipamento.Fabricante.LINEAR ||
                             x.grupo.equipamento_fabricante == (int)Equipamento.Fabricante.SAMSUNG ||
                             x.grupo.equipamento_fabricante == (int)Equipamento.Fabricante.ORBITA)) ?
                                               " - bio " + x.fingerprint_id : ""),
                    Tipo = (TipoDispositivo)x.tipo_id,
                    Identificador = x.identificador,
                    UltimoAcesso = x.dt_ultimo_acesso,
                    PessoaExcluiu = x.pessoaExclusaoNome,
                    DataExclusao = x.dt_fim

                }).ToList())
                {
                    this.listaDispositivosExcluidos.Add(item);
                }

                this.lvHistoricoCredencial.ItemsSource = this.listaDispositivosExcluidos;

            }
        }


        /// <summary>
        /// The handler takes its row from the ListViewItem's Content. On the history tab it raises
        /// only StatusCredencial and returns. Otherwise it raises ExibirCredencial, which needs
        /// morador to be loaded. With no subscriber nothing happens.
        /// </summary>
        private void LvDispositivo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DispositivoRow dispositivo = (sender as ListViewItem).Content as DispositivoRow;
            if (this.tabHistorico.IsSelected)
            {
                if (this.StatusCredencial != null)
                {
                    this.StatusCredencial(dispositivo.Id_local);
                }

                return;
            }

            if (this.ExibirCredencial != null)
                this.ExibirCredencial(dispositivo.Id_local, this.morador.id_local);
        }

        /// <summary>
        /// Only raises the event with the row's id. The row is neither removed nor reloaded here;
        /// the host has to refresh.
        /// </summary>
        private void BtExcluirDispositivo_Click(object sender, RoutedEventArgs e)
        {
            DispositivoRow dispositivo = (sender as Button).DataContext as DispositivoRow;
            if (this.ExcluirCredencial != null)
                this.ExcluirCredencial(dispositivo.Id_local);
        }

        /// <summary>
        /// Passes both the credential id and the morador id, so it relies on morador having been
        /// loaded.
        /// </summary>
        private void BtEditarDispositivo_Click(object sender, RoutedEventArgs e)
        {
            DispositivoRow dispositivo = (sender as Button).DataContext as DispositivoRow;
            if (this.EditarCredencial != null)
                this.EditarCredencial(dispositivo.Id_local, this.morador.id_local);
        }

        /// <summary>
        /// Same event as a double-click on the history tab, reached from a row button instead.
        /// </summary>
        private void BtStatusDispositivo_Click(object sender, RoutedEventArgs e)
        {

            DispositivoRow dispositivo = (sender as Button).DataContext as DispositivoRow;
            if (this.StatusCredencial != null)
                this.StatusCredencial(dispositivo.Id_local);
        }

        private void BtHorariosH_Click(object sender, RoutedEventArgs e) {
            // With no morador loaded the click does nothing.
            if (morador != null) {
                // The schedule window opens for the morador, modally over the main window.
                HorariosJanela janela = new HorariosJanela(moradorIdLocal: morador.id_local);
                janela.Owner = GlobalVariables.MainWindow;
                janela.ShowDialog();
            }
        }

        /// <summary>
        /// Display row shared by both lists. Active rows fill NomeCadastrou, DataCadastrou and
        /// ExcluirVisibity. Inactive rows fill PessoaExcluiu and DataExclusao.
        /// </summary>
        private class DispositivoRow
        {
            public int Id_local { get; set; }
            public string Serial { get; set; }
            public string Numero { get; set; }
            public TipoDispositivo Tipo { get; set; }
            /// <summary>
            /// BIOMETRIA and CARTAO get fixed Portuguese labels ("CARTÃO" with its accent). Every
            /// other type shows its enum name.
            /// </summary>
            public string TipoNome
            {
                get
                {
                    if (this.Tipo == TipoDispositivo.BIOMETRIA)
                        return "BIOMETRIA";
                    if (this.Tipo == TipoDispositivo.CARTAO)
                        return "CARTÃO";

                    return this.Tipo.ToString();
                }
                private set { TipoNome = value; }
            }
            public string Identificador { get; set; }
            public DateTime? UltimoAcesso { get; set; }

            public string PessoaExcluiu { get; set; }
            public DateTime? DataExclusao { get; set; }

            public string NomeCadastrou { get; set; }

            public DateTime? DataCadastrou { get; set; }

            public Visibility ExcluirVisibity { get; set; }
        }
    }
}
