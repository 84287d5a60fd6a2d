namespace MiveMex.View
{
    partial class CadastroVisitante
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CadastroVisitante));
            this.gbDispositivo = new System.Windows.Forms.GroupBox();
            this.pbDesvincularDispositivo = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.dtpValidadeHora = new System.Windows.Forms.DateTimePicker();
            this.dtpValidadeData = new System.Windows.Forms.DateTimePicker();
            this.btRegistrarAcesso = new System.Windows.Forms.Button();
            this.tbObservacaoMorador = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.tbAnotacaoPortaria = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.epValidador = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbVeiculoCor = new System.Windows.Forms.TextBox();
            this.tbMarcaModelo = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.tbPlaca = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.tbDestino = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.tbTelefone = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.tbNome = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.tbDocumento = new System.Windows.Forms.TextBox();
            this.cbEstado = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cbTipo = new System.Windows.Forms.ComboBox();
            this.label22 = new System.Windows.Forms.Label();
            this.tbEmail = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbIdentificador = new System.Windows.Forms.TextBox();
            this.tbEmpresa = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbTipoDocumento = new System.Windows.Forms.ComboBox();
            this.label17 = new System.Windows.Forms.Label();
            this.tbCelular = new System.Windows.Forms.TextBox();
            this.btExcluir = new System.Windows.Forms.Button();
            this.lblUnidadeStatus = new System.Windows.Forms.Label();
            this.btRegistrarSaida = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.dcDispositivo = new MiveMex.Controls.DispositivoControl();
            this.lcDestino = new MiveMex.Controls.ListControl();
            this.fcFotoVisitante = new MiveMex.Controls.FotoControl();
            this.gbDispositivo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbDesvincularDispositivo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.epValidador)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbDispositivo
            // 
            this.gbDispositivo.Controls.Add(this.pbDesvincularDispositivo);
            this.gbDispositivo.Controls.Add(this.label5);
            this.gbDispositivo.Controls.Add(this.label4);
            this.gbDispositivo.Controls.Add(this.dtpValidadeHora);
            this.gbDispositivo.Controls.Add(this.dtpValidadeData);
            this.gbDispositivo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gbDispositivo.Location = new System.Drawing.Point(15, 303);
            this.gbDispositivo.Name = "gbDispositivo";
            this.gbDispositivo.Size = new System.Drawing.Size(574, 108);
            this.gbDispositivo.TabIndex = 4;
            this.gbDispositivo.TabStop = false;
            this.gbDispositivo.Text = "Dispositivo";
            // 
            // pbDesvincularDispositivo
            // 
            this.pbDesvincularDispositivo.Image = global::MiveMex.Properties.Resources.delete;
            this.pbDesvincularDispositivo.Location = new System.Drawing.Point(538, 69);
            this.pbDesvincularDispositivo.Name = "pbDesvincularDispositivo";
            this.pbDesvincularDispositivo.Size = new System.Drawing.Size(27, 26);
            this.pbDesvincularDispositivo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbDesvincularDispositivo.TabIndex = 30;
            this.pbDesvincularDispositivo.TabStop = false;
            this.pbDesvincularDispositivo.Click += new System.EventHandler(this.pbDesvincularDispositivo_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(33, 37);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(76, 17);
            this.label5.TabIndex = 29;
            this.label5.Text = "Dispositivo";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(44, 74);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(63, 17);
            this.label4.TabIndex = 27;
            this.label4.Text = "Validade";
            // 
            // dtpValidadeHora
            // 
            this.dtpValidadeHora.CustomFormat = " ";
            this.dtpValidadeHora.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtpValidadeHora.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpValidadeHora.Location = new System.Drawing.Point(221, 69);
            this.dtpValidadeHora.Name = "dtpValidadeHora";
            this.dtpValidadeHora.ShowUpDown = true;
            this.dtpValidadeHora.Size = new System.Drawing.Size(61, 26);
            this.dtpValidadeHora.TabIndex = 1;
            this.dtpValidadeHora.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.dtpValidadeHora_PreviewKeyDown);
            // 
            // dtpValidadeData
            // 
            this.dtpValidadeData.CustomFormat = " ";
            this.dtpValidadeData.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtpValidadeData.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpValidadeData.Location = new System.Drawing.Point(112, 69);
            this.dtpValidadeData.Name = "dtpValidadeData";
            this.dtpValidadeData.Size = new System.Drawing.Size(103, 26);
            this.dtpValidadeData.TabIndex = 0;
            this.dtpValidadeData.ValueChanged += new System.EventHandler(this.dtpValidadeData_ValueChanged);
            this.dtpValidadeData.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.dtpValidadeData_PreviewKeyDown);
            // 
            // btRegistrarAcesso
            // 
            this.btRegistrarAcesso.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btRegistrarAcesso.BackColor = System.Drawing.Color.Gray;
            this.btRegistrarAcesso.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btRegistrarAcesso.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRegistrarAcesso.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btRegistrarAcesso.ForeColor = System.Drawing.Color.White;
            this.btRegistrarAcesso.Location = new System.Drawing.Point(732, 545);
            this.btRegistrarAcesso.Name = "btRegistrarAcesso";
            this.btRegistrarAcesso.Size = new System.Drawing.Size(151, 32);
            this.btRegistrarAcesso.TabIndex = 8;
            this.btRegistrarAcesso.Text = "Registrar acesso";
            this.btRegistrarAcesso.UseVisualStyleBackColor = false;
            this.btRegistrarAcesso.Click += new System.EventHandler(this.btSalvar_Click);
            // 
            // tbObservacaoMorador
            // 
            this.tbObservacaoMorador.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbObservacaoMorador.Location = new System.Drawing.Point(601, 471);
            this.tbObservacaoMorador.Multiline = true;
            this.tbObservacaoMorador.Name = "tbObservacaoMorador";
            this.tbObservacaoMorador.Size = new System.Drawing.Size(282, 56);
            this.tbObservacaoMorador.TabIndex = 7;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(598, 443);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 17);
            this.label6.TabIndex = 30;
            this.label6.Text = "Observação";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(598, 344);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(68, 17);
            this.label7.TabIndex = 31;
            this.label7.Text = "Anotação";
            // 
            // tbAnotacaoPortaria
            // 
            this.tbAnotacaoPortaria.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbAnotacaoPortaria.Location = new System.Drawing.Point(601, 375);
            this.tbAnotacaoPortaria.Multiline = true;
            this.tbAnotacaoPortaria.Name = "tbAnotacaoPortaria";
            this.tbAnotacaoPortaria.Size = new System.Drawing.Size(282, 51);
            this.tbAnotacaoPortaria.TabIndex = 6;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(689, 446);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(108, 13);
            this.label10.TabIndex = 34;
            this.label10.Text = "(Enviada ao morador)";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(668, 347);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(129, 13);
            this.label11.TabIndex = 35;
            this.label11.Text = "(Não enviada ao morador)";
            // 
            // epValidador
            // 
            this.epValidador.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.epValidador.ContainerControl = this;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbVeiculoCor);
            this.groupBox1.Controls.Add(this.tbMarcaModelo);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.tbPlaca);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(15, 425);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(574, 102);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Veículo";
            // 
            // tbVeiculoCor
            // 
            this.tbVeiculoCor.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbVeiculoCor.Location = new System.Drawing.Point(410, 64);
            this.tbVeiculoCor.MaxLength = 30;
            this.tbVeiculoCor.Name = "tbVeiculoCor";
            this.tbVeiculoCor.Size = new System.Drawing.Size(155, 26);
            this.tbVeiculoCor.TabIndex = 2;
            // 
            // tbMarcaModelo
            // 
            this.tbMarcaModelo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbMarcaModelo.Location = new System.Drawing.Point(112, 25);
            this.tbMarcaModelo.MaxLength = 50;
            this.tbMarcaModelo.Name = "tbMarcaModelo";
            this.tbMarcaModelo.Size = new System.Drawing.Size(453, 26);
            this.tbMarcaModelo.TabIndex = 0;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point(374, 68);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(30, 17);
            this.label15.TabIndex = 4;
            this.label15.Text = "Cor";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.Location = new System.Drawing.Point(2, 30);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(105, 17);
            this.label14.TabIndex = 2;
            this.label14.Text = "Marca / Modelo";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(64, 69);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(43, 17);
            this.label13.TabIndex = 0;
            this.label13.Text = "Placa";
            // 
            // tbPlaca
            // 
            this.tbPlaca.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbPlaca.Location = new System.Drawing.Point(112, 64);
            this.tbPlaca.MaxLength = 8;
            this.tbPlaca.Name = "tbPlaca";
            this.tbPlaca.Size = new System.Drawing.Size(134, 26);
            this.tbPlaca.TabIndex = 1;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(81, 20);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(43, 13);
            this.label16.TabIndex = 40;
            this.label16.Text = "Destino";
            // 
            // tbDestino
            // 
            this.tbDestino.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbDestino.Location = new System.Drawing.Point(126, 17);
            this.tbDestino.Margin = new System.Windows.Forms.Padding(0);
            this.tbDestino.Name = "tbDestino";
            this.tbDestino.Size = new System.Drawing.Size(299, 26);
            this.tbDestino.TabIndex = 0;
            this.tbDestino.TextChanged += new System.EventHandler(this.tbDestino_TextChanged);
            this.tbDestino.Leave += new System.EventHandler(this.tbDestino_Leave);
            this.tbDestino.Validating += new System.ComponentModel.CancelEventHandler(this.tbDestino_Validating);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label18.Location = new System.Drawing.Point(26, 146);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(79, 16);
            this.label18.TabIndex = 37;
            this.label18.Text = "Telefone 01";
            // 
            // tbTelefone
            // 
            this.tbTelefone.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbTelefone.Location = new System.Drawing.Point(111, 140);
            this.tbTelefone.MaxLength = 20;
            this.tbTelefone.Name = "tbTelefone";
            this.tbTelefone.Size = new System.Drawing.Size(196, 26);
            this.tbTelefone.TabIndex = 6;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label21.Location = new System.Drawing.Point(66, 20);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(56, 17);
            this.label21.TabIndex = 40;
            this.label21.Text = "Destino";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.Location = new System.Drawing.Point(65, 68);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(45, 16);
            this.label20.TabIndex = 1;
            this.label20.Text = "Nome";
            // 
            // tbNome
            // 
            this.tbNome.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbNome.Location = new System.Drawing.Point(111, 65);
            this.tbNome.MaxLength = 50;
            this.tbNome.Name = "tbNome";
            this.tbNome.Size = new System.Drawing.Size(454, 26);
            this.tbNome.TabIndex = 4;
            this.tbNome.Validating += new System.ComponentModel.CancelEventHandler(this.tbNome_Validating);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.Location = new System.Drawing.Point(33, 36);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(77, 16);
            this.label19.TabIndex = 34;
            this.label19.Text = "Documento";
            // 
            // tbDocumento
            // 
            this.tbDocumento.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbDocumento.Location = new System.Drawing.Point(207, 30);
            this.tbDocumento.MaxLength = 20;
            this.tbDocumento.Name = "tbDocumento";
            this.tbDocumento.Size = new System.Drawing.Size(101, 26);
            this.tbDocumento.TabIndex = 1;
            this.tbDocumento.Leave += new System.EventHandler(this.tbDocumento_Leave);
            this.tbDocumento.Validating += new System.ComponentModel.CancelEventHandler(this.tbDocumento_Validating);
            // 
            // cbEstado
            // 
            this.cbEstado.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEstado.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbEstado.FormattingEnabled = true;
            this.cbEstado.Location = new System.Drawing.Point(314, 30);
            this.cbEstado.Name = "cbEstado";
            this.cbEstado.Size = new System.Drawing.Size(48, 28);
            this.cbEstado.TabIndex = 2;
            this.cbEstado.SelectedIndexChanged += new System.EventHandler(this.cbEstado_SelectedIndexChanged);
            this.cbEstado.Validating += new System.ComponentModel.CancelEventHandler(this.cbEstado_Validating);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(368, 33);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(36, 16);
            this.label9.TabIndex = 42;
            this.label9.Text = "Tipo";
            // 
            // cbTipo
            // 
            this.cbTipo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTipo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbTipo.FormattingEnabled = true;
            this.cbTipo.Location = new System.Drawing.Point(410, 30);
            this.cbTipo.Name = "cbTipo";
            this.cbTipo.Size = new System.Drawing.Size(155, 28);
            this.cbTipo.TabIndex = 3;
            this.cbTipo.SelectedIndexChanged += new System.EventHandler(this.cbTipo_SelectedIndexChanged);
            this.cbTipo.Validating += new System.ComponentModel.CancelEventHandler(this.cbTipo_Validating);
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label22.Location = new System.Drawing.Point(63, 185);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(46, 16);
            this.label22.TabIndex = 45;
            this.label22.Text = "E-mail";
            // 
            // tbEmail
            // 
            this.tbEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbEmail.Location = new System.Drawing.Point(111, 179);
            this.tbEmail.MaxLength = 50;
            this.tbEmail.Name = "tbEmail";
            this.tbEmail.Size = new System.Drawing.Size(196, 26);
            this.tbEmail.TabIndex = 7;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.tbIdentificador);
            this.groupBox2.Controls.Add(this.tbEmpresa);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.cbTipoDocumento);
            this.groupBox2.Controls.Add(this.tbEmail);
            this.groupBox2.Controls.Add(this.label22);
            this.groupBox2.Controls.Add(this.cbTipo);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.cbEstado);
            this.groupBox2.Controls.Add(this.label17);
            this.groupBox2.Controls.Add(this.tbCelular);
            this.groupBox2.Controls.Add(this.tbDocumento);
            this.groupBox2.Controls.Add(this.label18);
            this.groupBox2.Controls.Add(this.label19);
            this.groupBox2.Controls.Add(this.tbNome);
            this.groupBox2.Controls.Add(this.tbTelefone);
            this.groupBox2.Controls.Add(this.label20);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(15, 61);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(574, 226);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Visitante";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(325, 185);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(81, 16);
            this.label2.TabIndex = 49;
            this.label2.Text = "Identificador";
            // 
            // tbIdentificador
            // 
            this.tbIdentificador.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbIdentificador.Location = new System.Drawing.Point(410, 179);
            this.tbIdentificador.MaxLength = 20;
            this.tbIdentificador.Name = "tbIdentificador";
            this.tbIdentificador.Size = new System.Drawing.Size(155, 26);
            this.tbIdentificador.TabIndex = 48;
            // 
            // tbEmpresa
            // 
            this.tbEmpresa.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbEmpresa.Location = new System.Drawing.Point(111, 102);
            this.tbEmpresa.MaxLength = 50;
            this.tbEmpresa.Name = "tbEmpresa";
            this.tbEmpresa.Size = new System.Drawing.Size(454, 26);
            this.tbEmpresa.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(46, 108);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 16);
            this.label1.TabIndex = 47;
            this.label1.Text = "Empresa";
            // 
            // cbTipoDocumento
            // 
            this.cbTipoDocumento.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTipoDocumento.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbTipoDocumento.FormattingEnabled = true;
            this.cbTipoDocumento.Location = new System.Drawing.Point(112, 30);
            this.cbTipoDocumento.Name = "cbTipoDocumento";
            this.cbTipoDocumento.Size = new System.Drawing.Size(89, 28);
            this.cbTipoDocumento.TabIndex = 0;
            this.cbTipoDocumento.SelectedIndexChanged += new System.EventHandler(this.cbTipoDocumento_SelectedIndexChanged);
            this.cbTipoDocumento.Validating += new System.ComponentModel.CancelEventHandler(this.cbTipoDocumento_Validating);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new System.Drawing.Point(325, 146);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(79, 16);
            this.label17.TabIndex = 39;
            this.label17.Text = "Telefone 02";
            // 
            // tbCelular
            // 
            this.tbCelular.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbCelular.Location = new System.Drawing.Point(410, 140);
            this.tbCelular.MaxLength = 20;
            this.tbCelular.Name = "tbCelular";
            this.tbCelular.Size = new System.Drawing.Size(155, 26);
            this.tbCelular.TabIndex = 8;
            // 
            // btExcluir
            // 
            this.btExcluir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btExcluir.BackColor = System.Drawing.Color.White;
            this.btExcluir.FlatAppearance.BorderColor = System.Drawing.Color.Firebrick;
            this.btExcluir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btExcluir.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btExcluir.ForeColor = System.Drawing.Color.Firebrick;
            this.btExcluir.Location = new System.Drawing.Point(480, 545);
            this.btExcluir.Name = "btExcluir";
            this.btExcluir.Size = new System.Drawing.Size(82, 32);
            this.btExcluir.TabIndex = 99;
            this.btExcluir.Text = "Excluir";
            this.btExcluir.UseVisualStyleBackColor = false;
            this.btExcluir.Visible = false;
            this.btExcluir.Click += new System.EventHandler(this.btExcluir_Click);
            // 
            // lblUnidadeStatus
            // 
            this.lblUnidadeStatus.AutoSize = true;
            this.lblUnidadeStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUnidadeStatus.Location = new System.Drawing.Point(442, 20);
            this.lblUnidadeStatus.Name = "lblUnidadeStatus";
            this.lblUnidadeStatus.Size = new System.Drawing.Size(0, 17);
            this.lblUnidadeStatus.TabIndex = 100;
            // 
            // btRegistrarSaida
            // 
            this.btRegistrarSaida.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btRegistrarSaida.BackColor = System.Drawing.Color.White;
            this.btRegistrarSaida.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btRegistrarSaida.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRegistrarSaida.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btRegistrarSaida.ForeColor = System.Drawing.Color.Gray;
            this.btRegistrarSaida.Location = new System.Drawing.Point(581, 545);
            this.btRegistrarSaida.Name = "btRegistrarSaida";
            this.btRegistrarSaida.Size = new System.Drawing.Size(137, 32);
            this.btRegistrarSaida.TabIndex = 101;
            this.btRegistrarSaida.Text = "Registrar saída";
            this.btRegistrarSaida.UseVisualStyleBackColor = false;
            this.btRegistrarSaida.Click += new System.EventHandler(this.btRegistrarSaida_Click);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.BackColor = System.Drawing.Color.White;
            this.button1.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.ForeColor = System.Drawing.Color.Gray;
            this.button1.Location = new System.Drawing.Point(546, 497);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(137, 32);
            this.button1.TabIndex = 101;
            this.button1.Text = "Registrar saída";
            this.button1.UseVisualStyleBackColor = false;
            // 
            // dcDispositivo
            // 
            this.dcDispositivo.CadastradoraFabricante = null;
            this.dcDispositivo.CarregarTodosTiposDispositivo = false;
            this.dcDispositivo.CartaoNumero = null;
            this.dcDispositivo.Contador = "000";
            this.dcDispositivo.Edicao = false;
            this.dcDispositivo.EquipamentoFabricante = null;
            this.dcDispositivo.Location = new System.Drawing.Point(127, 331);
            this.dcDispositivo.Name = "dcDispositivo";
            this.dcDispositivo.Placa = null;
            this.dcDispositivo.Serial = null;
            this.dcDispositivo.SerialExibicao = "";
            this.dcDispositivo.SerialWiegand = null;
            this.dcDispositivo.Size = new System.Drawing.Size(453, 28);
            this.dcDispositivo.TabIndex = 3;
            this.dcDispositivo.TipoDispositivo = null;
            this.dcDispositivo.SelectedTipoDispositivoChanged += new MiveMex.Controls.SelectedTipoDispositivoChanged(this.dcDispositivo_SelectedTipoDispositivoChanged);
            this.dcDispositivo.Imprimir += new MiveMex.Controls.Imprimir(this.dcDispositivo_Imprimir);
            // 
            // lcDestino
            // 
            this.lcDestino.AutoScroll = true;
            this.lcDestino.BackColor = System.Drawing.SystemColors.Control;
            this.lcDestino.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lcDestino.Location = new System.Drawing.Point(126, 42);
            this.lcDestino.Margin = new System.Windows.Forms.Padding(0);
            this.lcDestino.Name = "lcDestino";
            this.lcDestino.Selected = null;
            this.lcDestino.Size = new System.Drawing.Size(299, 20);
            this.lcDestino.TabIndex = 42;
            this.lcDestino.Visible = false;
            this.lcDestino.SelectionChanged += new MiveMex.Controls.SelectionChangedEventHandler(this.lcDestino_SelectionChanged);
            // 
            // fcFotoVisitante
            // 
            this.fcFotoVisitante.CAMINHO_FOTO_PADRAO = "https://app.portaria.example/app/images/icone/153/cinza/MORADOR.png";
            this.fcFotoVisitante.CaminhoFotoAtual = null;
            this.fcFotoVisitante.CaminhoNovaFoto = null;
            this.fcFotoVisitante.Location = new System.Drawing.Point(598, 17);
            this.fcFotoVisitante.Name = "fcFotoVisitante";
            this.fcFotoVisitante.NovaFoto = false;
            this.fcFotoVisitante.Size = new System.Drawing.Size(285, 310);
            this.fcFotoVisitante.TabIndex = 2;
            // 
            // CadastroVisitante
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(895, 589);
            this.Controls.Add(this.btRegistrarSaida);
            this.Controls.Add(this.lblUnidadeStatus);
            this.Controls.Add(this.btExcluir);
            this.Controls.Add(this.dcDispositivo);
            this.Controls.Add(this.lcDestino);
            this.Controls.Add(this.tbDestino);
            this.Controls.Add(this.label21);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.fcFotoVisitante);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.tbAnotacaoPortaria);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tbObservacaoMorador);
            this.Controls.Add(this.btRegistrarAcesso);
            this.Controls.Add(this.gbDispositivo);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CadastroVisitante";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cadastro de visitante";
            this.Load += new System.EventHandler(this.CadastroVisitante_Load);
            this.gbDispositivo.ResumeLayout(false);
            this.gbDispositivo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbDesvincularDispositivo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.epValidador)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox gbDispositivo;
        private System.Windows.Forms.Button btRegistrarAcesso;
        private System.Windows.Forms.DateTimePicker dtpValidadeData;
        private System.Windows.Forms.DateTimePicker dtpValidadeHora;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbObservacaoMorador;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbAnotacaoPortaria;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ErrorProvider epValidador;
        private MiveMex.Controls.FotoControl fcFotoVisitante;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox tbMarcaModelo;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox tbPlaca;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label16;
        private MiveMex.Controls.ListControl lcDestino;
        private System.Windows.Forms.TextBox tbDestino;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox tbTelefone;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox tbEmail;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.ComboBox cbTipo;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cbEstado;
        private System.Windows.Forms.TextBox tbDocumento;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox tbNome;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ComboBox cbTipoDocumento;
        private MiveMex.Controls.DispositivoControl dcDispositivo;
        private System.Windows.Forms.PictureBox pbDesvincularDispositivo;
        private System.Windows.Forms.TextBox tbEmpresa;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbVeiculoCor;
        private System.Windows.Forms.Button btExcluir;
        private System.Windows.Forms.Label lblUnidadeStatus;
        private System.Windows.Forms.Button btRegistrarSaida;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbIdentificador;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox tbCelular;
    }
}
