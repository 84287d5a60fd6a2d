/*
 * Validates the two fields, then looks up the person in the local database. On a match it records
 * who logged in, writes an info log line and closes with OK. On a failure it shows a message and
 * keeps the dialog open, so the user can try again.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Support;

namespace MiveMex.View
{
    /// <summary>
    /// Asks for user and password; an active person with that user (any case) and password
    /// becomes GlobalVariables.PessoaLogada and the dialog closes.
    /// </summary>
    public class Login : Form
    {
        private TextBox tbLogin;
        private TextBox tbSenha;
        private Button btEntrar;
        private Button btCancelar;

        public Login()
        {
            Text = "Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(280, 120);
            Controls.Add(new Label { Text = "Usuário", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Senha", Location = new Point(12, 45), AutoSize = true });
            tbLogin = new TextBox { Location = new Point(80, 12), Size = new Size(188, 20) };
            tbSenha = new TextBox { Location = new Point(80, 42), Size = new Size(188, 20), UseSystemPasswordChar = true };
            btEntrar = new Button { Text = "Entrar", Location = new Point(112, 80), Size = new Size(75, 26) };
            btCancelar = new Button { Text = "Cancelar", Location = new Point(193, 80), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { tbLogin, tbSenha, btEntrar, btCancelar });
            AcceptButton = btEntrar;
            CancelButton = btCancelar;
            btEntrar.Click += BtEntrar_Click;
        }

        private void BtEntrar_Click(object sender, EventArgs e)
        {
            // Only empty text is rejected; a field of spaces passes this check and goes to the
            // lookup.
            if (tbLogin.Text == string.Empty || tbSenha.Text == string.Empty)
            {
                MessageBox.Show(this, "Preencha os campos obrigatórios", "Erro");
                return;
            }

            using (var context = new IntegradorDbContext())
            {
                // The typed password is put through Security.Encrypt with false as its second
                // argument. It is then compared with the stored senha in that form, so the column
                // must hold values produced the same way.
                var senha = Security.Encrypt(tbSenha.Text, false);
                // Both sides are lowered, the typed login here and usuario inside the query, so
                // "Admin" and "admin" match; the password comparison stays exact.
                var login = tbLogin.Text.ToLower();
                var pessoa = context.Pessoa.FirstOrDefault(x => x.ativo && x.usuario.ToLower() == login && x.senha == senha);
                if (pessoa == null)
                {
                    MessageBox.Show(this, "Usuário ou senha inválido", "Erro");
                    return;
                }

                // PessoaLogada is set before DialogResult becomes OK, so a caller that sees OK can
                // already read the logged person.
                GlobalVariables.PessoaLogada = pessoa;
                LogManager.Add(null, LogTipo.INFO, "Login de " + pessoa.nome);
            }

            // Only reached on a match. Cancel, by button or by Esc through CancelButton, leaves
            // the result as Cancel and PessoaLogada untouched.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
