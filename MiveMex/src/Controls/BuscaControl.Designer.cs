namespace MiveMex.Controls
{
    partial class BuscaControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lcBuscaResultados = new ListControl();
            this.tbBusca = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lcBuscaResultados
            // 
            this.lcBuscaResultados.AutoScroll = true;
            this.lcBuscaResultados.BackColor = System.Drawing.SystemColors.Control;
            this.lcBuscaResultados.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lcBuscaResultados.Location = new System.Drawing.Point(0, 19);
            this.lcBuscaResultados.Margin = new System.Windows.Forms.Padding(0);
            this.lcBuscaResultados.Name = "lcBuscaResultados";
            this.lcBuscaResultados.Selected = null;
            this.lcBuscaResultados.Size = new System.Drawing.Size(302, 162);
            this.lcBuscaResultados.TabIndex = 40;
            this.lcBuscaResultados.Visible = false;
            this.lcBuscaResultados.SelectionChanged += new SelectionChangedEventHandler(this.lcDestino_SelectionChanged);
            // 
            // tbBusca
            // 
            this.tbBusca.Location = new System.Drawing.Point(0, 0);
            this.tbBusca.Margin = new System.Windows.Forms.Padding(0);
            this.tbBusca.Name = "tbBusca";
            this.tbBusca.Size = new System.Drawing.Size(302, 20);
            this.tbBusca.TabIndex = 41;
            this.tbBusca.TextChanged += new System.EventHandler(this.tbDestino_TextChanged);
            this.tbBusca.MouseLeave += new System.EventHandler(this.tbDestino_MouseLeave);
            // 
            // BuscaControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lcBuscaResultados);
            this.Controls.Add(this.tbBusca);
            this.Name = "BuscaControl";
            this.Size = new System.Drawing.Size(302, 182);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ListControl lcBuscaResultados;
        private System.Windows.Forms.TextBox tbBusca;
    }
}
