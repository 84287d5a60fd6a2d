using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.View;

namespace MiveMex.Controls
{
    public delegate void SelectedTipoDispositivoChanged(int tipoDispositivo);
    public delegate void Imprimir(int moduloId);

    /// <summary>
    /// Credential line of the registration forms: the credential type (from the DispositivoTipo
    /// table), the number as shown, the counter of remote controls, a button to link a fingerprint
    /// and one to print the access code. Serial keeps the number as read; SerialExibicao is what
    /// the box shows, and typing in it sets both.
    /// </summary>
    public class DispositivoControl : UserControl
    {
        private ComboBox cbTipoDispositivo;
        private TextBox tbSerial;
        private TextBox tbContador;
        public Button btVincularBiometria;
        private Button btImprimir;

        private TipoDispositivo? tipoDispositivo;
        private bool carregando;
        private string serialWiegand, cartaoNumero;

        public event SelectedTipoDispositivoChanged SelectedTipoDispositivoChanged;
        public event Imprimir Imprimir;

        /// <summary>
        /// When false only the types that a visitor carries are offered.
        /// </summary>
        public bool CarregarTodosTiposDispositivo { get; set; }
        public bool Edicao
        {
            get { return !cbTipoDispositivo.Enabled; }
            set { cbTipoDispositivo.Enabled = !value; }
        }
        public string Serial { get; set; }
        // A value given stands; otherwise converted from the number entered (Converter).
        public string SerialWiegand
        {
            get { return serialWiegand ?? Converter(Integrador.Utility.Dispositivo.GetSerialWiegand); }
            set { serialWiegand = value; }
        }
        public string CartaoNumero
        {
            get { return cartaoNumero ?? Converter(Integrador.Utility.Dispositivo.GetCartaoNumero); }
            set { cartaoNumero = value; }
        }
        public string Placa { get; set; }
        public EquipamentoFabricante? EquipamentoFabricante { get; set; }
        public EquipamentoFabricante? CadastradoraFabricante { get; set; }
        public MetodoEntradaDispositivo? MetodoEntrada { get; set; }

        public string SerialExibicao
        {
            get { return tbSerial.Text; }
            set { carregando = true; tbSerial.Text = value; carregando = false; }
        }

        public string Contador
        {
            get { return tbContador.Text; }
            set { tbContador.Text = value; }
        }

        public TipoDispositivo? TipoDispositivo
        {
            get { return tipoDispositivo; }
            set
            {
                tipoDispositivo = value;
                carregando = true;
                if (cbTipoDispositivo.DataSource != null && value == null)
                    cbTipoDispositivo.SelectedIndex = -1;
                else if (cbTipoDispositivo.DataSource != null)
                    cbTipoDispositivo.SelectedValue = (int)value.Value;
                carregando = false;
                AjustarCampos();
            }
        }

        public DispositivoControl()
        {
            cbTipoDispositivo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(0, 3), Size = new Size(130, 21) };
            tbSerial = new TextBox { Location = new Point(136, 3), Size = new Size(150, 20) };
            tbContador = new TextBox { Location = new Point(292, 3), Size = new Size(45, 20), MaxLength = 3 };
            btVincularBiometria = new Button { Location = new Point(343, 2), Size = new Size(52, 23), Text = "Digital", Visible = false };
            btImprimir = new Button { Location = new Point(401, 2), Size = new Size(52, 23), Text = "Imprimir", Visible = false };
            Controls.AddRange(new Control[] { cbTipoDispositivo, tbSerial, tbContador, btVincularBiometria, btImprimir });
            Size = new Size(453, 28);

            cbTipoDispositivo.SelectedIndexChanged += CbTipoDispositivo_SelectedIndexChanged;
            tbSerial.TextChanged += TbSerial_TextChanged;
            btImprimir.Click += BtImprimir_Click;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!DesignMode && cbTipoDispositivo.DataSource == null)
                CarregarComboTipoDispositivos();
        }

        /// <summary>
        /// Fills the type list from the DispositivoTipo table and selects TipoDispositivo again.
        /// </summary>
        public void CarregarComboTipoDispositivos()
        {
            int[] tiposVisitante = { (int)Enumeration.TipoDispositivo.CARTAO, (int)Enumeration.TipoDispositivo.TAG, (int)Enumeration.TipoDispositivo.SENHA,
                (int)Enumeration.TipoDispositivo.QR_CODE, (int)Enumeration.TipoDispositivo.BIOMETRIA, (int)Enumeration.TipoDispositivo.FACIAL, (int)Enumeration.TipoDispositivo.CARTAO_VISITANTE };
            using (var db = new IntegradorDbContext())
            {
                var tipos = db.DispositivoTipo.OrderBy(x => x.nome).ToList()
                    .Where(x => CarregarTodosTiposDispositivo || tiposVisitante.Contains(x.dispositivo_tipo)).ToList();
                carregando = true;
                cbTipoDispositivo.DisplayMember = "nome";
                cbTipoDispositivo.ValueMember = "dispositivo_tipo";
                cbTipoDispositivo.DataSource = tipos;
                carregando = false;
            }
            TipoDispositivo = tipoDispositivo;
        }

        private void CbTipoDispositivo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (carregando || !(cbTipoDispositivo.SelectedValue is int valor)) return;
            tipoDispositivo = (TipoDispositivo)valor;
            AjustarCampos();
            SelectedTipoDispositivoChanged?.Invoke(valor);
        }

        private void TbSerial_TextChanged(object sender, EventArgs e)
        {
            if (!carregando) Serial = tbSerial.Text;
        }

        private void AjustarCampos()
        {
            tbContador.Enabled = tipoDispositivo == Enumeration.TipoDispositivo.CONTROLE_TX;
            btVincularBiometria.Visible = tipoDispositivo == Enumeration.TipoDispositivo.BIOMETRIA;
            btImprimir.Visible = tipoDispositivo == Enumeration.TipoDispositivo.QR_CODE;
            if (tipoDispositivo == Enumeration.TipoDispositivo.PLACA && Placa != null)
                SerialExibicao = Serial = Placa;
        }

        /// <summary>
        /// Converts the number as entered the way the WPF registration does (Integrador.Utility.Dispositivo),
        /// by the group's makers and the entry method; null without both makers, for a QR code, or for a
        /// number that the conversion doesn't take (a plate).
        /// </summary>
        private string Converter(Func<TipoDispositivo, string, EquipamentoFabricante, EquipamentoFabricante, MetodoEntradaDispositivo?, string> conversao)
        {
            if (tipoDispositivo == null || tipoDispositivo == Enumeration.TipoDispositivo.QR_CODE || EquipamentoFabricante == null || CadastradoraFabricante == null || string.IsNullOrWhiteSpace(SerialExibicao))
                return null;
            try
            {
                return conversao(tipoDispositivo.Value, SerialExibicao, EquipamentoFabricante.Value, CadastradoraFabricante.Value, MetodoEntrada);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return null;
            }
        }

        private void BtImprimir_Click(object sender, EventArgs e)
        {
            var impressoraSelecao = new ImpressoraSelecao();
            impressoraSelecao.Imprimir += moduloId => Imprimir?.Invoke(moduloId);
            impressoraSelecao.ShowDialog();
        }
    }
}
