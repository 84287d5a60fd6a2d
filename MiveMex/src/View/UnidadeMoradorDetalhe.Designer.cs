namespace MiveMex.View
{
    partial class UnidadeMoradorDetalhe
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnidadeMoradorDetalhe));
            this.lblUnidade = new System.Windows.Forms.Label();
            this.btNovoDispositivo = new System.Windows.Forms.Button();
            this.lblFiltro = new System.Windows.Forms.Label();
            this.pnlMoradoresVeiculos = new System.Windows.Forms.Panel();
            this.dgvMoradores = new System.Windows.Forms.DataGridView();
            this.fcFoto = new MiveMex.Controls.FotoControl();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlDispositivos = new System.Windows.Forms.Panel();
            this.dgvDispositivos = new System.Windows.Forms.DataGridView();
            this.label2 = new System.Windows.Forms.Label();
            this.pnlMoradoresVeiculos.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMoradores)).BeginInit();
            this.pnlDispositivos.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDispositivos)).BeginInit();
            this.SuspendLayout();
            // 
            // lblUnidade
            // 
            this.lblUnidade.AutoSize = true;
            this.lblUnidade.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUnidade.Location = new System.Drawing.Point(20, 19);
            this.lblUnidade.Name = "lblUnidade";
            this.lblUnidade.Size = new System.Drawing.Size(76, 20);
            this.lblUnidade.TabIndex = 1;
            this.lblUnidade.Text = "Unidade";
            // 
            // btNovoDispositivo
            // 
            this.btNovoDispositivo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btNovoDispositivo.BackColor = System.Drawing.Color.Gray;
            this.btNovoDispositivo.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.btNovoDispositivo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btNovoDispositivo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btNovoDispositivo.ForeColor = System.Drawing.Color.White;
            this.btNovoDispositivo.Location = new System.Drawing.Point(598, 15);
            this.btNovoDispositivo.Name = "btNovoDispositivo";
            this.btNovoDispositivo.Size = new System.Drawing.Size(96, 30);
            this.btNovoDispositivo.TabIndex = 11;
            this.btNovoDispositivo.Text = "Novo";
            this.btNovoDispositivo.UseVisualStyleBackColor = false;
            this.btNovoDispositivo.Click += new System.EventHandler(this.btNovoDispositivo_Click);
            // 
            // lblFiltro
            // 
            this.lblFiltro.AutoSize = true;
            this.lblFiltro.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFiltro.Location = new System.Drawing.Point(10, 23);
            this.lblFiltro.Name = "lblFiltro";
            this.lblFiltro.Size = new System.Drawing.Size(83, 16);
            this.lblFiltro.TabIndex = 1;
            this.lblFiltro.Text = "Filtrando por";
            // 
            // pnlMoradoresVeiculos
            // 
            this.pnlMoradoresVeiculos.Controls.Add(this.dgvMoradores);
            this.pnlMoradoresVeiculos.Controls.Add(this.fcFoto);
            this.pnlMoradoresVeiculos.Location = new System.Drawing.Point(12, 63);
            this.pnlMoradoresVeiculos.Name = "pnlMoradoresVeiculos";
            this.pnlMoradoresVeiculos.Size = new System.Drawing.Size(705, 295);
            this.pnlMoradoresVeiculos.TabIndex = 5;
            this.pnlMoradoresVeiculos.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlMoradoresVeiculos_Paint);
            // 
            // dgvMoradores
            // 
            this.dgvMoradores.AllowUserToAddRows = false;
            this.dgvMoradores.AllowUserToResizeRows = false;
            this.dgvMoradores.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvMoradores.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Gray;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvMoradores.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvMoradores.ColumnHeadersHeight = 40;
            this.dgvMoradores.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvMoradores.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvMoradores.EnableHeadersVisualStyles = false;
            this.dgvMoradores.GridColor = System.Drawing.Color.Gray;
            this.dgvMoradores.Location = new System.Drawing.Point(13, 13);
            this.dgvMoradores.Margin = new System.Windows.Forms.Padding(0);
            this.dgvMoradores.Name = "dgvMoradores";
            this.dgvMoradores.ReadOnly = true;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.Gray;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvMoradores.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvMoradores.RowHeadersVisible = false;
            this.dgvMoradores.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvMoradores.Size = new System.Drawing.Size(414, 269);
            this.dgvMoradores.TabIndex = 5;
            this.dgvMoradores.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvMoradores_CellEnter);
            this.dgvMoradores.SelectionChanged += new System.EventHandler(this.dgvMoradores_SelectionChanged);
            // 
            // fcFoto
            // 
            this.fcFoto.CAMINHO_FOTO_PADRAO = "https://app.example/app/images/icone/153/cinza/MORADOR.png";
            this.fcFoto.CaminhoFotoAtual = null;
            this.fcFoto.CaminhoNovaFoto = null;
            this.fcFoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fcFoto.Location = new System.Drawing.Point(444, 12);
            this.fcFoto.Margin = new System.Windows.Forms.Padding(4);
            this.fcFoto.Name = "fcFoto";
            this.fcFoto.Size = new System.Drawing.Size(250, 270);
            this.fcFoto.TabIndex = 4;
            this.fcFoto.FotoCapturada += new MiveMex.Controls.FotoCapturada(this.fcFoto_FotoCapturada);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(21, 54);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(156, 16);
            this.label1.TabIndex = 6;
            this.label1.Text = "Moradores / Veículos";
            // 
            // pnlDispositivos
            // 
            this.pnlDispositivos.Controls.Add(this.dgvDispositivos);
            this.pnlDispositivos.Controls.Add(this.lblFiltro);
            this.pnlDispositivos.Controls.Add(this.btNovoDispositivo);
            this.pnlDispositivos.Location = new System.Drawing.Point(12, 380);
            this.pnlDispositivos.Name = "pnlDispositivos";
            this.pnlDispositivos.Size = new System.Drawing.Size(705, 262);
            this.pnlDispositivos.TabIndex = 12;
            this.pnlDispositivos.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlDispositivos_Paint);
            // 
            // dgvDispositivos
            // 
            this.dgvDispositivos.AllowUserToAddRows = false;
            this.dgvDispositivos.AllowUserToResizeRows = false;
            this.dgvDispositivos.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvDispositivos.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.Gray;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvDispositivos.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.dgvDispositivos.ColumnHeadersHeight = 40;
            this.dgvDispositivos.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvDispositivos.DefaultCellStyle = dataGridViewCellStyle5;
            this.dgvDispositivos.EnableHeadersVisualStyles = false;
            this.dgvDispositivos.GridColor = System.Drawing.Color.Gray;
            this.dgvDispositivos.Location = new System.Drawing.Point(13, 59);
            this.dgvDispositivos.Margin = new System.Windows.Forms.Padding(0);
            this.dgvDispositivos.Name = "dgvDispositivos";
            this.dgvDispositivos.ReadOnly = true;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.Color.Gray;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvDispositivos.RowHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.dgvDispositivos.RowHeadersVisible = false;
            this.dgvDispositivos.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvDispositivos.Size = new System.Drawing.Size(681, 189);
            this.dgvDispositivos.TabIndex = 5;
            this.dgvDispositivos.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDispositivos_CellClick);
            this.dgvDispositivos.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvDispositivos_CellMouseDoubleClick);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(23, 371);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(94, 16);
            this.label2.TabIndex = 13;
            this.label2.Text = "Dispositivos";
            // 
            // UnidadeMoradorDetalhe
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(728, 652);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pnlDispositivos);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pnlMoradoresVeiculos);
            this.Controls.Add(this.lblUnidade);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnidadeMoradorDetalhe";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dispositivos";
            this.Shown += new System.EventHandler(this.UnidadeMoradorDetalhe_Shown);
            this.pnlMoradoresVeiculos.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMoradores)).EndInit();
            this.pnlDispositivos.ResumeLayout(false);
            this.pnlDispositivos.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDispositivos)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblUnidade;
        private System.Windows.Forms.Label lblFiltro;
        private MiveMex.Controls.FotoControl fcFoto;
        private System.Windows.Forms.Button btNovoDispositivo;
        private System.Windows.Forms.Panel pnlMoradoresVeiculos;
        private System.Windows.Forms.DataGridView dgvMoradores;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pnlDispositivos;
        private System.Windows.Forms.DataGridView dgvDispositivos;
        private System.Windows.Forms.Label label2;
    }
}
