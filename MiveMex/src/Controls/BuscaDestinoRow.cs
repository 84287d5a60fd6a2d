/*
 * Shows one search item's name as a row in the result list. A mouse click on the row or on any
 * nested child other than a Button raises SelectionChanged with index -1.
 */
using System.Windows.Forms;

namespace MiveMex.Controls
{
    public partial class BuscaDestinoRow : System.Windows.Forms.UserControl, IListControlItem
    {
        public MiveMex.Model.Support.BuscaItem BuscaDestino { get; set; }

        public BuscaDestinoRow()
        {
            InitializeComponent();
        }

        public BuscaDestinoRow(MiveMex.Model.Support.BuscaItem buscaDestino)
        {
            InitializeComponent();

            this.BuscaDestino = buscaDestino;

            lblDestinoNome.Text = buscaDestino.Nome;

            WireAllControls(this);
        }

        //ListControlItemEvents
        public event SelectionChangedEventHandler SelectionChanged;

        private void Ctrl_MouseClick(object sender, MouseEventArgs e)
        {
            // Always -1 because the row keeps no position; listeners identify the item through
            // sender instead.
            if (SelectionChanged != null) SelectionChanged(this, -1);
        }

        private void WireAllControls(Control cont)
        {
            foreach (Control ctl in cont.Controls)
            {
                // The exact-type check still wires Button subclasses, and the recursion reaches
                // the children of nested containers such as panel1.
                if (ctl.GetType() != typeof(Button))
                    ctl.MouseClick += new MouseEventHandler(Ctrl_MouseClick);


                if (ctl.HasChildren)
                {
                    WireAllControls(ctl);
                }
            }
        }
    }
}
