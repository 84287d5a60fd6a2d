/*
 * Writes a list of objects to a CSV file the user picks in a save dialog, showing a message box
 * for an empty list, for success and for errors. Simple values become a single Value column; other
 * types get one semicolon-separated column per public readable property, every field in quotes.
 * SetCellValue maps values to NPOI cells, storing numbers as double and dates and booleans as
 * text.
 */
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace Integrador.Controller
{
    public static class RelattorioController
    {
        /// <summary>
        /// Returns true only after the file is fully written. An empty list or a cancelled dialog
        /// returns false, and an exception returns false after being logged and shown.
        /// </summary>
        public static bool ExportListToCsv<T>(List<T> items, string suggestedFileName = null)
        {
            if (items == null || items.Count == 0)
            {
                MessageBoxPersonalizada.Show(
                    Application.Current?.MainWindow,
                    "A lista está vazia.",
                    "Exportar CSV",
                    "info",
                    "OK"
                );
                return false;
            }

            try
            {
                var sfd = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = string.IsNullOrWhiteSpace(suggestedFileName)
                               ? "relatorio.csv"
                               : suggestedFileName,
                    DefaultExt = ".csv",
                    Filter = "CSV (*.csv)|*.csv"
                };

                if (sfd.ShowDialog() != true)
                    return false;

                var type = typeof(T);

                // Simple types are written whole, one per line; everything else is split into
                // property columns.
                bool isSimple =
                    type.IsPrimitive ||
                    type == typeof(string) ||
                    type == typeof(decimal) ||
                    type == typeof(DateTime);

                PropertyInfo[] properties = isSimple
                    ? null
                    : type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanRead)
                        .ToArray();

                using (var sw = new StreamWriter(sfd.FileName, false, Encoding.UTF8))
                {
                    if (isSimple)
                    {
                        sw.WriteLine("Value");
                        foreach (var item in items)
                        {
                            sw.WriteLine(EscapeCsv(item));
                        }
                    }
                    else
                    {
                        sw.WriteLine(string.Join(";",
                            properties.Select(p => EscapeCsv(Integrador.Utility.Util.PrimeiraEmMaiusculo(p.Name.Replace("_", " "))))));

                        foreach (var item in items)
                        {
                            var row = properties
                                .Select(p =>
                                {
                                    object val = null;
                                    // A property that throws, including an indexer read without
                                    // arguments, yields an empty field rather than aborting the
                                    // export.
                                    try { val = p.GetValue(item); } catch { /* ignora erro */ }
                                    return EscapeCsv(val);
                                });

                            sw.WriteLine(string.Join(";", row));
                        }
                    }
                }

                MessageBoxPersonalizada.Show(
                    Application.Current?.MainWindow,
                    $"Arquivo salvo com sucesso.",
                    "Sucesso",
                    "info",
                    "OK"
                );

                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    // A failing log call is ignored so the error message box is still shown.
                    LogManager.Add(null, MiveMex.Enumeration.LogTipo.ERRO, "Erro exportando relatório CSV: " + ex.Message + " ----- " + ex.StackTrace);
                }
                catch { }
                MessageBoxPersonalizada.Show(
                    Application.Current?.MainWindow,
                    $"Erro ao salvar o arquivo: {ex.Message}",
                    "Erro ao salvar",
                    "error",
                    "OK"
                );

                return false;
            }
        }
        /// <summary>
        /// Null becomes an unquoted empty field. Other values are converted with Convert.ToString,
        /// their quotes doubled and the whole value wrapped in quotes, so ab"c becomes "ab""c" and
        /// semicolons inside a value do not split columns.
        /// </summary>
        private static string EscapeCsv(object value)
        {
            if (value == null)
                return "";

            string s = Convert.ToString(value);

            s = s.Replace("\"", "\"\"");

            return $"\"{s}\"";
        }

        /// <summary>
        /// Null becomes an empty string cell. int, long, float and decimal are stored as double
        /// numeric cells, while DateTime and bool are stored as text, DateTime in a fixed invariant
        /// pattern. Any other type falls back to ToString.
        /// </summary>
        private static void SetCellValue(ICell cell, object value)
        {
            if (value == null)
            {
                cell.SetCellValue(string.Empty);
                return;
            }

            switch (value)
            {
                case string s:
                    cell.SetCellValue(s);
                    break;

                case DateTime dt:
                    cell.SetCellValue(dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                    break;

                case bool b:
                    cell.SetCellValue(b ? "TRUE" : "FALSE");
                    break;

                case int i:
                    cell.SetCellValue((double)i);
                    break;

                case long l:
                    cell.SetCellValue((double)l);
                    break;

                case float f:
                    cell.SetCellValue((double)f);
                    break;

                case double d:
                    cell.SetCellValue(d);
                    break;

                case decimal dec:
                    cell.SetCellValue((double)dec);
                    break;

                default:
                    cell.SetCellValue(value.ToString());
                    break;
            }
        }
    }
}
