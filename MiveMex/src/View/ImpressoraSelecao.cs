/*
 * Shows a fixed-size dialog whose drop-down list holds the barcode-printer modules read from the
 * local database, by name, once in the constructor. Clicking Imprimir, or pressing Enter through
 * AcceptButton, passes the chosen module's id to the Imprimir subscribers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MiveMex.DB;
using MiveMex.Enumeration;

namespace MiveMex.View
{
    /// <summary>
    /// Asks which active barcode printer module prints; OK raises Imprimir with its module id.
    /// </summary>
    public class ImpressoraSelecao : Form
    {
        private ComboBox cbImpressora;
        private Button btImprimir;

        public event Controls.Imprimir Imprimir;

        public ImpressoraSelecao()
        {
            Text = "Selecionar impressora";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(300, 70);
            cbImpressora = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 12), Size = new Size(276, 21) };
            btImprimir = new Button { Location = new Point(213, 40), Size = new Size(75, 23), Text = "Imprimir" };
            Controls.AddRange(new Control[] { cbImpressora, btImprimir });
            AcceptButton = btImprimir;
            btImprimir.Click += BtImprimir_Click;

            // ToList runs the query while the context is still open, so the list stays usable
            // after the using disposes it.
            using (var db = new IntegradorDbContext())
            {
                // DisplayMember and ValueMember are set before DataSource, so the binding shows
                // nome and reports modulo as soon as the list arrives.
                cbImpressora.DisplayMember = "nome";
                cbImpressora.ValueMember = "modulo";
                cbImpressora.DataSource = db.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (byte)ModuloTipo.IMPRESSORA_CODIGO_BARRAS).OrderBy(x => x.nome).ToList();
            }
        }

        private void BtImprimir_Click(object sender, EventArgs e)
        {
            // With an empty list, SelectedValue is not an int, so the click does nothing and the
            // dialog stays open.
            if (!(cbImpressora.SelectedValue is int moduloId)) return;
            // Close comes before the event is raised, so the handlers run after the dialog has
            // started closing.
            Close();
            Imprimir?.Invoke(moduloId);
        }
    }
}
