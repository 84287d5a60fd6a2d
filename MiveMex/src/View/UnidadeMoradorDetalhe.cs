/*
 * Shows the residents and vehicles of one unit in dgvMoradores and, below them, the devices that
 * belong to the selected row in dgvDispositivos. The constructor resolves the unit from a
 * resident's local id and loads the upper grid. Shown selects that resident, and every selection
 * change reloads the device grid, the filter label, the "Novo" button and the photo control.
 * Registering, editing or deactivating a device reloads the upper grid first; restoring the
 * previous selection there then refreshes the devices through the same selection handler. The
 * handlers share moradorSelecionado and two binding lists whose order matches the grid rows, so
 * row indexes are used directly as list indexes.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using MiveMexLibrary;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MiveMex.View
{
    public partial class UnidadeMoradorDetalhe : Form
    {
        /// <summary>
        /// Local id passed to the constructor; Shown looks for the row with this id_local to select
        /// it first.
        /// </summary>
        int moradorIdLocal;
        /// <summary>
        /// Unit whose residents and devices are listed; it stays 0 when the resident is not found
        /// or the parameterless constructor is used.
        /// </summary>
        int unidadeId;

        public class MoradorVeiculoRow
        {
            public int? id_local { get; set; }
            /// <summary>
            /// Id outside the local database; fcFoto_FotoCapturada sends id.Value to the web
            /// service.
            /// </summary>
            public int? id { get; set; }
            public int unidade_id { get; set; }
            public int bloco_id { get; set; }
            public string nome { get; set; }
            public string tipo { get; set; }
            /// <summary>
            /// Bound to the "Tipo" column; any tipo other than "m" or "v" shows an empty cell.
            /// </summary>
            public string tipoNome
            {
                get
                {
                    switch (tipo)
                    {
                        case "m":
                            return "Morador";
                        case "v":
                            return "Veículo";
                        default:
                            return "";
                    }
                }
            }
            public string foto { get; set; }
            /// <summary>
            /// Filled in memory after the query, from the list of device owner ids built in
            /// CarregarMoradoresVeiculos.
            /// </summary>
            public int numDispositivos { get; set; }
        }
        /// <summary>
        /// Replaced on each reload; item order matches dgvMoradores rows, which the selection
        /// handler relies on when it reads ElementAt(row index).
        /// </summary>
        private SortableBindingList<MoradorVeiculoRow> listaMoradoresVeiculos;

        /// <summary>
        /// One row of the device grid, built by CarregarDispositivos from the active devices that
        /// match the current filter.
        /// </summary>
        private class DispositivoRow
        {
            public int id_local { get; set; }
            public string serial { get; set; }
            public string numero { get; set; }
            public TipoDispositivo tipo { get; set; }
            /// <summary>
            /// Maps the two device types that get a display name and falls back to the enum member
            /// name for every other type.
            /// </summary>
            public string tipoNome
            {
                get
                {
                    switch (tipo)
                    {
                        case TipoDispositivo.BIOMETRIA_IP:
                            return "BIOMETRIA";
                        case TipoDispositivo.CARTAO_VISITANTE:
                            return "CARTÃO";
                        default:
                            return tipo.ToString();
                    }
                }
                private set { }
            }
            public string identificador { get; set; }
            public DateTime? ultimoAcesso { get; set; }
        }
        /// <summary>
        /// Rebuilt on each device reload; the row index from grid events is used as an index into
        /// this list for double-click and delete.
        /// </summary>
        private SortableBindingList<DispositivoRow> listaDispositivos;

        /// <summary>
        /// Row picked in dgvMoradores, or null when none is selected; set only by
        /// dgvMoradores_SelectionChanged.
        /// </summary>
        MoradorVeiculoRow moradorSelecionado;

        /// <summary>
        /// Optional card text; while it is set, each device reload tries to select and scroll to
        /// the matching device.
        /// </summary>
        string cartaoBusca;

        /// <summary>
        /// Builds only the controls and cameras; no unit, resident or device data is loaded.
        /// </summary>
        public UnidadeMoradorDetalhe()
        {
            InitializeComponent();

            fcFoto.CarregarCameras();
        }

        public UnidadeMoradorDetalhe(int moradorIdLocal, string cartao = null)
        {
            // unidadeId must be known before CarregarMoradoresVeiculos runs, so the resident is
            // looked up before the grids are filled.
            this.moradorIdLocal = moradorIdLocal;
            cartaoBusca = cartao;

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                var morador = dbContext.Morador.FirstOrDefault(x => x.id_local == this.moradorIdLocal);

                if (morador != null)
                {
                    unidadeId = morador.unidade_id;
                }
            }

            // Must precede the loads below, which write to the grids and labels it creates.
            InitializeComponent();

            CarregarMoradoresVeiculos();
            CarregarDadosSelecao();

            fcFoto.CarregarCameras();
        }

        /// <summary>
        /// Writes "unit name - block name" into lblUnidade; the navigation properties are read
        /// inside the using block, while the context is still open. The device filter label later
        /// repeats this text.
        /// </summary>
        private void CarregarDadosSelecao()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                var morador = dbContext.Morador.FirstOrDefault(x => x.id_local == this.moradorIdLocal);

                if (morador != null)
                {
                    lblUnidade.Text = morador.unidade.nome + " - " + morador.unidade.bloco.nome;
                }
            }
        }

        /// <summary>
        /// Rebuilds the upper grid: the two synthetic rows first, then the unit's active residents
        /// and vehicles ordered by name, each with its device count, and finally reselects the row
        /// that was selected before.
        /// </summary>
        private void CarregarMoradoresVeiculos()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // Kept as a query so it can be reused both inside the device filter and for the
                // row projection below.
                var query = dbContext.Morador.Where(x => x.ativo == true && x.unidade_id == unidadeId);

                // Owner ids of the unit's active devices, one entry per device, keeping null for
                // unowned ones; devices owned by someone outside the active residents are left
                // out. Example: two devices of resident 5, one of resident 7 and one with no owner
                // give [5, 5, 7, null].
                var moradorIdLocalDispositivos = dbContext.Dispositivo.Where(disp => disp.ativo == true && disp.unidade_id == this.unidadeId && ((disp.morador_id_local.HasValue && query.Select(mor => mor.id_local).ToList().Contains(disp.morador_id_local.Value)) || disp.morador_id_local.HasValue == false)).Select(disp => disp.morador_id_local).ToList();

                // The name is the person's name, or for a vehicle "make - model - colour - plate";
                // sorting happens in the database, and the counting Select after ToList runs in
                // memory when the foreach below enumerates it.
                var itensGrid = query.Select(mor => new MoradorVeiculoRow
                {
                    id_local = mor.id_local,
                    id = mor.morador,
                    unidade_id = mor.unidade_id,
                    bloco_id = mor.unidade.bloco_id,
                    nome = mor.pessoa_id_local.HasValue ? mor.pessoa.nome : mor.veiculo.marca.nome + " - " + mor.veiculo.modelo.nome + " - " + mor.veiculo.cor.nome + " - " + mor.veiculo.placa,
                    tipo = mor.pessoa_id_local.HasValue ? "m" : "v",
                    foto = mor.pessoa_id_local.HasValue && mor.pessoa.foto != null ? mor.pessoa.foto : null
                })
                .OrderBy(x => x.nome).ToList().Select(mor =>
                {
                    // Counts the entries equal to this row's id_local; with [5, 5, 7, null],
                    // resident 5 gets 2 and resident 7 gets 1. Resident rows always have an
                    // id_local, so the null branch does not match for them.
                    mor.numDispositivos = moradorIdLocalDispositivos.Where(disp => (!disp.HasValue && !mor.id_local.HasValue) || (disp.HasValue && mor.id_local.HasValue && disp.Value == mor.id_local.GetValueOrDefault())).Count();

                    return mor;
                });

                listaMoradoresVeiculos = new SortableBindingList<MoradorVeiculoRow>();
                listaMoradoresVeiculos.Add(new MoradorVeiculoRow() { id_local = 0, id = 0, nome = "Todos", numDispositivos = moradorIdLocalDispositivos.Count() });
                // "Não sincronizados" counts only the unowned entries, 1 in the example above.
                listaMoradoresVeiculos.Add(new MoradorVeiculoRow() { id_local = -1, id = -1, nome = "Não sincronizados", numDispositivos = moradorIdLocalDispositivos.Where(x => x.HasValue == false).Count() });

                foreach (MoradorVeiculoRow mv in itensGrid)
                {
                    listaMoradoresVeiculos.Add(mv);
                }

                dgvMoradores.AutoGenerateColumns = false;
                // Setting ColumnCount while a DataSource is bound throws, so the three columns are
                // created only on the first load; later reloads just rename and remap the same
                // columns.
                if (dgvMoradores.DataSource == null)
                {
                    dgvMoradores.ColumnCount = 3;
                }

                dgvMoradores.Columns[0].Name = "nome";
                dgvMoradores.Columns[0].HeaderText = "Nome";
                dgvMoradores.Columns[0].DataPropertyName = "nome";
                dgvMoradores.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                dgvMoradores.Columns[1].Name = "tipoNome";
                dgvMoradores.Columns[1].HeaderText = "Tipo";
                dgvMoradores.Columns[1].DataPropertyName = "tipoNome";
                dgvMoradores.Columns[1].Width = 130;

                dgvMoradores.Columns[2].Name = "numDispositivos";
                dgvMoradores.Columns[2].HeaderText = "Dispositivos";
                dgvMoradores.Columns[2].DataPropertyName = "numDispositivos";
                dgvMoradores.Columns[2].Width = 130;

                // Captured before rebinding because the selection changes below go through
                // dgvMoradores_SelectionChanged, which overwrites moradorSelecionado.
                var moradorSelecionadoAnterior = moradorSelecionado;

                dgvMoradores.DataSource = listaMoradoresVeiculos;

                // Matches by id_local, so the synthetic rows (0 and -1) are found again too. When
                // no row matches, linha ends equal to Count and the grid keeps whatever selection
                // binding left.
                if (moradorSelecionadoAnterior != null && listaMoradoresVeiculos.Count > 0)
                {
                    int linha = 0;

                    for (linha = 0; linha < listaMoradoresVeiculos.Count; linha++)
                    {
                        if (listaMoradoresVeiculos[linha].id_local == moradorSelecionadoAnterior.id_local)
                        {
                            break;
                        }
                    }

                    if (linha < listaMoradoresVeiculos.Count)
                    {
                        dgvMoradores.ClearSelection();
                        dgvMoradores.Rows[linha].Selected = true;
                    }
                }
            }
        }
        private void pnlMoradoresVeiculos_Paint(object sender, PaintEventArgs e)
        {
            // Draws a light grey border around the panel on every repaint.
            ControlPaint.DrawBorder(e.Graphics, pnlMoradoresVeiculos.ClientRectangle, Color.LightGray, ButtonBorderStyle.Solid);
        }

        private void pnlDispositivos_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, pnlDispositivos.ClientRectangle, Color.LightGray, ButtonBorderStyle.Solid);
        }

        private void dgvMoradores_CellEnter(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Selects the resident passed to the constructor once the form is visible. The selection
        /// change loads that resident's devices; if no row matches, linha equals Count and the
        /// default selection stays.
        /// </summary>
        private void UnidadeMoradorDetalhe_Shown(object sender, EventArgs e)
        {
            int linha = 0;

            for (linha = 0; linha < listaMoradoresVeiculos.Count; linha++)
            {
                if (listaMoradoresVeiculos[linha].id_local == moradorIdLocal)
                {
                    break;
                }
            }

            if (linha < listaMoradoresVeiculos.Count)
            {
                dgvMoradores.ClearSelection();
                dgvMoradores.Rows[linha].Selected = true;
            }
        }

        /// <summary>
        /// Runs on every selection change, including ClearSelection, so a reselect loads devices
        /// twice and the last call wins.
        /// </summary>
        private void dgvMoradores_SelectionChanged(object sender, EventArgs e)
        {
            moradorSelecionado = null;

            if (dgvMoradores.SelectedRows.Count > 0)
            {
                // The grid row index is used as an index into listaMoradoresVeiculos, which is
                // valid because the list is the grid's DataSource.
                moradorSelecionado = listaMoradoresVeiculos.ElementAt(dgvMoradores.SelectedRows[0].Index);
            }

            // Called even with nothing selected, in which case CarregarDispositivos falls back to
            // the unit-wide view.
            CarregarDispositivos();
        }

        /// <summary>
        /// Chooses a filter from the selected row (0 = whole unit, -1 = unit devices with no owner,
        /// &gt;0 = one resident), sets the label, button and photo for it, binds the matching
        /// active devices, and then highlights the device matching cartaoBusca if there is one.
        /// </summary>
        private void CarregarDispositivos()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // Local filter value that shadows the field of the same name; it stays 0, the
                // unit-wide view, when no row is selected.
                int moradorIdLocal = 0;

                if (dgvMoradores.SelectedRows.Count > 0)
                {
                    // Every row, synthetic or loaded, has an id_local, so Value is read directly.
                    moradorIdLocal = moradorSelecionado.id_local.Value;

                    if (moradorSelecionado.id_local.Value == 0)
                    {
                        lblFiltro.Text = "Dispositivos da unidade " + lblUnidade.Text;
                        btNovoDispositivo.Enabled = false;
                        fcFoto.CaminhoFotoAtual = null;
                        fcFoto.Enabled = false;
                    }
                    else if (moradorSelecionado.id_local.Value == -1)
                    {
                        lblFiltro.Text = "Dispositivos não sincronizados da unidade " + lblUnidade.Text;
                        btNovoDispositivo.Enabled = false;
                        fcFoto.CaminhoFotoAtual = null;
                        fcFoto.Enabled = false;
                    }
                    else
                    {
                        lblFiltro.Text = "Dispositivos de " + moradorSelecionado.nome;
                        // A photo path that exists on disk is shown as is; otherwise it is treated
                        // as relative and appended to GlobalVariables.URL_VDS.
                        if (!string.IsNullOrWhiteSpace(moradorSelecionado.foto))
                        {
                            if (File.Exists(moradorSelecionado.foto))
                            {
                                fcFoto.CaminhoFotoAtual = moradorSelecionado.foto;
                            }
                            else
                            {
                                fcFoto.CaminhoFotoAtual = GlobalVariables.URL_VDS + moradorSelecionado.foto;
                            }
                        }
                        else
                        {
                            fcFoto.CaminhoFotoAtual = null;
                        }

                        // Only real resident or vehicle rows allow adding a device or capturing a
                        // photo; the synthetic rows and an empty selection disable both.
                        btNovoDispositivo.Enabled = true;
                        fcFoto.Enabled = true;
                    }
                }
                else
                {
                    lblFiltro.Text = "Dispositivos da unidade " + lblUnidade.Text;
                    btNovoDispositivo.Enabled = false;
                    fcFoto.CaminhoFotoAtual = null;
                    fcFoto.Enabled = false;
                }

                // The three branches are exclusive by the filter value; the resident branch
                // matches on owner id alone, without a unit check.
                var query = dbContext.Dispositivo.Where(x => x.ativo == true
&& ((moradorIdLocal > 0 && x.morador_id_local == moradorIdLocal) || (moradorIdLocal == 0 && x.unidade_id == unidadeId) || (moradorIdLocal == -1 && x.unidade_id == unidadeId && !x.morador_id_local.HasValue))
);

                // numero is the display serial, plus " - bio N" for BIOMETRIA devices from the
                // three listed makers, e.g. display serial "123" with fingerprint 4 gives "123 -
                // bio 4".
                var resultItens = query.Select(x => new DispositivoRow
                {
                    id_local = x.id_local,
                    serial = x.serial,
                    numero = x.serial_exibicao + ((x.tipo_id == (int)TipoDispositivo.BIOMETRIA && (x.grupo.equipamento_fabricante == (int)EquipamentoFabricante.CONTROL_ID || x.grupo.equipamento_fabricante == (int)EquipamentoFabricante.INTELBRAS || x.grupo.equipamento_fabricante == (int)EquipamentoFabricante.VIRDI)) ? " - bio " + x.fingerprint_id.ToString() : "" + ""),
                    tipo = (TipoDispositivo)x.tipo_id,
                    identificador = x.identificador,
                    ultimoAcesso = x.dt_ultimo_acesso
                }).ToList();

                listaDispositivos = new SortableBindingList<DispositivoRow>();
                
                foreach (DispositivoRow disp in resultItens)
                {
                    listaDispositivos.Add(disp);
                }

                dgvDispositivos.AutoGenerateColumns = false;
                // Same guard as the upper grid: five bound columns are created only on the first
                // load and remapped on later ones.
                if (dgvDispositivos.DataSource == null)
                {
                    dgvDispositivos.ColumnCount = 5;
                }

                dgvDispositivos.Columns[0].Name = "serial";
                dgvDispositivos.Columns[0].HeaderText = "Serial";
                dgvDispositivos.Columns[0].DataPropertyName = "serial";
                dgvDispositivos.Columns[0].Width = 85;

                dgvDispositivos.Columns[1].Name = "numero";
                dgvDispositivos.Columns[1].HeaderText = "Numero";
                dgvDispositivos.Columns[1].DataPropertyName = "numero";
                dgvDispositivos.Columns[1].Width = 110;

                dgvDispositivos.Columns[2].Name = "tipoNome";
                dgvDispositivos.Columns[2].HeaderText = "Tipo";
                dgvDispositivos.Columns[2].DataPropertyName = "tipoNome";
                dgvDispositivos.Columns[2].Width = 130;

                dgvDispositivos.Columns[3].Name = "identificador";
                dgvDispositivos.Columns[3].HeaderText = "Identificador";
                dgvDispositivos.Columns[3].DataPropertyName = "identificador";
                dgvDispositivos.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                dgvDispositivos.Columns[4].Name = "ultimoAcesso";
                dgvDispositivos.Columns[4].HeaderText = "Ultimo acesso";
                dgvDispositivos.Columns[4].DataPropertyName = "ultimoAcesso";
                dgvDispositivos.Columns[4].Width = 135;

                // Instância as colunas do grid \\
                DataGridViewButtonColumn buttonColumn = new DataGridViewButtonColumn();
                // A new button column is built on each call, but the name check below inserts it
                // only once, so reloads do not add a second delete column.
                buttonColumn.Name = "apagar";
                buttonColumn.Text = "X";
                buttonColumn.HeaderText = "Apagar";
                buttonColumn.UseColumnTextForButtonValue = true;
                buttonColumn.Width = 70;
                // Adiciona as colunas ao grid \\
                if (dgvDispositivos.Columns["apagar"] == null) dgvDispositivos.Columns.Insert(5, buttonColumn);

                // Setting the DataSource last lets the columns above, which already have their
                // DataPropertyName set, bind to the new list.
                dgvDispositivos.DataSource = listaDispositivos;

                if (!String.IsNullOrWhiteSpace(cartaoBusca))
                {
                    // Placeholder card number compared against cartao_numero when cartaoBusca does
                    // not parse as a number.
                    string numeroCartao = "9999999";
                    string serial = "";

                    uint numeroBusca;
                    // When parsing fails, numeroBusca is 0. So the numeroBusca > 0 checks below also require
                    // cartaoBusca to be a nonzero uint, and numeroCartao keeps its initial value.
                    if (uint.TryParse(cartaoBusca, out numeroBusca))
                    {
                        // ConverterDeWiegand returns hexadecimal text, which is parsed and turned
                        // into a decimal string for comparison with cartao_numero.
                        numeroCartao = uint.Parse(IntegradorLib.ConverterDeWiegand(cartaoBusca), NumberStyles.HexNumber).ToString();
                    }

                    // The extra serial candidate depends on the configured card type; for any
                    // other type, or when cartaoBusca is not a nonzero number, it stays empty.
                    if (GlobalVariables.CARTAO_TIPO == CartaoTipo.C_125KHZ && numeroBusca > 0)
                    {
                        serial = IntegradorLib.ConverterDeWiegand(cartaoBusca);
                    }
                    else if (GlobalVariables.CARTAO_TIPO == CartaoTipo.MIFARE && numeroBusca > 0)
                    {
                        // For MIFARE the raw text is used, e.g. "1234567890" becomes "567890"
                        // after the trim below.
                        serial = cartaoBusca;

                        // Keeps only the last six characters when cartaoBusca has at least six
                        // characters.
                        if (serial.Length > 6) serial = serial.Substring(serial.Length - 6, 6);
                    }

                    // Case-insensitive match on display serial, card number (converted or raw) or
                    // serial (raw or converted). The owner must equal the current filter value, so
                    // only a device of the selected resident can be found.
                    var disp = dbContext.Dispositivo.FirstOrDefault(dispositivo => dispositivo.ativo == true && (dispositivo.serial_exibicao.ToLower() == cartaoBusca.ToLower() || dispositivo.cartao_numero == numeroCartao || dispositivo.cartao_numero.ToLower() == cartaoBusca.ToLower() || dispositivo.serial.ToLower() == cartaoBusca.ToLower() || dispositivo.serial.ToLower() == serial.ToLower()) && dispositivo.morador_id_local == moradorIdLocal);

                    // Finds the device's row by id_local, then selects it and scrolls it to the
                    // top; nothing changes if it is not in the current list.
                    if (disp != null && listaDispositivos.Count > 0)
                    {
                        int linha = 0;

                        for (linha = 0; linha < listaDispositivos.Count; linha++)
                        {
                            if (listaDispositivos[linha].id_local == disp.id_local)
                            {
                                break;
                            }
                        }

                        if (linha < listaDispositivos.Count)
                        {
                            dgvDispositivos.ClearSelection();
                            dgvDispositivos.Rows[linha].Selected = true;
                            dgvDispositivos.FirstDisplayedScrollingRowIndex = linha;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the registration dialog modally for the selected row. The handler attached to it
        /// reloads the upper grid, which updates the counts and, through the restored selection,
        /// the device grid.
        /// </summary>
        private void btNovoDispositivo_Click(object sender, EventArgs e)
        {
            if (moradorSelecionado == null) return;

            DispositivoCadastro dispositivoCadastro = new DispositivoCadastro(moradorSelecionado, null);
            dispositivoCadastro.DispositivoCadastrado += DispositivoCadastro_DispositivoCadastrado;
            dispositivoCadastro.ShowDialog();
        }

        /// <summary>
        /// Reloads residents rather than devices directly; the device grid follows through the
        /// selection restored in CarregarMoradoresVeiculos.
        /// </summary>
        private void DispositivoCadastro_DispositivoCadastrado(DB.Model.Dispositivo dispositivo)
        {
            CarregarMoradoresVeiculos();
        }

        /// <summary>
        /// Double-click on a data cell opens the registration dialog for the clicked device; header
        /// row or header column clicks give -1 and are ignored.
        /// </summary>
        private void dgvDispositivos_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // Loaded in a short-lived context that is disposed before the dialog opens, so the
                // dialog receives a detached entity.
                DB.Model.Dispositivo dispositivo = null;
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    var idLocalDispositivo = listaDispositivos.ElementAt(e.RowIndex).id_local;
                    dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == idLocalDispositivo);
                }

                MoradorVeiculoRow mor;

                if (moradorSelecionado != null && moradorSelecionado.id_local > 0)
                {
                    mor = moradorSelecionado;
                }
                else
                {
                    mor = listaMoradoresVeiculos.FirstOrDefault(x => x.id_local == dispositivo.morador_id_local);
                }

                DispositivoCadastro dispositivoCadastro = new DispositivoCadastro(mor, dispositivo);
                dispositivoCadastro.DispositivoCadastrado += DispositivoCadastro_DispositivoCadastrado;
                dispositivoCadastro.ShowDialog();
            }
        }

        /// <summary>
        /// The "apagar" button of a device row deactivates that device, after confirmation, and
        /// reloads the lists.
        /// </summary>
        private void dgvDispositivos_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header row clicks (-1) and clicks on any column other than "apagar" do nothing.
            if (e.RowIndex < 0 || dgvDispositivos.Columns[e.ColumnIndex].Name != "apagar")
                return;
            if (MessageBox.Show("Excluir este dispositivo?", "Atenção", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;

            // Read before the context opens; the row index indexes listaDispositivos as the grid's
            // DataSource.
            int idLocalDispositivo = listaDispositivos.ElementAt(e.RowIndex).id_local;
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                var dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == idLocalDispositivo);
                if (dispositivo == null)
                    return;

                // Deactivates rather than deletes: records who removed the device (null when
                // nobody is logged in), stamps the update time and marks it unsynchronized so the
                // change is sent out later.
                dispositivo.ativo = false;
                dispositivo.pessoa_exclusao = GlobalVariables.PessoaLogada?.pessoa;
                dispositivo.dt_update = DateTime.Now;
                dispositivo.sincronizado = false;
                dbContext.SaveChanges();
            }

            // Reloading the upper grid updates the device counts and, through the restored
            // selection, removes the deactivated device from the list.
            CarregarMoradoresVeiculos();
        }

        /// <summary>
        /// Stores a newly captured photo for the selected person, marks the person and resident
        /// records unsynchronized, then tries to upload the photo and marks both synchronized on
        /// success.
        /// </summary>
        private void fcFoto_FotoCapturada(string caminhoFoto)
        {
            if (moradorSelecionado == null) return;

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // Vehicle rows have no person, so pessoa is null and nothing is saved; synthetic
                // rows never get here because the photo control is disabled for them.
                var pessoa = dbContext.Morador.Where(x => x.id_local == moradorSelecionado.id_local).Select(x => x.pessoa).FirstOrDefault();

                if (pessoa != null)
                {
                    pessoa.foto = caminhoFoto;
                    pessoa.dt_update = DateTime.Now;
                    pessoa.sincronizado = false;

                    // Saved before the upload so the new photo path is kept locally even if the
                    // web service call fails.
                    dbContext.SaveChanges();

                    var morador = dbContext.Morador.Where(x => x.id_local == moradorSelecionado.id_local).FirstOrDefault();

                    if (morador != null)
                    {
                        morador.dt_update = DateTime.Now;
                        morador.sincronizado = false;
                        dbContext.SaveChanges();
                    }

                    try
                    {
                        WSAcesso.WSAcessoV3 wsAcesso = new WSAcesso.WSAcessoV3();

                        // Sends the whole image file as Base64 under the resident's remote id; a
                        // false result leaves both records marked unsynchronized.
                        if (wsAcesso.salvarFoto(GlobalVariables.Token, moradorSelecionado.id.Value, Convert.ToBase64String(File.ReadAllBytes(caminhoFoto))))
                        {
                            pessoa.sincronizado = true;
                            pessoa.dt_update = DateTime.Now;

                            if (morador != null)
                            {
                                morador.sincronizado = true;
                                morador.dt_update = DateTime.Now;
                                dbContext.SaveChanges();
                            }
                        }

                        // Persists the person's flags on success when no resident record was
                        // found; after a false result there is nothing new to save.
                        dbContext.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // Upload or file errors are only logged, with message and stack trace; the
                        // local photo change stays saved and unsynchronized.
                        LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                    }

                    // Recarregar grid, porque pode ser que a adição / mudança de foto tenha mudado a posição do morador nos resultados (se a pesquisa for ordenada por foto)
                    Task.Factory.StartNew(() => { Thread.Sleep(100); }).ContinueWith(x => Util.InvokeIfRequired(Form.ActiveForm, () => CarregarMoradoresVeiculos()), SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current);
                }
            }
        }
    }
}
