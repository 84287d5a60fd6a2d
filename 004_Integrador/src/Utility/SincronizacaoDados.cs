using System;

namespace Integrador.Utility
{
    public static partial class SincronizacaoDados
    {
        private const string ACCOUNT_ID = "YOUR_ACCOUNT_ID";
        private const string ACCESS_KEY_ID = "YOUR_ACCESS_KEY_ID";
        private const string SECRET_ACCESS_KEY = "YOUR_SECRET_ACCESS_KEY";
        private const string BUCKET_NAME = "arquivos";
        /// <summary>
        /// Stays DateTime.MinValue until a token time is first assigned.
        /// </summary>
        private static DateTime dtToken;
    }
}
