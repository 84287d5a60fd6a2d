using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para MessageBoxPersonalizada.xaml
    /// </summary>
    public partial class MessageBoxPersonalizada : Window
    {
        public MessageBoxResult Result { get; private set; }

        /// <summary>
        /// The buttons parameter is matched exactly to "YesNo" or "OK"; any other value shows no
        /// button, leaving only the close button or Escape.
        /// </summary>
        public MessageBoxPersonalizada(string mensagem, string titulo, string icone, string botoes, Exception ex = null)
        {
            InitializeComponent();
            CloseButton.Click += (s, e) => this.Close(); // Botão de fechar
            Loaded += OnWindowLoaded;

            TratarJanela(mensagem, titulo, icone, botoes, ex);

        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void TratarJanela(string mensagem, string titulo, string icone, string botoes, Exception ex = null)
        {
            tbMensagem.Text = mensagem;
            tbTitulo.Text = titulo;
            tbIcone.Text = icone;

            // Both detail panels start collapsed so that only the exception branch makes them
            // visible.
            bdInnerExceptionMensagem.Visibility = Visibility.Collapsed;
            bdInnerExceptionStackTrace.Visibility = Visibility.Collapsed;

            if (ex != null)
            {
                // With exception details the window is 800 wide and grows to its content up to 700
                // high; without them it has a fixed 450 x 220 size.
                bdmsg.MinHeight = 0;

                tbMensagemInnerExceptionMensagem.Text = ex.Message;

                // Blank lines and indentation are removed from the trace so it takes less height.
                tbMensagemInnerExceptionStackTrace.Text = FormatarStackTrace(ex.StackTrace);

                bdInnerExceptionMensagem.Visibility = Visibility.Visible;
                bdInnerExceptionStackTrace.Visibility = Visibility.Visible;

                this.Width = 800;
                SizeToContent = SizeToContent.Height;
                MaxHeight = 700;

            }
            else
            {
                bdInnerExceptionMensagem.Visibility = Visibility.Collapsed;
                bdInnerExceptionStackTrace.Visibility = Visibility.Collapsed;
                lbMensagem.Visibility = Visibility.Collapsed;
                bdmsg.MinHeight = 95;
                this.Width = 450;
                this.Height = 220;
                SizeToContent = SizeToContent.Manual;
            }

            // Esconder todos os botões por padrão
            EsconderBotoes();

            // Exibir os botões necessários com base no parâmetro "botoes"
            if (botoes == "YesNo")
            {
                btYes.Visibility = Visibility.Visible;
                BtNo.Visibility = Visibility.Visible;
            }
            if (botoes == "OK")
            {
                btOk.Visibility = Visibility.Visible;
            }
        }

        private void EsconderBotoes()
        {
            btYes.Visibility = Visibility.Collapsed;
            BtNo.Visibility = Visibility.Collapsed;
            btOk.Visibility = Visibility.Collapsed;
        }

        private string FormatarStackTrace(string stackTrace)
        {
            // A null stack trace, as on an exception that was never thrown, gives an empty text.
            if (string.IsNullOrWhiteSpace(stackTrace))
                return "";

            // Remove espaços em branco e linhas vazias
            return string.Join(Environment.NewLine,
                stackTrace.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim()) // Remove espaços extras
                .Where(l => !string.IsNullOrWhiteSpace(l))); // Remove linhas vazias
        }

        private void AjustarTamanhoJanela(TextBlock tbMensagem, TextBlock tbTitulo)
        {
            // Método para calcular a largura de um TextBlock
            double GetTextWidth(TextBlock textBlock)
            {
                var formattedText = new FormattedText(
                    textBlock.Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                    textBlock.FontSize,
                    Brushes.Black);

                return formattedText.Width;
            }

            // Método para calcular a altura de um TextBlock, respeitando as quebras de linha
            double GetTextHeight(TextBlock textBlock, double constrainedWidth)
            {
                var formattedText = new FormattedText(
                    textBlock.Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                    textBlock.FontSize,
                    Brushes.Black);

                formattedText.MaxTextWidth = constrainedWidth;

                // Ajuste de DPI para um cálculo mais preciso
                var dpiScale = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                // Divides by the horizontal scale only, so a 150% display (M11 = 1.5) turns 30
                // device units into 20; PresentationSource is null before the window is shown.
                var dpiFactor = 1 / dpiScale.M11;  // Inverso do DPI

                return formattedText.Height * dpiFactor;
            }

            // Calculando as larguras necessárias
            double tbMessageWidth = GetTextWidth(tbMensagem);
            double tbTitleWidth = GetTextWidth(tbTitulo);

            // Definindo limites de largura e altura da janela
            double maxWidth = 450;
            double minWidth = 200;
            double padding = 80;

            // Largura mínima necessária para a janela (levando em conta o conteúdo)
            double requiredWidth = Math.Max(tbMessageWidth, tbTitleWidth) + padding;

            // Calcula a altura da mensagem de acordo com a largura restrita
            double tbMessageHeight = GetTextHeight(tbMensagem, maxWidth - padding);

            // Ajustando a largura da janela para o mínimo necessário (ou o máximo permitido)
            if (requiredWidth > maxWidth)
            {
                this.Width = maxWidth; // Aumenta a largura até o máximo permitido
                tbMessageHeight = GetTextHeight(tbMensagem, maxWidth - padding); // Recalcula a altura com a nova largura

                double tbTitleHeight = GetTextHeight(tbTitulo, maxWidth - padding); // Altura do título (caso necessário)

                // Atualiza a altura da tbMensagem para garantir que ela se ajuste corretamente ao tamanho da fonte e ao tamanho da janela
                tbMensagem.Height = tbMessageHeight;

                // Fixed height of the chrome plus the taller of message and title when wrapped to
                // 370 (450 - 80).
                this.Height = 157.38 + Math.Max(tbMessageHeight, tbTitleHeight);
            }
            else
            {
                this.Width = Math.Max(minWidth, requiredWidth); // Usa a largura mínima ou calculada
                this.Height = 176; // Altura mínima padrão
            }
        }


        // Método estático para instanciar e mostrar a janela
        public static MessageBoxResult Show(Window owner, string mensagem, string titulo, string icone, string botoes = null, Exception exception = null)
        {
            var messageBox = new MessageBoxPersonalizada(mensagem, titulo, icone, botoes, exception);

            // Verificar se o owner não é nulo, para definir a janela principal corretamente
            if (owner != null)
            {
                try
                {
                    // Setting Owner throws if the owner was never shown or is this window, hence
                    // the fallback to screen centring.
                    messageBox.Owner = owner; // Definir a janela pai
                    messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner; // Centralizar na janela pai
                }
                catch (Exception)
                {
                    // Caso ocorra um erro ao definir o owner, a janela será centralizada na tela
                    messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;                
                }
            }
            else
            {
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen; // Centralizar na tela
            }

            messageBox.ShowDialog(); // Exibe a janela modal
            // Result stays at its default (None) when the window is closed with OK or the close
            // button.
            return messageBox.Result; // Retorna o resultado da interação com o usuário
        }

        // Método para manipular o clique no botão "Sim"
        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Yes;
            this.DialogResult = true;
            this.Close();
        }

        // Método para manipular o clique no botão "Não"
        private void BtNo_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            // DialogResult is true for No as well; callers must read Result to tell Yes from No.
            this.DialogResult = true;
            this.Close();
        }

        // Método para o botão "OK"
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
