using System;
using System.IO;

namespace MiveMex
{
    public static partial class Util
    {
        /// <summary>
        /// Saves a photo sent as base 64 under its file name in the photo folder.
        /// </summary>
        public static void SalvarImagemString64(string nome, string imagemString64)
        {
            if (string.IsNullOrWhiteSpace(nome) || string.IsNullOrWhiteSpace(imagemString64))
                return;
            Directory.CreateDirectory(GlobalVariables.FOTO_PATH);
            File.WriteAllBytes(Path.Combine(GlobalVariables.FOTO_PATH, Path.GetFileName(nome)), Convert.FromBase64String(imagemString64));
        }
    }
}
