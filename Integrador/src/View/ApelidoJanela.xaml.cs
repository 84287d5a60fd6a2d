/*
 * Saves a user-typed nickname onto the client record whose serial number matches the application's
 * registry key, keeping at most 20 characters. The save handler closes the window in every case,
 * including when nothing was saved; the close button just closes it.
 */
using Integrador.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using System.Linq;
using System.Windows;

namespace Integrador.View
{
    /// <summary>
    /// Interação lógica para ApelidoJanela.xaml
    /// </summary>
    public partial class ApelidoJanela : System.Windows.Window
    {
        public ApelidoJanela()
        {
            InitializeComponent();

        }

        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.tbApelido.Text))
                {
                    // This return still passes through the finally block, so empty input closes
                    // the window without saving.
                    return;
                }

                using (var db = new IntegradorDbContext())
                {
                    var uuid = SetUpController.LerChaveDeRegistroDaAplicacao();

                    // A blank registry key skips saving without any message.
                    if (!string.IsNullOrWhiteSpace(uuid))
                    {
                        // If no row matches, client is null and the assignment below throws, which
                        // the catch reports as a failed save.
                        Client client = db.Client.FirstOrDefault(x => x.serial_number == uuid);

                        // For example, 25 characters typed keeps only the first 20.
                        if (this.tbApelido.Text.Length > 20)
                        {
                            client.apelido = this.tbApelido.Text.Substring(0, 20);
                        }
                        else
                        {
                            client.apelido = this.tbApelido.Text;
                        }

                        db.SaveChanges();
                    }
                }
            }
            catch{
                MessageBoxPersonalizada.Show(this, "Não foi possível salvar o apelido.", "Erro", "error");
            }
            finally
            {
                // Runs after any failure too, since the catch only reports it, so the window
                // closes even when nothing was saved.
                Close();
            }
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
