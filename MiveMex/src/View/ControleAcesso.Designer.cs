namespace MiveMex.View
{
    partial class ControleAcesso
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgvVisitantes = new System.Windows.Forms.DataGridView();
            this.btNovo = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbNomeDocumento = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cbUnidade = new System.Windows.Forms.ComboBox();
            this.cbBloco = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.dtpEntrada = new System.Windows.Forms.DateTimePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.dtpSaida = new System.Windows.Forms.DateTimePicker();
            this.btPesquisa = new System.Windows.Forms.Button();
            this.btLimpar = new System.Windows.Forms.Button();
            this.cbDentroCondominio = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbNumCartao = new System.Windows.Forms.TextBox();
            this.cbHistoricoVisitas = new System.Windows.Forms.CheckBox();
            this.cbTipoVisitante = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.lbPagina = new System.Windows.Forms.Label();
            this.btPaginacaoAvancar = new System.Windows.Forms.Button();
            this.btPaginacaoVoltar = new System.Windows.Forms.Button();
            this.pnlBuscaVisitas = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvVisitantes)).BeginInit();
            this.pnlBuscaVisitas.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvVisitantes
            // 
            this.dgvVisitantes.AllowUserToAddRows = false;
            this.dgvVisitantes.AllowUserToResizeRows = false;
            this.dgvVisitantes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvVisitantes.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Gray;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvVisitantes.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvVisitantes.ColumnHeadersHeight = 40;
            this.dgvVisitantes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvVisitantes.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvVisitantes.EnableHeadersVisualStyles = false;
            this.dgvVisitantes.GridColor = System.Drawing.Color.Gray;
            this.dgvVisitantes.Location = new System.Drawing.Point(216, 12);
            this.dgvVisitantes.Margin = new System.Windows.Forms.Padding(0);
            this.dgvVisitantes.Name = "dgvVisitantes";
            this.dgvVisitantes.ReadOnly = true;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.Gray;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvVisitantes.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvVisitantes.RowHeadersVisible = false;
            this.dgvVisitantes.RowTemplate.Height = 30;
            this.dgvVisitantes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvVisitantes.Size = new System.Drawing.Size(535, 566);
            this.dgvVisitantes.TabIndex = 0;
            this.dgvVisitantes.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvVisitantes_CellClick);
            this.dgvVisitantes.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvVisitantes_CellDoubleClick);
            this.dgvVisitantes.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvVisitantes_KeyDown);
            // 
            // btNovo
            // 
            this.btNovo.BackColor = System.Drawing.Color.Gray;
            this.btNovo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btNovo.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btNovo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btNovo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btNovo.ForeColor = System.Drawing.Color.White;
            this.btNovo.Location = new System.Drawing.Point(15, 12);
            this.btNovo.Name = "btNovo";
            this.btNovo.Size = new System.Drawing.Size(180, 41);
            this.btNovo.TabIndex = 2;
            this.btNovo.Text = "Novo";
            this.btNovo.UseVisualStyleBackColor = false;
            this.btNovo.Click += new System.EventHandler(this.btNovo_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(11, 71);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(157, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Nome/documento/placa";
            // 
            // tbNomeDocumento
            // 
            this.tbNomeDocumento.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbNomeDocumento.Location = new System.Drawing.Point(15, 91);
            this.tbNomeDocumento.Name = "tbNomeDocumento";
            this.tbNomeDocumento.Size = new System.Drawing.Size(180, 26);
            this.tbNomeDocumento.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(1, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Unidade";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(4, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 17);
            this.label3.TabIndex = 3;
            this.label3.Text = "Bloco";
            // 
            // cbUnidade
            // 
            this.cbUnidade.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUnidade.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbUnidade.FormattingEnabled = true;
            this.cbUnidade.Location = new System.Drawing.Point(5, 88);
            this.cbUnidade.Name = "cbUnidade";
            this.cbUnidade.Size = new System.Drawing.Size(180, 28);
            this.cbUnidade.TabIndex = 4;
            // 
            // cbBloco
            // 
            this.cbBloco.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBloco.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbBloco.FormattingEnabled = true;
            this.cbBloco.Location = new System.Drawing.Point(5, 24);
            this.cbBloco.Name = "cbBloco";
            this.cbBloco.Size = new System.Drawing.Size(180, 28);
            this.cbBloco.TabIndex = 5;
            this.cbBloco.SelectedIndexChanged += new System.EventHandler(this.cbBloco_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(1, 130);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(111, 17);
            this.label4.TabIndex = 6;
            this.label4.Text = "Data de entrada";
            // 
            // dtpEntrada
            // 
            this.dtpEntrada.CalendarFont = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtpEntrada.CustomFormat = " ";
            this.dtpEntrada.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtpEntrada.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpEntrada.Location = new System.Drawing.Point(5, 150);
            this.dtpEntrada.Name = "dtpEntrada";
            this.dtpEntrada.Size = new System.Drawing.Size(180, 26);
            this.dtpEntrada.TabIndex = 7;
            this.dtpEntrada.ValueChanged += new System.EventHandler(this.dtpEntrada_ValueChanged);
            this.dtpEntrada.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.dtpEntrada_PreviewKeyDown);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(2, 189);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(96, 17);
            this.label5.TabIndex = 8;
            this.label5.Text = "Data de saída";
            // 
            // dtpSaida
            // 
            this.dtpSaida.CalendarFont = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtpSaida.CustomFormat = " ";
            this.dtpSaida.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtpSaida.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpSaida.Location = new System.Drawing.Point(5, 209);
            this.dtpSaida.Name = "dtpSaida";
            this.dtpSaida.Size = new System.Drawing.Size(180, 26);
            this.dtpSaida.TabIndex = 9;
            this.dtpSaida.ValueChanged += new System.EventHandler(this.dtpSaida_ValueChanged);
            this.dtpSaida.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.dtpSaida_PreviewKeyDown);
            // 
            // btPesquisa
            // 
            this.btPesquisa.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btPesquisa.BackColor = System.Drawing.Color.Gray;
            this.btPesquisa.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btPesquisa.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPesquisa.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btPesquisa.ForeColor = System.Drawing.Color.White;
            this.btPesquisa.Location = new System.Drawing.Point(99, 586);
            this.btPesquisa.Name = "btPesquisa";
            this.btPesquisa.Size = new System.Drawing.Size(96, 30);
            this.btPesquisa.TabIndex = 10;
            this.btPesquisa.Text = "Pesquisar";
            this.btPesquisa.UseVisualStyleBackColor = false;
            this.btPesquisa.Click += new System.EventHandler(this.btPesquisa_Click);
            // 
            // btLimpar
            // 
            this.btLimpar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btLimpar.BackColor = System.Drawing.Color.Gray;
            this.btLimpar.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btLimpar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btLimpar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btLimpar.ForeColor = System.Drawing.Color.White;
            this.btLimpar.Location = new System.Drawing.Point(15, 586);
            this.btLimpar.Name = "btLimpar";
            this.btLimpar.Size = new System.Drawing.Size(78, 30);
            this.btLimpar.TabIndex = 11;
            this.btLimpar.Text = "Limpar";
            this.btLimpar.UseVisualStyleBackColor = false;
            this.btLimpar.Click += new System.EventHandler(this.btLimpar_Click);
            // 
            // cbDentroCondominio
            // 
            this.cbDentroCondominio.AutoSize = true;
            this.cbDentroCondominio.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.cbDentroCondominio.Location = new System.Drawing.Point(5, 253);
            this.cbDentroCondominio.Name = "cbDentroCondominio";
            this.cbDentroCondominio.Size = new System.Drawing.Size(166, 21);
            this.cbDentroCondominio.TabIndex = 13;
            this.cbDentroCondominio.Text = "Dentro do condomínio";
            this.cbDentroCondominio.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(11, 192);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(122, 17);
            this.label6.TabIndex = 14;
            this.label6.Text = "Número do cartão";
            // 
            // tbNumCartao
            // 
            this.tbNumCartao.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbNumCartao.Location = new System.Drawing.Point(15, 210);
            this.tbNumCartao.Name = "tbNumCartao";
            this.tbNumCartao.Size = new System.Drawing.Size(180, 26);
            this.tbNumCartao.TabIndex = 15;
            // 
            // cbHistoricoVisitas
            // 
            this.cbHistoricoVisitas.AutoSize = true;
            this.cbHistoricoVisitas.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.cbHistoricoVisitas.Location = new System.Drawing.Point(15, 252);
            this.cbHistoricoVisitas.Name = "cbHistoricoVisitas";
            this.cbHistoricoVisitas.Size = new System.Drawing.Size(195, 21);
            this.cbHistoricoVisitas.TabIndex = 19;
            this.cbHistoricoVisitas.Text = "Mostrar histórico de visitas";
            this.cbHistoricoVisitas.UseVisualStyleBackColor = true;
            this.cbHistoricoVisitas.CheckedChanged += new System.EventHandler(this.cbHistoricoVisitas_CheckedChanged);
            // 
            // cbTipoVisitante
            // 
            this.cbTipoVisitante.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTipoVisitante.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbTipoVisitante.FormattingEnabled = true;
            this.cbTipoVisitante.Location = new System.Drawing.Point(15, 149);
            this.cbTipoVisitante.Name = "cbTipoVisitante";
            this.cbTipoVisitante.Size = new System.Drawing.Size(180, 28);
            this.cbTipoVisitante.TabIndex = 21;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(14, 129);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(36, 17);
            this.label7.TabIndex = 20;
            this.label7.Text = "Tipo";
            // 
            // lbPagina
            // 
            this.lbPagina.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lbPagina.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lbPagina.ForeColor = System.Drawing.Color.Gray;
            this.lbPagina.Location = new System.Drawing.Point(491, 588);
            this.lbPagina.Name = "lbPagina";
            this.lbPagina.Size = new System.Drawing.Size(191, 28);
            this.lbPagina.TabIndex = 60;
            this.lbPagina.Text = "Pagina";
            this.lbPagina.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btPaginacaoAvancar
            // 
            this.btPaginacaoAvancar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btPaginacaoAvancar.BackColor = System.Drawing.Color.DarkGray;
            this.btPaginacaoAvancar.BackgroundImage = global::MiveMex.Properties.Resources.avancar;
            this.btPaginacaoAvancar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btPaginacaoAvancar.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btPaginacaoAvancar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPaginacaoAvancar.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btPaginacaoAvancar.ForeColor = System.Drawing.Color.White;
            this.btPaginacaoAvancar.Location = new System.Drawing.Point(722, 589);
            this.btPaginacaoAvancar.Name = "btPaginacaoAvancar";
            this.btPaginacaoAvancar.Size = new System.Drawing.Size(28, 28);
            this.btPaginacaoAvancar.TabIndex = 59;
            this.btPaginacaoAvancar.UseVisualStyleBackColor = false;
            this.btPaginacaoAvancar.Click += new System.EventHandler(this.btPaginacaoAvancar_Click);
            // 
            // btPaginacaoVoltar
            // 
            this.btPaginacaoVoltar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btPaginacaoVoltar.BackColor = System.Drawing.Color.DarkGray;
            this.btPaginacaoVoltar.BackgroundImage = global::MiveMex.Properties.Resources.voltar;
            this.btPaginacaoVoltar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btPaginacaoVoltar.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btPaginacaoVoltar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPaginacaoVoltar.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btPaginacaoVoltar.ForeColor = System.Drawing.Color.White;
            this.btPaginacaoVoltar.Location = new System.Drawing.Point(688, 589);
            this.btPaginacaoVoltar.Name = "btPaginacaoVoltar";
            this.btPaginacaoVoltar.Size = new System.Drawing.Size(28, 28);
            this.btPaginacaoVoltar.TabIndex = 58;
            this.btPaginacaoVoltar.UseVisualStyleBackColor = false;
            this.btPaginacaoVoltar.Click += new System.EventHandler(this.btPaginacaoVoltar_Click);
            // 
            // pnlBuscaVisitas
            // 
            this.pnlBuscaVisitas.Controls.Add(this.cbBloco);
            this.pnlBuscaVisitas.Controls.Add(this.label3);
            this.pnlBuscaVisitas.Controls.Add(this.cbUnidade);
            this.pnlBuscaVisitas.Controls.Add(this.label2);
            this.pnlBuscaVisitas.Controls.Add(this.label4);
            this.pnlBuscaVisitas.Controls.Add(this.dtpEntrada);
            this.pnlBuscaVisitas.Controls.Add(this.label5);
            this.pnlBuscaVisitas.Controls.Add(this.dtpSaida);
            this.pnlBuscaVisitas.Controls.Add(this.cbDentroCondominio);
            this.pnlBuscaVisitas.Location = new System.Drawing.Point(10, 279);
            this.pnlBuscaVisitas.Name = "pnlBuscaVisitas";
            this.pnlBuscaVisitas.Size = new System.Drawing.Size(200, 280);
            this.pnlBuscaVisitas.TabIndex = 61;
            this.pnlBuscaVisitas.Visible = false;
            // 
            // ControleAcesso
            // 
            this.AcceptButton = this.btPesquisa;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 625);
            this.Controls.Add(this.pnlBuscaVisitas);
            this.Controls.Add(this.lbPagina);
            this.Controls.Add(this.btPaginacaoAvancar);
            this.Controls.Add(this.btPaginacaoVoltar);
            this.Controls.Add(this.cbTipoVisitante);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cbHistoricoVisitas);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tbNumCartao);
            this.Controls.Add(this.btLimpar);
            this.Controls.Add(this.btNovo);
            this.Controls.Add(this.btPesquisa);
            this.Controls.Add(this.dgvVisitantes);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbNomeDocumento);
            this.Name = "ControleAcesso";
            this.Text = "Controle de acesso";
            ((System.ComponentModel.ISupportInitialize)(this.dgvVisitantes)).EndInit();
            this.pnlBuscaVisitas.ResumeLayout(false);
            this.pnlBuscaVisitas.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.DataGridView dgvVisitantes;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbNomeDocumento;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbUnidade;
        private System.Windows.Forms.ComboBox cbBloco;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker dtpEntrada;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DateTimePicker dtpSaida;
        private System.Windows.Forms.Button btPesquisa;
        private System.Windows.Forms.Button btLimpar;
        private System.Windows.Forms.CheckBox cbDentroCondominio;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbNumCartao;
        private System.Windows.Forms.CheckBox cbHistoricoVisitas;
        public System.Windows.Forms.Button btNovo;
        private System.Windows.Forms.ComboBox cbTipoVisitante;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lbPagina;
        private System.Windows.Forms.Button btPaginacaoAvancar;
        private System.Windows.Forms.Button btPaginacaoVoltar;
        private System.Windows.Forms.Panel pnlBuscaVisitas;
    }
}
