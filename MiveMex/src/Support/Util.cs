using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace MiveMex
{
    /// <summary>
    /// Helpers shared by the forms, the device controllers and the hub: byte frames, JSON files,
    /// images, text and the thread-safe updates of Windows Forms controls.
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        /// Bytes from index inicio to index fim, both included: (frame, 62, 65) gives 4 bytes.
        /// </summary>
        public static byte[] GetSubArray(byte[] array, int inicio, int fim)
        {
            byte[] result = new byte[fim - inicio + 1];
            Array.Copy(array, inicio, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// The object stored in the JSON file, or the type's default when the file is missing.
        /// </summary>
        public static T ReadFromJsonFile<T>(string filePath)
        {
            if (!File.Exists(filePath))
                return default(T);
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath));
        }

        /// <summary>
        /// Writes the object as JSON, creating the folder; append adds to the end of the file.
        /// </summary>
        public static void WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            string pasta = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(pasta))
                Directory.CreateDirectory(pasta);
            string conteudo = JsonConvert.SerializeObject(objectToWrite);
            if (append)
                File.AppendAllText(filePath, conteudo);
            else
                File.WriteAllText(filePath, conteudo);
        }

        /// <summary>
        /// First IPv4 address of this machine, or an empty string when it has none or the host
        /// name does not resolve.
        /// </summary>
        public static string GetIPMachine()
        {
            try
            {
                var endereco = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                    .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                return endereco?.ToString() ?? "";
            }
            catch (SocketException)
            {
                return "";
            }
        }

        /// <summary>
        /// Removes accents and keeps plain ASCII, as printers and devices take it.
        /// </summary>
        public static string NormalizeString(string texto)
        {
            if (texto == null)
                return null;
            var sb = new StringBuilder();
            foreach (char c in texto.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string RemoverAcentos(string texto)
        {
            return NormalizeString(texto);
        }

        /// <summary>
        /// The file's bytes as base 64, or an empty string when the file is missing.
        /// </summary>
        public static string CreateString64(string caminho)
        {
            if (string.IsNullOrWhiteSpace(caminho) || !File.Exists(caminho))
                return "";
            return Convert.ToBase64String(File.ReadAllBytes(caminho));
        }

        /// <summary>
        /// An 8-bit grey image (one byte a pixel, row by row) as a bitmap.
        /// </summary>
        public static Bitmap ImageBufferToBitmap(byte[] buffer, uint width, uint height)
        {
            var bitmap = new Bitmap((int)width, (int)height, PixelFormat.Format8bppIndexed);
            ColorPalette paleta = bitmap.Palette;
            for (int i = 0; i < 256; i++)
                paleta.Entries[i] = Color.FromArgb(i, i, i);
            bitmap.Palette = paleta;
            BitmapData dados = bitmap.LockBits(new Rectangle(0, 0, (int)width, (int)height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            for (int linha = 0; linha < height; linha++)
                Marshal.Copy(buffer, linha * (int)width, dados.Scan0 + linha * dados.Stride, (int)width);
            bitmap.UnlockBits(dados);
            return bitmap;
        }

        /// <summary>
        /// The character a key gives ("5" for D5 or NumPad5), or an empty string.
        /// </summary>
        public static string KeyCodeToUnicode(Keys key)
        {
            if (key >= Keys.D0 && key <= Keys.D9)
                return ((char)('0' + (key - Keys.D0))).ToString();
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return ((char)('0' + (key - Keys.NumPad0))).ToString();
            if (key >= Keys.A && key <= Keys.Z)
                return ((char)('A' + (key - Keys.A))).ToString();
            return "";
        }

        /// <summary>
        /// Runs the action on the control's thread.
        /// </summary>
        public static void InvokeIfRequired(Control control, MethodInvoker action)
        {
            if (control != null && control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        public static void ToolStripStatusLabelText(ToolStripStatusLabel label, string texto)
        {
            InvokeIfRequired(label.GetCurrentParent(), () => label.Text = texto);
        }

        public static void ProgressBarSetValue(Control form, ProgressBar progressBar, int valor)
        {
            InvokeIfRequired(form, () => progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, valor)));
        }

        public static void setButtonText(Control form, Button botao, string texto)
        {
            InvokeIfRequired(form, () => botao.Text = texto);
        }

        public static void messageBox(Control form, string mensagem, string titulo)
        {
            InvokeIfRequired(form, () => MessageBox.Show(form, mensagem, titulo));
        }

        public static void showNotification(NotifyIcon notifyIcon, string titulo, string texto)
        {
            notifyIcon.BalloonTipTitle = titulo;
            notifyIcon.BalloonTipText = texto;
            notifyIcon.ShowBalloonTip(3000);
        }
    }
}
