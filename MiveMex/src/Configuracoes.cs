/*
 * Keeps a settings dialog in step with a JSON file and with the first Condominio row in the
 * database. The constructor fills the controls from both sources. btSalvar_Click checks the token
 * and interval, then writes the JSON and the offline flag. It also updates both GlobalVariables
 * classes, has the Integrador reread its configuration and has each turnstile controller reread
 * its setup. It then restarts the home form, if one was given, and closes; Cancel closes without
 * saving anything.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MiveMex
{
    /// <summary>
    /// Settings dialog that loads from the JSON config and the first Condominio row, and on save
    /// writes both back, reloads turnstile controllers and restarts the home form.
    /// </summary>
    public class Configuracoes : Form
    {
        /// <summary>
        /// Supplied by the caller and used only after a successful save, to restart the home
        /// screen; a null value skips the restart.
        /// </summary>
        private FormHome formHome;

        private IContainer components;
        private Label label5;
        private Label label1;
        private TextBox tbToken;
        private TextBox tbIntervalo;
        private CheckBox cbConectarEquipamentos;
        private CheckBox cbOperarOffline;
        private CheckBox cbSincronizarDados;
        private Label label2;
        private TextBox tbIpServidor;
        private Label label3;
        private Button btSalvar;
        private Button btCancelar;
        private CheckBox cbAberturaAutomaticaCadastro;
        private CheckBox cbSomEvento;

        /// <summary>
        /// Shape of the JSON settings file read and written through Util.
        /// </summary>
        public class Config
        {
            public Config()
            {
            }
            /// <summary>
            /// Callers pass the arguments by position, as btSalvar_Click does, so swapping two of
            /// the bool parameters would silently swap those settings in the file.
            /// </summary>
            public Config(string token, double intervalo_execucao, bool sincronizar_dados, bool conectar_equipamentos, string ip_servidor, bool abertura_automatica_cadastro, short nivel_biometria, bool som_evento)
            {
                Token = token;
                Intervalo_execucao = intervalo_execucao;
                Sincronizar_dados = sincronizar_dados;
                Conectar_equipamentos = conectar_equipamentos;
                // A blank or whitespace-only IP is stored as null rather than as an empty string.
                Ip_Servidor = !String.IsNullOrWhiteSpace(ip_servidor) ? ip_servidor : null;
                Abertura_Automatica_Cadastro = abertura_automatica_cadastro;
                Nivel_Biometria = nivel_biometria;
                Som_Evento = som_evento;
            }

            public string Token { get; set; }
            /// <summary>
            /// Minutes, as the label beside the text box shows; the box default "1" becomes 1.0
            /// here.
            /// </summary>
            public double Intervalo_execucao { get; set; }
            public bool Sincronizar_dados { get; set; }
            public bool Conectar_equipamentos { get; set; }
            public string Ip_Servidor { get; set; }
            public bool Abertura_Automatica_Cadastro { get; set; }
            public short Nivel_Biometria { get; set; }
            public bool Som_Evento { get; set; }
        }

        public Configuracoes(FormHome formHome)
        {
            this.formHome = formHome;
            InitializeComponent();

            // A null result is handled by the check below, leaving every control at its designer
            // value.
            var config = Util.ReadFromJsonFile<Config>(global::MiveMex.GlobalVariables.CONFIG_PATH);

            // When no config is read, the designer defaults stay: interval "1", with sync and
            // device connection checked.
            if (config != null)
            {
                tbToken.Text = config.Token;
                // ToString and the later TryParse both use the current culture, so a value like
                // 1.5 round-trips on the same machine.
                tbIntervalo.Text = config.Intervalo_execucao.ToString();
                cbSincronizarDados.Checked = config.Sincronizar_dados;
                cbConectarEquipamentos.Checked = config.Conectar_equipamentos;
                // An IP that was saved blank is stored as null, and assigning null to Text shows
                // an empty box.
                tbIpServidor.Text = config.Ip_Servidor;
                cbAberturaAutomaticaCadastro.Checked = config.Abertura_Automatica_Cadastro;
                cbSomEvento.Checked = config.Som_Evento;
            }

            // The context lives only for this read and is disposed when the block ends.
            using (var database = new IntegradorDbContext())
            {
                // Only the first Condominio row carries the offline flag.
                var condominio = database.Condominio.FirstOrDefault();
                if (condominio != null)
                {
                    cbOperarOffline.Checked = condominio.operar_offline;
                }
            }

        }

        private void btCancelar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btSalvar_Click(object sender, EventArgs e)
        {
            double intervalo;
            // Saving is refused for an empty token or an interval the current culture can't parse,
            // such as "abc". A token of only spaces still passes, since only IsNullOrEmpty is
            // checked.
            if (String.IsNullOrEmpty(tbToken.Text) || !double.TryParse(tbIntervalo.Text, out intervalo))
            {
                MessageBox.Show(this, "Dados inválidos", "Erro");
                // Returning here leaves the file, the database and the globals untouched, and
                // keeps the dialog open for correction.
                return;
            }
            // Nivel_Biometria is not edited here; passing the current global value keeps it in the
            // rewritten file.
            Config config = new Config(tbToken.Text, double.Parse(tbIntervalo.Text), cbSincronizarDados.Checked, cbConectarEquipamentos.Checked, tbIpServidor.Text, cbAberturaAutomaticaCadastro.Checked, GlobalVariables.Nivel_Biometria, cbSomEvento.Checked);
            // The file is written before the database, so a database failure still leaves the new
            // JSON saved.
            Util.WriteToJsonFile<Configuracoes.Config>(GlobalVariables.CONFIG_PATH, config);

            using (IntegradorDbContext database = new IntegradorDbContext())
            {
                // This is the same first-row lookup the constructor uses, so load and save read
                // and write the same flag.
                MiveMex.DB.Model.Condominio condominio = database.Condominio.FirstOrDefault();
                if (condominio != null)
                {
                    condominio.operar_offline = cbOperarOffline.Checked;
                    // SaveChanges runs only when a row was found, so an empty table writes
                    // nothing.
                    database.SaveChanges();
                }
            }

            // The global flag is set even when no Condominio row exists to persist it.
            Integrador.GlobalVariables.OPERAR_OFFLINE = GlobalVariables.OPERAR_OFFLINE = cbOperarOffline.Checked;
            // O Integrador em execução relê o arquivo como no início (token, intervalo, conexão aos equipamentos ...).
            Integrador.Controller.SetUpController.CarregarConfiguracao();

            // This runs only after the file and the flag are saved.
            // No Integrador as catracas em uso estão nas GlobalVariables dele (ModuloController).
            if (Integrador.GlobalVariables.ControladoraCatracaAtiva())
            {
                // Each controller rereads its setup only after CarregarConfiguracao has loaded the
                // new file.
                foreach (Integrador.Controller.CatracaController item in Integrador.GlobalVariables.listCatracaController)
                {
                    item.LerSetup();
                }
            }

            MessageBox.Show(this, "Configurações salvas com sucesso!", "Sucesso");
            // formHome may be null, and then no restart happens.
            if (formHome != null)
            {
                // The message box above is modal, so the restart begins only after the user
                // dismisses it.
                formHome.Restart();
            }
            Close();
        }

        /// <summary>
        /// Designer components are disposed only on an explicit dispose, and then Form releases its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Tab order follows TabIndex: token 1, interval 2, IP 3, sync 4, devices 5, offline 6,
        /// save 7, cancel 8. The automatic opening and sound checkboxes, at 55 and 56, are reached
        /// last.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Configuracoes));
            this.label5 = new Label();
            this.label1 = new Label();
            this.tbToken = new TextBox();
            this.tbIntervalo = new TextBox();
            this.cbConectarEquipamentos = new CheckBox();
            this.cbOperarOffline = new CheckBox();
            this.cbSincronizarDados = new CheckBox();
            this.label2 = new Label();
            this.tbIpServidor = new TextBox();
            this.label3 = new Label();
            this.btSalvar = new Button();
            this.btCancelar = new Button();
            this.cbAberturaAutomaticaCadastro = new CheckBox();
            this.cbSomEvento = new CheckBox();
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Microsoft Sans Serif", 12F);
            this.label5.Location = new Point(12, 12);
            this.label5.Name = "label5";
            this.label5.Size = new Size(53, 20);
            this.label5.TabIndex = 46;
            this.label5.Text = "Token";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 12F);
            this.label1.Location = new Point(12, 61);
            this.label1.Name = "label1";
            this.label1.Size = new Size(164, 20);
            this.label1.TabIndex = 47;
            this.label1.Text = "Intervalo de execução";
            // 
            // tbToken
            // 
            this.tbToken.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.tbToken.Location = new Point(198, 9);
            this.tbToken.MaxLength = 50;
            this.tbToken.Name = "tbToken";
            this.tbToken.Size = new Size(244, 26);
            this.tbToken.TabIndex = 1;
            // 
            // tbIntervalo
            // 
            this.tbIntervalo.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.tbIntervalo.Location = new Point(198, 58);
            this.tbIntervalo.MaxLength = 50;
            this.tbIntervalo.Name = "tbIntervalo";
            this.tbIntervalo.Size = new Size(47, 26);
            this.tbIntervalo.TabIndex = 2;
            this.tbIntervalo.Text = "1";
            // 
            // cbConectarEquipamentos
            // 
            this.cbConectarEquipamentos.AutoSize = true;
            this.cbConectarEquipamentos.Checked = true;
            this.cbConectarEquipamentos.CheckState = CheckState.Checked;
            this.cbConectarEquipamentos.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbConectarEquipamentos.Location = new Point(198, 203);
            this.cbConectarEquipamentos.Name = "cbConectarEquipamentos";
            this.cbConectarEquipamentos.Size = new Size(211, 24);
            this.cbConectarEquipamentos.TabIndex = 5;
            this.cbConectarEquipamentos.Text = "Conectar a equipamentos";
            this.cbConectarEquipamentos.UseVisualStyleBackColor = true;
            // 
            // cbOperarOffline
            // 
            this.cbOperarOffline.AutoSize = true;
            this.cbOperarOffline.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbOperarOffline.Location = new Point(198, 284);
            this.cbOperarOffline.Name = "cbOperarOffline";
            this.cbOperarOffline.Size = new Size(124, 24);
            this.cbOperarOffline.TabIndex = 6;
            this.cbOperarOffline.Text = "Operar offline";
            this.cbOperarOffline.UseVisualStyleBackColor = true;
            // 
            // cbSincronizarDados
            // 
            this.cbSincronizarDados.AutoSize = true;
            this.cbSincronizarDados.Checked = true;
            this.cbSincronizarDados.CheckState = CheckState.Checked;
            this.cbSincronizarDados.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbSincronizarDados.Location = new Point(198, 161);
            this.cbSincronizarDados.Name = "cbSincronizarDados";
            this.cbSincronizarDados.Size = new Size(155, 24);
            this.cbSincronizarDados.TabIndex = 4;
            this.cbSincronizarDados.Text = "Sincronizar dados";
            this.cbSincronizarDados.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 12F);
            this.label2.Location = new Point(258, 61);
            this.label2.Name = "label2";
            this.label2.Size = new Size(75, 20);
            this.label2.TabIndex = 53;
            this.label2.Text = "minuto(s)";
            // 
            // tbIpServidor
            // 
            this.tbIpServidor.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.tbIpServidor.Location = new Point(198, 109);
            this.tbIpServidor.MaxLength = 50;
            this.tbIpServidor.Name = "tbIpServidor";
            this.tbIpServidor.Size = new Size(244, 26);
            this.tbIpServidor.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 12F);
            this.label3.Location = new Point(12, 112);
            this.label3.Name = "label3";
            this.label3.Size = new Size(104, 20);
            this.label3.TabIndex = 54;
            this.label3.Text = "Ip do servidor";
            // 
            // btSalvar
            // 
            this.btSalvar.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btSalvar.BackColor = Color.Gray;
            this.btSalvar.FlatAppearance.BorderColor = Color.Gray;
            this.btSalvar.FlatStyle = FlatStyle.Flat;
            this.btSalvar.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btSalvar.ForeColor = Color.White;
            this.btSalvar.Location = new Point(366, 385);
            this.btSalvar.Name = "btSalvar";
            this.btSalvar.Size = new Size(96, 30);
            this.btSalvar.TabIndex = 7;
            this.btSalvar.Text = "Salvar";
            this.btSalvar.UseVisualStyleBackColor = false;
            this.btSalvar.Click += new EventHandler(this.btSalvar_Click);
            // 
            // btCancelar
            // 
            this.btCancelar.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btCancelar.BackColor = Color.White;
            this.btCancelar.FlatAppearance.BorderColor = Color.Firebrick;
            this.btCancelar.FlatStyle = FlatStyle.Flat;
            this.btCancelar.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btCancelar.ForeColor = Color.Firebrick;
            this.btCancelar.Location = new Point(259, 385);
            this.btCancelar.Name = "btCancelar";
            this.btCancelar.Size = new Size(94, 30);
            this.btCancelar.TabIndex = 8;
            this.btCancelar.Text = "Cancelar";
            this.btCancelar.UseVisualStyleBackColor = false;
            this.btCancelar.Click += new EventHandler(this.btCancelar_Click);
            // 
            // cbAberturaAutomaticaCadastro
            // 
            this.cbAberturaAutomaticaCadastro.AutoSize = true;
            this.cbAberturaAutomaticaCadastro.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbAberturaAutomaticaCadastro.Location = new Point(198, 242);
            this.cbAberturaAutomaticaCadastro.Name = "cbAberturaAutomaticaCadastro";
            this.cbAberturaAutomaticaCadastro.Size = new Size(261, 24);
            this.cbAberturaAutomaticaCadastro.TabIndex = 55;
            this.cbAberturaAutomaticaCadastro.Text = "Abertura automática de cadastro";
            this.cbAberturaAutomaticaCadastro.UseVisualStyleBackColor = true;
            // 
            // cbSomEvento
            // 
            this.cbSomEvento.AutoSize = true;
            this.cbSomEvento.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbSomEvento.Location = new Point(198, 323);
            this.cbSomEvento.Name = "cbSomEvento";
            this.cbSomEvento.Size = new Size(247, 24);
            this.cbSomEvento.TabIndex = 56;
            this.cbSomEvento.Text = "Som em eventos de passagem";
            this.cbSomEvento.UseVisualStyleBackColor = true;
            // 
            // Configuracoes
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(474, 427);
            this.Controls.Add(this.cbSomEvento);
            this.Controls.Add(this.cbAberturaAutomaticaCadastro);
            this.Controls.Add(this.btCancelar);
            this.Controls.Add(this.btSalvar);
            this.Controls.Add(this.tbIpServidor);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbSincronizarDados);
            this.Controls.Add(this.cbOperarOffline);
            this.Controls.Add(this.cbConectarEquipamentos);
            this.Controls.Add(this.tbIntervalo);
            this.Controls.Add(this.tbToken);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label5);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Configuracoes";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Configurações";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
