namespace MiveMex.View
{
    partial class DispositivoCadastro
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
            System.Windows.Forms.DataGridViewCellStyle estiloCabecalhoColunas = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle estiloCelulas = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle estiloCabecalhoLinhas = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DispositivoCadastro));
            this.label7 = new System.Windows.Forms.Label();
            this.btSalvar = new System.Windows.Forms.Button();
            this.pbDigital2 = new System.Windows.Forms.PictureBox();
            this.pbDigital1 = new System.Windows.Forms.PictureBox();
            this.cbDispositivos = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btCapturarDigital = new System.Windows.Forms.Button();
            this.bgwCapturaDigitais = new System.ComponentModel.BackgroundWorker();
            this.gbBiometria = new System.Windows.Forms.GroupBox();
            this.pnCapturaBiometriaRemota = new System.Windows.Forms.Panel();
            this.lbBiometriaCapturada = new System.Windows.Forms.Label();
            this.pbCapturaBiometriaRemota = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbDigitalNum = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbGrupo = new System.Windows.Forms.ComboBox();
            this.cbMorador = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.pnlBiometrias = new System.Windows.Forms.Panel();
            this.dgvBiometrias = new System.Windows.Forms.DataGridView();
            this.lbBiometriasCadastradas = new System.Windows.Forms.Label();
            this.lblMoradorVeiculo = new System.Windows.Forms.Label();
            this.dcDispositivo = new MiveMex.Controls.DispositivoControl();
            this.prbDigital1 = new MiveMex.Controls.InfoProgressBar();
            this.prbDigital2 = new MiveMex.Controls.InfoProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.pbDigital2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDigital1)).BeginInit();
            this.gbBiometria.SuspendLayout();
            this.pnCapturaBiometriaRemota.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbCapturaBiometriaRemota)).BeginInit();
            this.pnlBiometrias.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvBiometrias)).BeginInit();
            this.SuspendLayout();
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.label7.Location = new System.Drawing.Point(25, 20);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(68, 20);
            this.label7.TabIndex = 1;
            this.label7.Text = "Morador";
            // 
            // btSalvar
            // 
            this.btSalvar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btSalvar.BackColor = System.Drawing.Color.Gray;
            this.btSalvar.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btSalvar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btSalvar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSalvar.ForeColor = System.Drawing.Color.White;
            this.btSalvar.Location = new System.Drawing.Point(496, 629);
            this.btSalvar.Name = "btSalvar";
            this.btSalvar.Size = new System.Drawing.Size(96, 30);
            this.btSalvar.TabIndex = 11;
            this.btSalvar.Text = "Salvar";
            this.btSalvar.UseVisualStyleBackColor = false;
            this.btSalvar.Click += new System.EventHandler(this.btSalvar_Click);
            // 
            // pbDigital2
            // 
            this.pbDigital2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbDigital2.Location = new System.Drawing.Point(320, 78);
            this.pbDigital2.Name = "pbDigital2";
            this.pbDigital2.Size = new System.Drawing.Size(192, 210);
            this.pbDigital2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbDigital2.TabIndex = 26;
            this.pbDigital2.TabStop = false;
            // 
            // pbDigital1
            // 
            this.pbDigital1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbDigital1.Location = new System.Drawing.Point(17, 78);
            this.pbDigital1.Name = "pbDigital1";
            this.pbDigital1.Size = new System.Drawing.Size(192, 210);
            this.pbDigital1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbDigital1.TabIndex = 22;
            this.pbDigital1.TabStop = false;
            // 
            // cbDispositivos
            // 
            this.cbDispositivos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDispositivos.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.cbDispositivos.FormattingEnabled = true;
            this.cbDispositivos.Location = new System.Drawing.Point(140, 28);
            this.cbDispositivos.Name = "cbDispositivos";
            this.cbDispositivos.Size = new System.Drawing.Size(124, 28);
            this.cbDispositivos.TabIndex = 21;
            this.cbDispositivos.SelectedIndexChanged += new System.EventHandler(this.cbDispositivos_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.label2.Location = new System.Drawing.Point(25, 118);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 20);
            this.label2.TabIndex = 32;
            this.label2.Text = "Dispositivo";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.label3.Location = new System.Drawing.Point(8, 31);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(126, 20);
            this.label3.TabIndex = 33;
            this.label3.Text = "Leitor biométrico";
            // 
            // btCapturarDigital
            // 
            this.btCapturarDigital.BackColor = System.Drawing.Color.Gray;
            this.btCapturarDigital.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btCapturarDigital.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCapturarDigital.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btCapturarDigital.ForeColor = System.Drawing.Color.White;
            this.btCapturarDigital.Location = new System.Drawing.Point(418, 26);
            this.btCapturarDigital.Name = "btCapturarDigital";
            this.btCapturarDigital.Size = new System.Drawing.Size(148, 30);
            this.btCapturarDigital.TabIndex = 34;
            this.btCapturarDigital.Text = "Iniciar captura";
            this.btCapturarDigital.UseVisualStyleBackColor = false;
            this.btCapturarDigital.Click += new System.EventHandler(this.btCapturarDigital_Click);
            // 
            // bgwCapturaDigitais
            // 
            this.bgwCapturaDigitais.WorkerSupportsCancellation = true;
            this.bgwCapturaDigitais.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwCapturaDigitais_DoWork);
            this.bgwCapturaDigitais.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwCapturaDigitais_RunWorkerCompleted);
            // 
            // gbBiometria
            // 
            this.gbBiometria.Controls.Add(this.pnCapturaBiometriaRemota);
            this.gbBiometria.Controls.Add(this.label4);
            this.gbBiometria.Controls.Add(this.cbDigitalNum);
            this.gbBiometria.Controls.Add(this.pbDigital2);
            this.gbBiometria.Controls.Add(this.btCapturarDigital);
            this.gbBiometria.Controls.Add(this.prbDigital1);
            this.gbBiometria.Controls.Add(this.label3);
            this.gbBiometria.Controls.Add(this.cbDispositivos);
            this.gbBiometria.Controls.Add(this.pbDigital1);
            this.gbBiometria.Controls.Add(this.prbDigital2);
            this.gbBiometria.Enabled = false;
            this.gbBiometria.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.gbBiometria.Location = new System.Drawing.Point(12, 168);
            this.gbBiometria.Name = "gbBiometria";
            this.gbBiometria.Size = new System.Drawing.Size(580, 307);
            this.gbBiometria.TabIndex = 36;
            this.gbBiometria.TabStop = false;
            this.gbBiometria.Text = "Cadastro de biometria";
            // 
            // pnCapturaBiometriaRemota
            // 
            this.pnCapturaBiometriaRemota.Controls.Add(this.lbBiometriaCapturada);
            this.pnCapturaBiometriaRemota.Controls.Add(this.pbCapturaBiometriaRemota);
            this.pnCapturaBiometriaRemota.Location = new System.Drawing.Point(6, 62);
            this.pnCapturaBiometriaRemota.Name = "pnCapturaBiometriaRemota";
            this.pnCapturaBiometriaRemota.Size = new System.Drawing.Size(568, 239);
            this.pnCapturaBiometriaRemota.TabIndex = 47;
            this.pnCapturaBiometriaRemota.Visible = false;
            // 
            // lbBiometriaCapturada
            // 
            this.lbBiometriaCapturada.AutoSize = true;
            this.lbBiometriaCapturada.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.lbBiometriaCapturada.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.lbBiometriaCapturada.Location = new System.Drawing.Point(218, 173);
            this.lbBiometriaCapturada.Name = "lbBiometriaCapturada";
            this.lbBiometriaCapturada.Size = new System.Drawing.Size(152, 20);
            this.lbBiometriaCapturada.TabIndex = 47;
            this.lbBiometriaCapturada.Text = "Biometria capturada";
            this.lbBiometriaCapturada.Visible = false;
            // 
            // pbCapturaBiometriaRemota
            // 
            this.pbCapturaBiometriaRemota.Image = global::MiveMex.Properties.Resources.aguarde;
            this.pbCapturaBiometriaRemota.InitialImage = global::MiveMex.Properties.Resources.sucesso;
            this.pbCapturaBiometriaRemota.Location = new System.Drawing.Point(219, 50);
            this.pbCapturaBiometriaRemota.Name = "pbCapturaBiometriaRemota";
            this.pbCapturaBiometriaRemota.Size = new System.Drawing.Size(150, 150);
            this.pbCapturaBiometriaRemota.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbCapturaBiometriaRemota.TabIndex = 27;
            this.pbCapturaBiometriaRemota.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.label4.Location = new System.Drawing.Point(273, 31);
            this.label4.Name = "label4";
            this.label4.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label4.Size = new System.Drawing.Size(76, 20);
            this.label4.TabIndex = 42;
            this.label4.Text = "Biometria";
            // 
            // cbDigitalNum
            // 
            this.cbDigitalNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDigitalNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.cbDigitalNum.FormattingEnabled = true;
            this.cbDigitalNum.Items.AddRange(new object[] {
            "1",
            "2"});
            this.cbDigitalNum.Location = new System.Drawing.Point(353, 28);
            this.cbDigitalNum.Name = "cbDigitalNum";
            this.cbDigitalNum.Size = new System.Drawing.Size(50, 28);
            this.cbDigitalNum.TabIndex = 40;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.label1.Location = new System.Drawing.Point(25, 69);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Grupo";
            // 
            // cbGrupo
            // 
            this.cbGrupo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGrupo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.cbGrupo.FormattingEnabled = true;
            this.cbGrupo.Location = new System.Drawing.Point(117, 66);
            this.cbGrupo.Name = "cbGrupo";
            this.cbGrupo.Size = new System.Drawing.Size(140, 28);
            this.cbGrupo.TabIndex = 35;
            this.cbGrupo.SelectedIndexChanged += new System.EventHandler(this.cbGrupo_SelectedIndexChanged);
            // 
            // cbMorador
            // 
            this.cbMorador.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMorador.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.cbMorador.FormattingEnabled = true;
            this.cbMorador.Location = new System.Drawing.Point(117, 17);
            this.cbMorador.Name = "cbMorador";
            this.cbMorador.Size = new System.Drawing.Size(461, 28);
            this.cbMorador.TabIndex = 38;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.label5.Location = new System.Drawing.Point(183, 45);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(214, 18);
            this.label5.TabIndex = 44;
            this.label5.Text = "Não há biometrias cadastradas";
            // 
            // pnlBiometrias
            // 
            this.pnlBiometrias.Controls.Add(this.dgvBiometrias);
            this.pnlBiometrias.Controls.Add(this.label5);
            this.pnlBiometrias.Location = new System.Drawing.Point(12, 512);
            this.pnlBiometrias.Name = "pnlBiometrias";
            this.pnlBiometrias.Size = new System.Drawing.Size(580, 100);
            this.pnlBiometrias.TabIndex = 44;
            this.pnlBiometrias.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlBiometrias_Paint);
            // 
            // dgvBiometrias
            // 
            this.dgvBiometrias.AllowUserToAddRows = false;
            this.dgvBiometrias.AllowUserToResizeRows = false;
            this.dgvBiometrias.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvBiometrias.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvBiometrias.BorderStyle = System.Windows.Forms.BorderStyle.None;
            estiloCabecalhoColunas.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            estiloCabecalhoColunas.BackColor = System.Drawing.Color.Gray;
            estiloCabecalhoColunas.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            estiloCabecalhoColunas.ForeColor = System.Drawing.Color.White;
            estiloCabecalhoColunas.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            estiloCabecalhoColunas.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            estiloCabecalhoColunas.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvBiometrias.ColumnHeadersDefaultCellStyle = estiloCabecalhoColunas;
            this.dgvBiometrias.ColumnHeadersHeight = 30;
            this.dgvBiometrias.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            estiloCelulas.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            estiloCelulas.BackColor = System.Drawing.SystemColors.Window;
            estiloCelulas.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            estiloCelulas.ForeColor = System.Drawing.SystemColors.ControlText;
            estiloCelulas.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            estiloCelulas.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            estiloCelulas.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvBiometrias.DefaultCellStyle = estiloCelulas;
            this.dgvBiometrias.EnableHeadersVisualStyles = false;
            this.dgvBiometrias.GridColor = System.Drawing.Color.Gray;
            this.dgvBiometrias.Location = new System.Drawing.Point(12, 15);
            this.dgvBiometrias.Margin = new System.Windows.Forms.Padding(0);
            this.dgvBiometrias.Name = "dgvBiometrias";
            this.dgvBiometrias.ReadOnly = true;
            estiloCabecalhoLinhas.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            estiloCabecalhoLinhas.BackColor = System.Drawing.Color.Gray;
            estiloCabecalhoLinhas.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            estiloCabecalhoLinhas.ForeColor = System.Drawing.SystemColors.WindowText;
            estiloCabecalhoLinhas.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            estiloCabecalhoLinhas.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            estiloCabecalhoLinhas.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvBiometrias.RowHeadersDefaultCellStyle = estiloCabecalhoLinhas;
            this.dgvBiometrias.RowHeadersVisible = false;
            this.dgvBiometrias.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvBiometrias.Size = new System.Drawing.Size(554, 74);
            this.dgvBiometrias.TabIndex = 41;
            this.dgvBiometrias.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvBiometrias_CellClick);
            // 
            // lbBiometriasCadastradas
            // 
            this.lbBiometriasCadastradas.AutoSize = true;
            this.lbBiometriasCadastradas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbBiometriasCadastradas.Location = new System.Drawing.Point(19, 503);
            this.lbBiometriasCadastradas.Name = "lbBiometriasCadastradas";
            this.lbBiometriasCadastradas.Size = new System.Drawing.Size(173, 16);
            this.lbBiometriasCadastradas.TabIndex = 45;
            this.lbBiometriasCadastradas.Text = "Biometrias cadastradas";
            // 
            // lblMoradorVeiculo
            // 
            this.lblMoradorVeiculo.AutoSize = true;
            this.lblMoradorVeiculo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMoradorVeiculo.Location = new System.Drawing.Point(113, 20);
            this.lblMoradorVeiculo.Name = "lblMoradorVeiculo";
            this.lblMoradorVeiculo.Size = new System.Drawing.Size(75, 20);
            this.lblMoradorVeiculo.TabIndex = 46;
            this.lblMoradorVeiculo.Text = "Morador";
            // 
            // dcDispositivo
            // 
            this.dcDispositivo.CadastradoraFabricante = null;
            this.dcDispositivo.CarregarTodosTiposDispositivo = true;
            this.dcDispositivo.CartaoNumero = null;
            this.dcDispositivo.Contador = "000";
            this.dcDispositivo.Edicao = false;
            this.dcDispositivo.EquipamentoFabricante = null;
            this.dcDispositivo.Location = new System.Drawing.Point(117, 115);
            this.dcDispositivo.Name = "dcDispositivo";
            this.dcDispositivo.Placa = null;
            this.dcDispositivo.Serial = null;
            this.dcDispositivo.SerialExibicao = "";
            this.dcDispositivo.SerialWiegand = null;
            this.dcDispositivo.Size = new System.Drawing.Size(461, 28);
            this.dcDispositivo.TabIndex = 35;
            this.dcDispositivo.TipoDispositivo = null;
            this.dcDispositivo.SelectedTipoDispositivoChanged += new MiveMex.Controls.SelectedTipoDispositivoChanged(this.dcDispositivo_SelectedTipoDispositivoChanged);
            // 
            // prbDigital1
            // 
            this.prbDigital1.AcceptedValue = null;
            this.prbDigital1.CustomText = null;
            this.prbDigital1.DisplayStyle = MiveMex.Controls.ProgressBarDisplayText.Percentage;
            this.prbDigital1.Location = new System.Drawing.Point(228, 78);
            this.prbDigital1.Name = "prbDigital1";
            this.prbDigital1.Size = new System.Drawing.Size(36, 210);
            this.prbDigital1.TabIndex = 23;
            // 
            // prbDigital2
            // 
            this.prbDigital2.AcceptedValue = null;
            this.prbDigital2.CustomText = null;
            this.prbDigital2.DisplayStyle = MiveMex.Controls.ProgressBarDisplayText.Percentage;
            this.prbDigital2.Location = new System.Drawing.Point(531, 78);
            this.prbDigital2.Name = "prbDigital2";
            this.prbDigital2.Size = new System.Drawing.Size(36, 210);
            this.prbDigital2.TabIndex = 27;
            // 
            // DispositivoCadastro
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(604, 671);
            this.Controls.Add(this.lblMoradorVeiculo);
            this.Controls.Add(this.lbBiometriasCadastradas);
            this.Controls.Add(this.cbMorador);
            this.Controls.Add(this.cbGrupo);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dcDispositivo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btSalvar);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.gbBiometria);
            this.Controls.Add(this.pnlBiometrias);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DispositivoCadastro";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cadastro de Dispositivo";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DispositivoCadastro_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DispositivoCadastro_FormClosed);
            this.Load += new System.EventHandler(this.DispositivoCadastro_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbDigital2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDigital1)).EndInit();
            this.gbBiometria.ResumeLayout(false);
            this.gbBiometria.PerformLayout();
            this.pnCapturaBiometriaRemota.ResumeLayout(false);
            this.pnCapturaBiometriaRemota.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbCapturaBiometriaRemota)).EndInit();
            this.pnlBiometrias.ResumeLayout(false);
            this.pnlBiometrias.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvBiometrias)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btSalvar;
        private System.Windows.Forms.PictureBox pbDigital2;
        private MiveMex.Controls.InfoProgressBar prbDigital2;
        private System.Windows.Forms.PictureBox pbDigital1;
        private System.Windows.Forms.ComboBox cbDispositivos;
        private MiveMex.Controls.InfoProgressBar prbDigital1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btCapturarDigital;
        private MiveMex.Controls.DispositivoControl dcDispositivo;
        private System.ComponentModel.BackgroundWorker bgwCapturaDigitais;
        private System.Windows.Forms.GroupBox gbBiometria;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbGrupo;
        private System.Windows.Forms.ComboBox cbMorador;
        private System.Windows.Forms.ComboBox cbDigitalNum;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel pnlBiometrias;
        private System.Windows.Forms.Label lbBiometriasCadastradas;
        private System.Windows.Forms.Label lblMoradorVeiculo;
        private System.Windows.Forms.DataGridView dgvBiometrias;
        private System.Windows.Forms.Panel pnCapturaBiometriaRemota;
        private System.Windows.Forms.PictureBox pbCapturaBiometriaRemota;
        private System.Windows.Forms.Label lbBiometriaCapturada;
    }
}
