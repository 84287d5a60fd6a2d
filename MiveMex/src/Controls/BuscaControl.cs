/*
 * Pairs a text box with a result list that stays hidden until results arrive. Typing raises
 * BuscaTextChanged for the host, and assigning DataSource fills and shows the list. Clicking a row
 * copies its name into the box and hides the list again, as does moving the mouse off the box.
 */
using System;
using System.Collections.Generic;

using MiveMex.Model.Support;
using static MiveMex.View.CadastroVisitante;

namespace MiveMex.Controls
{
    public partial class BuscaControl : System.Windows.Forms.UserControl
    {
        public delegate void BuscaTextChangedEventHandler(object sender, EventArgs e);

        public event BuscaTextChangedEventHandler BuscaTextChanged;

        private object dataSource;

        public BuscaControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the search box, not the user control's own text.
        /// </summary>
        public override string Text
        {
            get { return tbBusca.Text; }
            set { tbBusca.Text = value; }
        }

        public object DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                this.dataSource = value;
                this.lcBuscaResultados.Clear();
                // The value must be a List<BuscaDestinoItem>; any other type fails this cast after
                // the old rows have already been cleared, and an empty list still shows the empty
                // panel.
                foreach (BuscaDestinoItem dstn in (List<BuscaDestinoItem>)value)
                {
                    this.lcBuscaResultados.Add(new BuscaDestinoRow(new MiveMex.Model.Support.BuscaItem(dstn.id, dstn.nome, dstn.tipo)));
                }
                this.lcBuscaResultados.Visible = true;
            }
        }

        private void lcDestino_SelectionChanged(IListControlItem sender, int index)
        {
            // Setting the box text raises TextChanged, so BuscaTextChanged fires again carrying
            // the chosen name.
            this.tbBusca.Text = ((BuscaDestinoRow)sender).BuscaDestino.Nome;
            this.lcBuscaResultados.Visible = false;
        }

        private void tbDestino_TextChanged(object sender, EventArgs e)
        {
            if (BuscaTextChanged != null) BuscaTextChanged(sender, e);
        }

        private void tbDestino_MouseLeave(object sender, System.EventArgs e)
        {
            this.lcBuscaResultados.Visible = false;
        }


    }
}
