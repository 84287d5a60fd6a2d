/*
 * Lists visitors, or visit records when the history box is checked, in one grid. Each list comes
 * from a database query filtered by the search controls and is loaded one 30-row page at a time.
 * Every reload goes through CarregarControleAcesso, which calls CarregarVisitantes or
 * CarregarVisitas depending on cbHistoricoVisitas; each of these rebuilds the grid columns,
 * replaces the bound list and refreshes paginaAtual, totalRegistros and the page label. The paging
 * buttons move paginaAtual and reload without resetting it, while search, clear and mode change
 * reload from page zero. Double-click or Enter opens CadastroVisitante for the selected row, and
 * its VisitanteCadastrado event clears the filters and reloads.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Support;
using MiveMexLibrary;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dispositivo = MiveMex.DB.Model.Dispositivo;

namespace MiveMex.View
{
    /*
     * CONTROLE DE VISITANTES
     */
    public partial class ControleAcesso : Form
    {
        /// <summary>
        /// One grid row in history mode, built from one Ocorrencia; the three ids let
        /// dgvVisitantesSelectAction reload the visitor, device and occurrence when the row is
        /// opened.
        /// </summary>
        private class VisitaRow
        {
            public int ocorrencia_id_local { get; set; }

            public int? visitante_id_local { get; set; }

            public int? dispositivo_id_local { get; set; }

            public string nome { get; set; }

            public string unidade { get; set; }

            public string bloco { get; set; }

            /// <summary>
            /// Copied from the occurrence's nullable dt_chegada; CarregarVisitas orders pages by
            /// this value, newest first.
            /// </summary>
            public DateTime? entrada { get; set; }

            public DateTime? saida { get; set; }

            public bool finalizada { get; set; }
        }

        /// <summary>
        /// One grid row in visitor mode: one visitor paired with one active device, or with none;
        /// dgvVisitantesSelectAction uses the two ids to reload both.
        /// </summary>
        private class VisitanteRow
        {
            public int? visitante_id_local { get; set; }

            public int? dispositivo_id_local { get; set; }

            public string nome { get; set; }

            public string tipo { get; set; }

            /// <summary>
            /// Display text for the paired device, empty when the visitor has no active device.
            /// </summary>
            public string dispositivo { get; set; }

            public string documento { get; set; }

            public string ultima_visita { get; set; }

            public int total_visitas { get; set; }
        }

        /// <summary>
        /// Rows of the current visitor page, bound to the grid; dgvVisitantesSelectAction reads it
        /// by grid row index, so it must be the list the grid is showing.
        /// </summary>
        private SortableBindingList<VisitanteRow> listaVisitantes;

        /// <summary>
        /// Rows of the current history page, bound to the grid and read by row index in the same
        /// way as listaVisitantes.
        /// </summary>
        private SortableBindingList<VisitaRow> listaVisitas;

        /// <summary>
        /// May be null; every use checks it before writing the record count to its status label or
        /// refreshing user data.
        /// </summary>
        private FormHome formHome;

        /// <summary>
        /// Zero-based page number; multiplied by PAGINA_TAMANHO it gives the Skip offset of the
        /// query.
        /// </summary>
        private int paginaAtual;

        /// <summary>
        /// Count of all matching records from the last load, across every page; PaginacaoAvancar
        /// uses it to stop at the last page.
        /// </summary>
        private int totalRegistros;

        private const int PAGINA_TAMANHO = 30;

        /// <summary>
        /// If nobody is logged in, a modal login runs before the controls exist, and the home form
        /// refreshes its user data only if that login set a user. The first load runs with the
        /// history box unchecked, so visitors are listed. The block and type combos are filled
        /// after that load, so the first query has no type filter.
        /// </summary>
        public ControleAcesso(FormHome formHome)
        {
            this.formHome = formHome;

            if (GlobalVariables.PessoaLogada == null)
            {
                Login formLogin = new Login();
                formLogin.ShowDialog();

                if (GlobalVariables.PessoaLogada != null && formHome != null)
                {
                    formHome.SetDadosUsuario();
                }
            }

            InitializeComponent();

            CarregarControleAcesso(true, true);
            Combo.CarregarBlocos(ref cbBloco);
            Combo.CarregarTipoVisitante(ref cbTipoVisitante, true);
        }

        private void btPaginacaoAvancar_Click(object sender, EventArgs e)
        {
            PaginacaoAvancar();
        }

        private void btPaginacaoVoltar_Click(object sender, EventArgs e)
        {
            this.PaginacaoVoltar();
        }

        private void PaginacaoAvancar()
        {
            // The same limit applies in both modes. With 65 records, 65/30 is 2, so pages 0 to 2
            // exist and the move stops at page 2. With 60 records the remainder is 0, so the move
            // already stops at page 1. With 0 records it never moves.
            if ((this.cbHistoricoVisitas.Checked && (this.paginaAtual >= this.totalRegistros / PAGINA_TAMANHO || (this.paginaAtual == this.totalRegistros / PAGINA_TAMANHO - 1 && this.totalRegistros % PAGINA_TAMANHO == 0))) 
                || (!this.cbHistoricoVisitas.Checked && (this.paginaAtual >= this.totalRegistros / PAGINA_TAMANHO || (this.paginaAtual == this.totalRegistros / PAGINA_TAMANHO - 1 && this.totalRegistros % PAGINA_TAMANHO == 0))))
            {
                return;
            }
            this.paginaAtual++;
            // The parameterless overload passes reiniciarPaginacao false, so the new page number
            // survives the reload.
            this.CarregarControleAcesso();
        }

        private void PaginacaoVoltar()
        {
            // Page zero is the first page, so going back stops there.
            if (this.paginaAtual <= 0)
            {
                return;
            }
            this.paginaAtual--;
            this.CarregarControleAcesso();
        }

        /// <summary>
        /// Refills cbUnidade for the chosen block; with no block, or block 0, the unit list is
        /// emptied, which also drops the unit filter in CarregarVisitas. int.Parse throws if
        /// SelectedValue is not numeric text.
        /// </summary>
        private void carregarUnidades()
        {
            if (this.cbBloco.SelectedValue == null || string.IsNullOrEmpty(this.cbBloco.SelectedValue.ToString()) || int.Parse(this.cbBloco.SelectedValue.ToString()) == 0)
            {
                this.cbUnidade.DataSource = null;
                return;
            }

            Combo.CarregarUnidades(int.Parse(this.cbBloco.SelectedValue.ToString()), ref this.cbUnidade);
        }

        /// <summary>
        /// The single reload entry point: the history checkbox decides which query and which column
        /// set the grid gets.
        /// </summary>
        public void CarregarControleAcesso(bool inicializacao, bool reiniciarPaginacao)
        {
            if (this.cbHistoricoVisitas.Checked)
            {
                this.CarregarVisitas(inicializacao, reiniciarPaginacao);
                return;
            }
            this.CarregarVisitantes(inicializacao, reiniciarPaginacao);
        }

        /// <summary>
        /// These overloads fill in inicializacao as false; the parameterless one also keeps the
        /// current page.
        /// </summary>
        public void CarregarControleAcesso(bool reiniciarPaginacao)
        {
            CarregarControleAcesso(false, reiniciarPaginacao);
        }

        public void CarregarControleAcesso()
        {
            CarregarControleAcesso(false);
        }

        /// <summary>
        /// Builds the visitor query, takes one page ordered by name and counts all matches, then
        /// rebinds the grid with four columns. reiniciarPaginacao true returns to page zero before
        /// the Skip offset is computed.
        /// </summary>
        public void CarregarVisitantes(bool inicializacao = false, bool reiniciarPaginacao = true)
        {
            if (reiniciarPaginacao)
            {
                paginaAtual = 0;
            }

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // Left join of each visitor with its active devices through DefaultIfEmpty. A
                // visitor with no active device yields one pair with disp null; a visitor with two
                // active devices yields two pairs and so shows up twice.
                var consultaVisitantes =
                    from vis in dbContext.Visitante
                    from disp in dbContext.Dispositivo.Where(x => x.ativo && x.visitante_id_local == vis.id_local).DefaultIfEmpty()
                    select new { vis, disp };
                // Visitors whose ativo is null or false are excluded.
                consultaVisitantes = consultaVisitantes.Where(x => x.vis.ativo != null && x.vis.ativo.Value);

                // Pesquisa por nome, documento e placa de veículo.
                if (!string.IsNullOrWhiteSpace(this.tbNomeDocumento.Text))
                {
                    // Name matching lowercases both sides, and documento must match exactly. For
                    // plates, hyphens are removed from both sides, so the text matches with or
                    // without one. The last term also matches a visitor with an unfinished
                    // occurrence whose identificador equals the text, ignoring case.
                    consultaVisitantes = consultaVisitantes.Where(x => x.vis.nome.ToLower().Contains(tbNomeDocumento.Text.ToLower()) || x.vis.documento == tbNomeDocumento.Text || x.vis.veiculo_placa.Replace("-", "").ToLower().Contains(tbNomeDocumento.Text.ToLower().Replace("-", ""))
                        || dbContext.Ocorrencia.Any(ocor => !ocor.finalizada && ocor.visitante_id_local == x.vis.id_local && ocor.identificador.ToLower() == tbNomeDocumento.Text.ToLower()));
                }

                // Filtro por tipo de visitante.
                if (this.cbTipoVisitante.SelectedValue != null && !string.IsNullOrEmpty(cbTipoVisitante.SelectedValue.ToString()) && int.Parse(cbTipoVisitante.SelectedValue.ToString()) > 0)
                {
                    // Only a positive type id filters; 0, an empty value or no selection lists
                    // every type.
                    int visitanteTipo = int.Parse(cbTipoVisitante.SelectedValue.ToString());
                    consultaVisitantes = consultaVisitantes.Where(x => x.vis.visitante_tipo_id == visitanteTipo);
                }

                // Pesquisa por cartao.
                if (!string.IsNullOrWhiteSpace(this.tbNumCartao.Text))
                {
                    //Verifica o número que veio na pesquisa e converte pra a númeração correta de exibição nas telas.
                    string numeroCartao = "9999999";
                    // serial stays empty unless the text parses as a positive uint and the card
                    // type is C_125KHZ or MIFARE.
                    string serial = "";
                    uint numeroDigitado;
                    // TryParse sets numeroDigitado to 0 on failure, so neither serial branch below runs and
                    // serial stays empty.
                    if (uint.TryParse(tbNumCartao.Text, out numeroDigitado))
                    {
                        // For numeric input, the string returned by ConverterDeWiegand is read as
                        // hexadecimal and stored as decimal text, which is then compared with
                        // cartao_numero.
                        numeroCartao = UInt32.Parse(IntegradorLib.ConverterDeWiegand(tbNumCartao.Text), System.Globalization.NumberStyles.HexNumber).ToString();
                    }

                    if (GlobalVariables.CARTAO_TIPO == Enumeration.CartaoTipo.C_125KHZ && numeroDigitado > 0)
                    {
                        serial = IntegradorLib.ConverterDeWiegand(tbNumCartao.Text);
                    }
                    else if (GlobalVariables.CARTAO_TIPO == Enumeration.CartaoTipo.MIFARE && numeroDigitado > 0)
                    {
                        // The MIFARE serial is the typed number in lowercase hex, at least two
                        // digits, cut to its last six: 305419896 is 12345678 in hex and becomes
                        // 345678. Math.Max keeps shorter strings whole.
                        serial = numeroDigitado.ToString("x2");
                        serial = serial.Substring(Math.Max(0, serial.Length - 6));
                    }

                    // Keeps a visitor when any of its active devices matches the text by display
                    // serial, cartao_numero or serial (ignoring case), or matches the derived
                    // numeroCartao or serial. Every device of the visitor is checked, not only the
                    // one in the joined pair.
                    consultaVisitantes = consultaVisitantes.Where(x => dbContext.Dispositivo.Any(disp => disp.ativo &&
                        (disp.serial_exibicao.ToLower() == tbNumCartao.Text.ToLower() || disp.cartao_numero == numeroCartao ||
                        (disp.cartao_numero.ToLower() == tbNumCartao.Text.ToLower() || disp.serial.ToLower() == tbNumCartao.Text.ToLower() || disp.serial.ToLower() == serial.ToLower())) && disp.visitante_id_local == x.vis.id_local));
                }

                var resposta =
                    from x in consultaVisitantes
                    select new VisitanteRow
                    {
                        // For QR codes the device text is the type name alone; other types get the
                        // type name plus the serial. documento gets "/" and the UF id appended
                        // only when documento_uf_id is set.
                        visitante_id_local = (int?)x.vis.id_local,
                        dispositivo_id_local = (int?)x.disp.id_local,
                        nome = x.vis.nome,
                        tipo = "",
                        dispositivo = (x.disp != null) ? (x.disp.tipo_id == (int)Enumeration.TipoDispositivo.QR_CODE ? x.disp.tipo.nome : x.disp.tipo.nome + " - " + x.disp.serial) : "",
                        documento = x.vis.documento + (x.vis.documento_uf_id != null ? "/" + x.vis.documento_uf_id : ""),
                    };

                // Ordering comes before Skip and Take so that pages follow the name order; on page
                // 2 this skips 60 rows and takes at most 30.
                var consultaVisitantesOrdenada = resposta.OrderBy(x => x.nome).Skip(this.paginaAtual * PAGINA_TAMANHO).Take(PAGINA_TAMANHO).ToList();

                // Counts the unpaged query, so the total has one entry per visitor-device pair.
                this.totalRegistros = consultaVisitantes.Count();

                this.listaVisitantes = new SortableBindingList<VisitanteRow>();

                foreach (VisitanteRow item in consultaVisitantesOrdenada)
                {
                    this.listaVisitantes.Add(item);
                }

                // Columns are defined by hand below and bound through DataPropertyName, so
                // properties without a column, such as the ids, are never shown.
                dgvVisitantes.AutoGenerateColumns = false;

                // Coming from history mode leaves five columns; resetting DataSource and
                // ColumnCount gives exactly four, which are then renamed and rebound.
                if (dgvVisitantes.DataSource == null || dgvVisitantes.ColumnCount != 4)
                {
                    this.dgvVisitantes.DataSource = null;
                    this.dgvVisitantes.ColumnCount = 4;
                }

                this.dgvVisitantes.Columns[0].Name = "nome";
                this.dgvVisitantes.Columns[0].HeaderText = "Nome";
                this.dgvVisitantes.Columns[0].DataPropertyName = "nome";
                this.dgvVisitantes.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                this.dgvVisitantes.Columns[1].Name = "tipo";
                this.dgvVisitantes.Columns[1].HeaderText = "Tipo";
                this.dgvVisitantes.Columns[1].DataPropertyName = "tipo";
                this.dgvVisitantes.Columns[1].Width = 80;

                this.dgvVisitantes.Columns[2].Name = "documento";
                this.dgvVisitantes.Columns[2].HeaderText = "Documento";
                this.dgvVisitantes.Columns[2].DataPropertyName = "documento";
                this.dgvVisitantes.Columns[2].Width = 100;

                this.dgvVisitantes.Columns[3].Name = "dispositivo";
                this.dgvVisitantes.Columns[3].HeaderText = "Dispositivo";
                this.dgvVisitantes.Columns[3].DataPropertyName = "dispositivo";
                this.dgvVisitantes.Columns[3].Width = 130;

                this.dgvVisitantes.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;

                // Binding the new list replaces the previous page in the grid.
                dgvVisitantes.DataSource = this.listaVisitantes;
            }

            if (this.formHome != null)
                this.formHome.tsslNumRegistros.Text = this.totalRegistros.ToString() + " registros";

            // Shows the zero-based offset of the first row, the offset after the last row, and the
            // total. Page 1 with 30 rows out of 65 reads "30 - 60 de 65"; an empty result reads "0
            // - 0 de 0".
            lbPagina.Text = (paginaAtual * PAGINA_TAMANHO).ToString() + " - " + (paginaAtual * PAGINA_TAMANHO + this.listaVisitantes.Count).ToString() + " de " + this.totalRegistros.ToString();
        }

        /// <summary>
        /// History-mode load: one row per Ocorrencia that has a visitor, newest entry first, shown
        /// in five columns. It uses the shared search boxes plus the block, unit, date and
        /// inside-condominium filters of pnlBuscaVisitas.
        /// </summary>
        public void CarregarVisitas(bool inicializacao = false, bool reiniciarPaginacao = true)
        {
            if (reiniciarPaginacao)
            {
                paginaAtual = 0;
            }

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // Occurrences without a visitor are left out.
                var consulta = dbContext.Ocorrencia.Where(x => x.visitante_id_local != null);

                // Pesquisa por nome, documento e placa de veículo.
                if (!string.IsNullOrWhiteSpace(tbNomeDocumento.Text))
                {
                    // Same name, document and plate test as the visitor search, but without the
                    // identificador match.
                    consulta = consulta.Where(x => x.visitante.nome.ToLower().Contains(tbNomeDocumento.Text.ToLower()) || x.visitante.documento == tbNomeDocumento.Text || x.visitante.veiculo_placa.Replace("-", "").ToLower().Contains(tbNomeDocumento.Text.ToLower().Replace("-", "")));
                }

                // Pesquisa por cartao.
                if (!string.IsNullOrWhiteSpace(this.tbNumCartao.Text))
                {
                    //Verifica o número que veio na pesquisa e converte pra a númeração correta de exibição nas telas.
                    string numeroCartao = "9999999";
                    string serial = "";
                    uint numeroDigitado;
                    if (uint.TryParse(tbNumCartao.Text, out numeroDigitado))
                    {
                        numeroCartao = UInt32.Parse(IntegradorLib.ConverterDeWiegand(tbNumCartao.Text), System.Globalization.NumberStyles.HexNumber).ToString();
                    }

                    if (GlobalVariables.CARTAO_TIPO == Enumeration.CartaoTipo.C_125KHZ && numeroDigitado > 0)
                    {
                        serial = IntegradorLib.ConverterDeWiegand(tbNumCartao.Text);
                    }
                    else if (GlobalVariables.CARTAO_TIPO == Enumeration.CartaoTipo.MIFARE && numeroDigitado > 0)
                    {
                        serial = numeroDigitado.ToString("x2");
                        serial = serial.Substring(Math.Max(0, serial.Length - 6));
                    }

                    // Keeps an occurrence when its visitor has any active device matching the card
                    // text, whichever device the occurrence itself recorded.
                    consulta = consulta.Where(oco => dbContext.Dispositivo.Any(disp => disp.ativo &&
                        (disp.serial_exibicao.ToLower() == tbNumCartao.Text.ToLower() || disp.cartao_numero == numeroCartao ||
                        (disp.cartao_numero.ToLower() == tbNumCartao.Text.ToLower() || disp.serial.ToLower() == tbNumCartao.Text.ToLower() || disp.serial.ToLower() == serial.ToLower())) && disp.visitante_id_local == oco.visitante_id_local));
                }

                if (this.cbDentroCondominio.Checked)
                {
                    // Inside the condominium means the visitor has arrived and the occurrence is
                    // not finalized.
                    consulta = consulta.Where(x => x.dt_chegada.HasValue && !x.finalizada);
                }

                // Block and unit filters apply only for positive ids, and both can apply at once.
                if (this.cbBloco.SelectedValue != null && !string.IsNullOrEmpty(this.cbBloco.SelectedValue.ToString()) && int.Parse(this.cbBloco.SelectedValue.ToString()) > 0)
                {
                    int bloco = int.Parse(this.cbBloco.SelectedValue.ToString());
                    consulta = consulta.Where(x => x.unidade.bloco_id == bloco);
                }

                if (this.cbUnidade.SelectedValue != null && !string.IsNullOrEmpty(this.cbUnidade.SelectedValue.ToString()) && int.Parse(this.cbUnidade.SelectedValue.ToString()) > 0)
                {
                    int unidade = int.Parse(this.cbUnidade.SelectedValue.ToString());
                    consulta = consulta.Where(x => x.unidade_id == unidade);
                }

                DateTime dtEntrada;
                // While the picker's CustomFormat is a blank space, Text is blank and TryParse
                // fails, so this filter is off. Once a date is shown, the text parses with the
                // current culture and the filter starts at the beginning of that day.
                if (DateTime.TryParse(this.dtpEntrada.Text, out dtEntrada))
                {
                    dtEntrada = dtEntrada.Date;
                    consulta = consulta.Where(x => x.dt_chegada.HasValue && x.dt_chegada.Value >= dtEntrada);
                }

                DateTime dtSaida;
                if (DateTime.TryParse(this.dtpSaida.Text, out dtSaida))
                {
                    // 86399 seconds after midnight is 23:59:59, so visits that left at any time on
                    // the chosen day are kept.
                    dtSaida = dtSaida.Date.AddSeconds(86399);
                    consulta = consulta.Where(x => x.dt_saida.HasValue && x.dt_saida.Value <= dtSaida);
                }

                var resposta =
                    from x in consulta
                    select new VisitaRow
                    {
                        ocorrencia_id_local = x.id_local,
                        visitante_id_local = x.visitante_id_local,
                        dispositivo_id_local = x.dispositivo_id_local,
                        nome = x.visitante.nome,
                        unidade = x.unidade.nome,
                        bloco = x.unidade.bloco.nome,
                        entrada = x.dt_chegada,
                        saida = x.dt_saida,
                        finalizada = x.finalizada
                    };

                // Newest entry first; the count below covers the filtered occurrences before
                // paging.
                var consultaVisitasOrdenada = resposta.OrderByDescending(x => x.entrada).Skip(paginaAtual * PAGINA_TAMANHO).Take(PAGINA_TAMANHO).ToList();

                totalRegistros = consulta.Count();

                this.listaVisitas = new SortableBindingList<VisitaRow>();

                foreach (VisitaRow item in consultaVisitasOrdenada)
                {
                    this.listaVisitas.Add(item);
                }

                dgvVisitantes.AutoGenerateColumns = false;


                // Coming from visitor mode the grid has four columns; this rebuilds it with five
                // before they are renamed and rebound.
                if (dgvVisitantes.DataSource == null || dgvVisitantes.ColumnCount != 5)
                {
                    this.dgvVisitantes.DataSource = null;
                    this.dgvVisitantes.ColumnCount = 5;
                }

                this.dgvVisitantes.Columns[0].Name = "nome";
                this.dgvVisitantes.Columns[0].HeaderText = "Nome";
                this.dgvVisitantes.Columns[0].DataPropertyName = "nome";
                this.dgvVisitantes.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                this.dgvVisitantes.Columns[1].Name = "bloco";
                this.dgvVisitantes.Columns[1].HeaderText = "Bloco";
                this.dgvVisitantes.Columns[1].DataPropertyName = "bloco";
                this.dgvVisitantes.Columns[1].Width = 130;

                this.dgvVisitantes.Columns[2].Name = "unidade";
                this.dgvVisitantes.Columns[2].HeaderText = "Unidade";
                this.dgvVisitantes.Columns[2].DataPropertyName = "unidade";
                this.dgvVisitantes.Columns[2].Width = 80;

                this.dgvVisitantes.Columns[3].Name = "entrada";
                this.dgvVisitantes.Columns[3].HeaderText = "Horário entrada";
                this.dgvVisitantes.Columns[3].DataPropertyName = "entrada";
                this.dgvVisitantes.Columns[3].Width = 140;

                this.dgvVisitantes.Columns[4].Name = "saida";
                this.dgvVisitantes.Columns[4].HeaderText = "Horário saída";
                this.dgvVisitantes.Columns[4].DataPropertyName = "saida";
                this.dgvVisitantes.Columns[4].Width = 140;

                this.dgvVisitantes.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;

                this.dgvVisitantes.DataSource = this.listaVisitas;

                if (this.formHome != null)
                    this.formHome.tsslNumRegistros.Text = this.totalRegistros.ToString() + " registros";

                // Same offset, offset-after-last and total format as the visitor label.
                this.lbPagina.Text = (paginaAtual * PAGINA_TAMANHO).ToString() + " - " + (paginaAtual * PAGINA_TAMANHO + this.listaVisitas.Count).ToString() + " de " + this.totalRegistros.ToString();
            }
        }

        /// <summary>
        /// Opens an empty registration dialog modally, with the refresh handler attached, and puts
        /// focus back on btNovo after the dialog closes.
        /// </summary>
        private void btNovo_Click(object sender, EventArgs e)
        {
            CadastroVisitante cadastroVisitante = new CadastroVisitante();
            cadastroVisitante.VisitanteCadastrado += new VisitanteCadastrado(VisitanteCadastro_VisitanteCadastrado);
            cadastroVisitante.ShowDialog();
            btNovo.Select();
        }

        /// <summary>
        /// Public handler for the dialog's VisitanteCadastrado event; clicking Limpar clears the
        /// search filters and reloads from page zero.
        /// </summary>
        public void VisitanteCadastro_VisitanteCadastrado(Visitante visitante)
        {
            // Refresh.
            this.btLimpar.PerformClick();
        }

        private void btPesquisa_Click(object sender, EventArgs e)
        {
            this.CarregarControleAcesso(true);
        }

        private void cbBloco_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.carregarUnidades();
        }

        /// <summary>
        /// The date pickers keep their Value; only their display is blanked, which turns the date
        /// filters off in CarregarVisitas. cbDentroCondominio is left unchanged.
        /// </summary>
        private void btLimpar_Click(object sender, EventArgs e)
        {
            tbNomeDocumento.Text = "";
            this.cbTipoVisitante.SelectedIndex = -1;
            this.tbNumCartao.Text = "";
            cbBloco.SelectedValue = -1;
            dtpEntrada.CustomFormat = " ";
            dtpSaida.CustomFormat = " ";
            this.CarregarControleAcesso(true);
        }

        /// <summary>
        /// Any date change makes the picker show its date, which turns on the entry-date filter.
        /// </summary>
        private void dtpEntrada_ValueChanged(object sender, EventArgs e)
        {
            dtpEntrada.CustomFormat = "dd/MM/yyyy";
        }

        private void dtpSaida_ValueChanged(object sender, EventArgs e)
        {
            dtpSaida.CustomFormat = "dd/MM/yyyy";
        }

        /// <summary>
        /// Backspace or Delete blanks the display, turning the entry-date filter off without
        /// changing Value.
        /// </summary>
        private void dtpEntrada_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (new[] { Keys.Back, Keys.Delete }.Contains(e.KeyCode))
            {
                dtpEntrada.CustomFormat = " ";
            }
        }

        /// <summary>
        /// Backspace or Delete blanks the display, turning the exit-date filter off without
        /// changing Value.
        /// </summary>
        private void dtpSaida_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (new[] { Keys.Back, Keys.Delete }.Contains(e.KeyCode))
            {
                dtpSaida.CustomFormat = " ";
            }
        }

        private void dgvVisitantes_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// A double-click on a column header gives row index -1, which the select action ignores.
        /// </summary>
        private void dgvVisitantes_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            this.dgvVisitantesSelectAction(e.RowIndex, e.ColumnIndex);
        }

        /// <summary>
        /// Opens the selected row in CadastroVisitante. The same checkbox that chose the grid's
        /// contents chooses which list to read, and rowIndex is an index into that list.
        /// </summary>
        private void dgvVisitantesSelectAction(int rowIndex, int columnIndex)
        {
            if (rowIndex >= 0 && columnIndex >= 0)
            {
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    CadastroVisitante cadastroVisitante = null;
                    if (this.cbHistoricoVisitas.Checked)
                    {
                        VisitaRow itemSelecionado = listaVisitas.ElementAt(rowIndex);
                        // Each lookup uses FirstOrDefault, so a missing id, such as a null
                        // dispositivo_id_local, hands null to the dialog.
                        Visitante visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == itemSelecionado.visitante_id_local);
                        Dispositivo dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == itemSelecionado.dispositivo_id_local);
                        Ocorrencia ocorrencia = dbContext.Ocorrencia.FirstOrDefault(x => x.id_local == itemSelecionado.ocorrencia_id_local);
                        // History mode also passes the selected occurrence as a third argument.
                        cadastroVisitante = new CadastroVisitante(visitante, dispositivo, ocorrencia);
                    }
                    else
                    {
                        VisitanteRow itemSelecionado = listaVisitantes.ElementAt(rowIndex);
                        Visitante visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == itemSelecionado.visitante_id_local);
                        Dispositivo dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == itemSelecionado.dispositivo_id_local);
                        cadastroVisitante = new CadastroVisitante(visitante, dispositivo);
                    }
                    cadastroVisitante.VisitanteCadastrado += new VisitanteCadastrado(VisitanteCadastro_VisitanteCadastrado);
                    // The context stays open while the modal dialog runs, and focus returns to the
                    // grid afterwards.
                    cadastroVisitante.ShowDialog();
                    dgvVisitantes.Select();
                }
            }
        }

        /// <summary>
        /// Entering history mode unchecks the inside-condominium box before loading, and the extra
        /// filters are shown only in that mode. The reload starts at page zero because the total
        /// and the columns change.
        /// </summary>
        private void cbHistoricoVisitas_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cbHistoricoVisitas.Checked)
            {
                this.cbDentroCondominio.Checked = false;
            }
            this.pnlBuscaVisitas.Visible = this.cbHistoricoVisitas.Checked;
            this.CarregarControleAcesso(true);
        }

        private void dgvVisitantes_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                // SuppressKeyPress stops Enter from moving the grid to the next row, so the
                // current row is the one that opens.
                e.SuppressKeyPress = true;
                if (this.dgvVisitantes.CurrentCell != null)
                {
                    this.dgvVisitantesSelectAction(dgvVisitantes.CurrentCell.RowIndex, this.dgvVisitantes.CurrentCell.ColumnIndex);
                }
            }
        }
    }
}
