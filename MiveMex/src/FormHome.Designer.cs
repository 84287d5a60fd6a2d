namespace MiveMex
{
    partial class FormHome
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.niIntegrador = new System.Windows.Forms.NotifyIcon(this.components);
            this.ssStatus = new System.Windows.Forms.StatusStrip();
            this.tsslMensagem = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsslNumRegistros = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsslUsuario = new System.Windows.Forms.ToolStripStatusLabel();
            this.bgwIntegracao = new System.ComponentModel.BackgroundWorker();
            this.btConfiguracoes = new System.Windows.Forms.Button();
            this.ssStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // niIntegrador
            // 
            this.niIntegrador.Icon = System.Drawing.SystemIcons.Application;
            this.niIntegrador.Text = "Integrador";
            this.niIntegrador.Visible = true;
            this.niIntegrador.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.niIntegrador_MouseDoubleClick);
            // 
            // ssStatus
            // 
            this.ssStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsslMensagem,
            this.tsslNumRegistros,
            this.tsslUsuario});
            this.ssStatus.Location = new System.Drawing.Point(0, 239);
            this.ssStatus.Name = "ssStatus";
            this.ssStatus.Size = new System.Drawing.Size(484, 22);
            this.ssStatus.TabIndex = 1;
            // 
            // tsslMensagem
            // 
            this.tsslMensagem.Name = "tsslMensagem";
            this.tsslMensagem.Size = new System.Drawing.Size(329, 17);
            this.tsslMensagem.Spring = true;
            this.tsslMensagem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tsslNumRegistros
            // 
            this.tsslNumRegistros.Name = "tsslNumRegistros";
            this.tsslNumRegistros.Size = new System.Drawing.Size(70, 17);
            // 
            // tsslUsuario
            // 
            this.tsslUsuario.Name = "tsslUsuario";
            this.tsslUsuario.Size = new System.Drawing.Size(70, 17);
            // 
            // bgwIntegracao
            // 
            this.bgwIntegracao.WorkerSupportsCancellation = true;
            // 
            // btConfiguracoes
            // 
            this.btConfiguracoes.Location = new System.Drawing.Point(12, 12);
            this.btConfiguracoes.Name = "btConfiguracoes";
            this.btConfiguracoes.Size = new System.Drawing.Size(120, 30);
            this.btConfiguracoes.TabIndex = 0;
            this.btConfiguracoes.Text = "Configurações";
            this.btConfiguracoes.UseVisualStyleBackColor = true;
            this.btConfiguracoes.Click += new System.EventHandler(this.btConfiguracoes_Click);
            // 
            // FormHome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 261);
            this.Controls.Add(this.btConfiguracoes);
            this.Controls.Add(this.ssStatus);
            this.Icon = System.Drawing.SystemIcons.Application;
            this.Name = "FormHome";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Integrador";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormHome_FormClosing);
            this.Resize += new System.EventHandler(this.FormHome_Resize);
            this.ssStatus.ResumeLayout(false);
            this.ssStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NotifyIcon niIntegrador;
        private System.Windows.Forms.StatusStrip ssStatus;
        private System.Windows.Forms.ToolStripStatusLabel tsslMensagem;
        internal System.Windows.Forms.ToolStripStatusLabel tsslNumRegistros;
        private System.Windows.Forms.ToolStripStatusLabel tsslUsuario;
        private System.ComponentModel.BackgroundWorker bgwIntegracao;
        private System.Windows.Forms.Button btConfiguracoes;
    }
}
