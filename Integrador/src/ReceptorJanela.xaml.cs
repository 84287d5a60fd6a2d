/*
 * Shows a window for creating or editing one Receptor record. The constructor loads the record
 * into the receptor field, fills the module and type combo boxes, and then copies the record's
 * values into the controls. The save handler checks the form, then either builds a new entity or
 * reloads the stored one in a fresh context. It copies the control values onto that entity, saves,
 * reports the result and closes the window. The receptor field is null exactly when the window is
 * creating a new record.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using System.Linq;
using System.Windows;

namespace Integrador
{
    public partial class ReceptorJanela : Window
    {
        private Receptor receptor;

        public ReceptorJanela(int? receptorId = null)
        {
            InitializeComponent();
            CloseButton.Click += (s, e) => this.Close();

            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                // When receptorId is null no row matches, so receptor stays null and the window
                // works in create mode.
                receptor = context.Receptor.FirstOrDefault(x => x.receptor == receptorId);
            }

            Integrador.Utility.Combo.CarregarModulos(ref cbModulo);
            Integrador.Utility.Combo.CarregarTipoDeReceptor(ref cbTipoReceptor, true);

            CarregarReceptor(receptorId);
        }

        public void CarregarReceptor(int? receptorId = null)
        {
            // A new record has nothing to load, so the controls keep whatever the combo loaders
            // set.
            if(receptorId == null)
            {
                return;
            }
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                cbModulo.SelectedValue = context.Modulo.Where(x => x.modulo == receptor.modulo_id).Select(x => x.modulo).FirstOrDefault();
                cbTipoReceptor.SelectedValue = context.Receptor.Where(x => x.receptor == receptorId).Select(x => x.receptor_tipo).FirstOrDefault();
                tbNumReceptor.Text = receptor.receptor_numero.ToString();
                tbNomeReceptor.Text = receptor.nome;
                cbAtivo.IsChecked = receptor.ativo;
            }
        }

        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            // A module (the blank entry is 0), a type and a numeric number are checked before
            // anything is changed, so a failed save leaves the form as it was.
            int numero;
            if (cbModulo.SelectedValue == null || (int)cbModulo.SelectedValue == 0 || cbTipoReceptor.SelectedValue == null
                || !int.TryParse(tbNumReceptor.Text, out numero))
            {
                MessageBoxPersonalizada.Show(this, "Preencha os campos obrigatórios", "Não foi possível salvar", "error", "OK");
                return;
            }

            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                bool cadastraReceptor = false;
                if (receptor == null)
                {
                    receptor = new Receptor();
                    cadastraReceptor = true;
                }
                else
                {
                    // The instance loaded in the constructor belongs to a disposed context.
                    // Fetching it again lets this context track the edits, so SaveChanges writes
                    // them.
                    receptor = context.Receptor.FirstOrDefault(x => x.receptor == receptor.receptor);
                }

                receptor.modulo_id = int.Parse(cbModulo.SelectedValue.ToString());
                // First throws if the selected module row no longer exists, and then nothing is
                // saved.
                receptor.modulo_id_local = context.Modulo.Where(x => x.modulo == receptor.modulo_id).Select(x => x.id_local).First();
                receptor.receptor_tipo = cbTipoReceptor.SelectedValue.ToString();
                receptor.receptor_numero = numero;
                receptor.nome = tbNomeReceptor.Text;
                receptor.ativo = cbAtivo.IsChecked.GetValueOrDefault();
                if (cadastraReceptor)
                {
                    // A new receptor is always stored as active, whatever the checkbox shows.
                    receptor.ativo = true;
                    context.Receptor.Add(receptor);
                }
                context.SaveChanges();
                if (cadastraReceptor)
                {
                    MessageBoxPersonalizada.Show(this, "Receptor cadastrado com sucesso", "Sucesso", "info", "OK", null);
                }
                else
                {
                    MessageBoxPersonalizada.Show(this, "Receptor alterado com sucesso", "Sucesso", "info", "OK", null);
                }
                this.Close();
            }
        }
    }
}
