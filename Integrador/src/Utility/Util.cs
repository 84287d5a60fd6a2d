using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Integrador.Utility
{
    /// <summary>
    /// Helpers of the integrator's windows and controllers: permissions of the logged-in level, the
    /// text rules of the registration forms and a few network and disk lookups. The file, JSON and
    /// address helpers shared with MiveMex hand on to MiveMex.Util.
    /// </summary>
    public static class Util
    {
        public static string GetIPMachine() => MiveMex.Util.GetIPMachine();

        public static T ReadFromJsonFile<T>(string filePath) => MiveMex.Util.ReadFromJsonFile<T>(filePath);

        public static void WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false) => MiveMex.Util.WriteToJsonFile(filePath, objectToWrite, append);

        public static string RemoverAcentos(this string texto) => MiveMex.Util.RemoverAcentos(texto);

        public static string CreateString64(string caminho) => MiveMex.Util.CreateString64(caminho);

        /// <summary>
        /// Whether the permissions of the level allow the action on the function key: CON consult,
        /// INS insert, UPD update, DEL delete, DET detail. They come from GlobalVariables.ListaPermissoes
        /// when it holds that level, else from the database (the login window checks before
        /// MainWindow.CarregarPermissoes loads the list).
        /// </summary>
        public static bool VerificarPermissao(int? nivel, string chave, string acao)
        {
            var permissoes = GlobalVariables.ListaPermissoes;
            if (nivel != null && (permissoes == null || !permissoes.Any(x => x.nivel == nivel)))
            {
                using (var db = new IntegradorDbContext())
                    permissoes = db.Permissao.Where(x => x.nivel == nivel).ToList();
            }
            var permissao = permissoes?.FirstOrDefault(x => x.chave == chave && (nivel == null || x.nivel == nivel));
            if (permissao == null)
                return false;

            switch (acao)
            {
                case "CON": return permissao.consultar;
                case "INS": return permissao.inserir;
                case "UPD": return permissao.alterar;
                case "DEL": return permissao.deletar;
                case "DET": return permissao.ver_detalhe;
                default: return false;
            }
        }

        /// <summary>
        /// As above, and shows the control only when the action is allowed.
        /// </summary>
        public static bool VerificarPermissao<T>(int? nivel, string chave, ref T controle, string acao) where T : UIElement
        {
            bool permitido = VerificarPermissao(nivel, chave, acao);
            if (controle != null)
                controle.Visibility = permitido ? Visibility.Visible : Visibility.Collapsed;
            return permitido;
        }

        public static string GetOnlyNumbers(string texto)
        {
            return texto == null ? null : new string(texto.Where(char.IsDigit).ToArray());
        }

        public static string GetAlphanumeric(string texto)
        {
            return texto == null ? null : new string(texto.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// Letters (accented too) and spaces only, as names are typed.
        /// </summary>
        public static bool SomenteLetras(string texto)
        {
            return texto != null && texto.All(c => char.IsLetter(c) || char.IsWhiteSpace(c));
        }

        /// <summary>
        /// A CPF of 11 digits whose two check digits match; repeated digits such as 111.111.111-11 fail.
        /// </summary>
        public static bool ValidarCPF(string cpf)
        {
            var numeros = GetOnlyNumbers(cpf);
            if (numeros == null || numeros.Length != 11 || numeros.Distinct().Count() == 1)
                return false;

            int Digito(int tamanho)
            {
                int soma = 0;
                for (int i = 0; i < tamanho; i++)
                    soma += (numeros[i] - '0') * (tamanho + 1 - i);
                int resto = soma % 11;
                return resto < 2 ? 0 : 11 - resto;
            }

            return Digito(9) == numeros[9] - '0' && Digito(10) == numeros[10] - '0';
        }

        /// <summary>
        /// Each word with its first letter in upper case and the rest in lower case.
        /// </summary>
        public static string PrimeiraEmMaiusculo(this string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
                return texto;
            return CultureInfo.GetCultureInfo("pt-BR").TextInfo.ToTitleCase(texto.ToLower());
        }

        public static string FirstCharToUpper(this string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return texto;
            return char.ToUpper(texto[0]) + texto.Substring(1).ToLower();
        }

        /// <summary>
        /// The name with capital initials, cut to the given length.
        /// </summary>
        public static string formataNome(string nome, int tamanho)
        {
            nome = PrimeiraEmMaiusculo(nome?.Trim());
            return nome != null && nome.Length > tamanho ? nome.Substring(0, tamanho) : nome;
        }

        /// <summary>
        /// The phone's digits without the country code 55; empty when they are not a phone number
        /// (8 or 9 digits, or 10 or 11 with the area code).
        /// </summary>
        public static string arrumaTelefone(string telefone)
        {
            var numeros = GetOnlyNumbers(telefone) ?? "";
            if (numeros.StartsWith("55") && numeros.Length >= 12)
                numeros = numeros.Substring(2);
            return numeros.Length >= 8 && numeros.Length <= 11 ? numeros : "";
        }

        /// <summary>
        /// A plate of the old pattern (three letters and four digits) gets its dash; the Mercosur
        /// pattern is kept as typed, in upper case.
        /// </summary>
        public static string FormatarPlaca(string placa)
        {
            if (string.IsNullOrWhiteSpace(placa))
                return placa;
            var limpa = GetAlphanumeric(placa).ToUpper();
            return Regex.IsMatch(limpa, "^[A-Z]{3}[0-9]{4}$") ? limpa.Substring(0, 3) + "-" + limpa.Substring(3) : limpa;
        }

        /// <summary>
        /// A card or tag serial typed in the box: separators are taken out and the box shows the
        /// result; it must be hexadecimal.
        /// </summary>
        public static bool ValidarSerial(string serial, ref TextBox caixa)
        {
            var limpo = Regex.Replace(serial ?? "", @"[\s\-:]", "").ToUpper();
            if (caixa != null)
                caixa.Text = limpo;
            bool valido = limpo.Length > 0 && Regex.IsMatch(limpo, "^[0-9A-F]+$");
            if (!valido && caixa != null)
                caixa.Focus();
            return valido;
        }

        /// <summary>
        /// A click in a masked box puts the caret after what was typed, not where the mouse fell.
        /// </summary>
        public static void posicionarCursor<T>(ref T caixa, ref MouseButtonEventArgs e, string tipo) where T : TextBox
        {
            if (caixa == null)
                return;
            var texto = caixa.Text ?? "";
            int posicao = texto.Length;
            for (int i = 0; i < texto.Length; i++)
            {
                if (texto[i] == '_')
                {
                    posicao = i;
                    break;
                }
            }
            caixa.Focus();
            caixa.Select(posicao, 0);
            e.Handled = true;
        }

        /// <summary>
        /// The hex serial read with its bytes in reverse order, in decimal: "6EB27B" is read as
        /// 7B B2 6E and gives "8106606".
        /// </summary>
        public static string GetSerialDecimalDeHexInvertido(string serialHex)
        {
            if (string.IsNullOrWhiteSpace(serialHex))
                return serialHex;
            var hex = serialHex.Length % 2 == 1 ? "0" + serialHex : serialHex;
            var invertido = string.Concat(Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)).Reverse());
            return ulong.Parse(invertido, NumberStyles.HexNumber).ToString();
        }

        /// <summary>
        /// Logs a visitor whose last visit starts and ends at the same moment, with the caller's name.
        /// </summary>
        public static void LogVisitanteIfDataIgual(DateTime? dtIni, DateTime? dtFim, int visitanteIdLocal, int? visitanteId, string origem)
        {
            if (dtIni.HasValue && dtFim.HasValue && dtIni.Value == dtFim.Value)
            {
                LogManager.Add(null, LogTipo.Alerta, $"{origem} - visitante id_local {visitanteIdLocal}, id {visitanteId} com início e fim da última visita iguais: {dtIni.Value:s}");
            }
        }

        /// <summary>
        /// The condominium chosen in the combo box, or null when none is.
        /// </summary>
        public static int? GetCondominioSelecionado(Selector comboBox)
        {
            return int.TryParse(comboBox?.SelectedValue?.ToString(), out int condominio) ? condominio : (int?)null;
        }

        /// <summary>
        /// The innermost exception under ex, the one that started the chain; null when ex wraps none.
        /// </summary>
        public static Exception GetExceptionOriginal(Exception ex)
        {
            var original = ex?.InnerException;
            while (original?.InnerException != null)
                original = original.InnerException;
            return original;
        }

        /// <summary>
        /// The drive letter the program runs from.
        /// </summary>
        public static string ObterLetraDodiretorio()
        {
            return Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory)?.Substring(0, 1);
        }

        /// <summary>
        /// Lets the window draw pending changes before a long step on the UI thread.
        /// </summary>
        public static void AllowUIToUpdate()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// A module address given as a host name or URL instead of an IP.
        /// </summary>
        public static bool IsUri(string endereco)
        {
            if (string.IsNullOrWhiteSpace(endereco) || IPAddress.TryParse(endereco, out _))
                return false;
            return Uri.TryCreate(endereco, UriKind.Absolute, out _) || Uri.CheckHostName(endereco) == UriHostNameType.Dns;
        }

        /// <summary>
        /// The first IPv4 address of the host name or URL.
        /// </summary>
        public static string GetIPForUri(string endereco)
        {
            var host = Uri.TryCreate(endereco, UriKind.Absolute, out Uri uri) ? uri.Host : endereco;
            return Dns.GetHostAddresses(host).First(x => x.AddressFamily == AddressFamily.InterNetwork).ToString();
        }
    }
}
