// Stand-in for the Epson receipt printer library (InterfaceEpsonNF.dll, 32- and 64-bit entry points) that
// ImpressoraEpsonController calls. The library opens the printer's port and prints on it; no such printer or
// library exists on this machine, so opening the port fails (0; the library answers 1 on success) and every
// printing call answers 0. Only the members that the controller uses.
namespace Integrador.Controller.Impressora
{
    public static class InterfaceEpsonNF
    {
        private const int FALHA = 0;

        public static int IniciaPorta_32(string porta) { return FALHA; }
        public static int IniciaPorta_64(string porta) { return FALHA; }
        public static int FechaPorta_32() { return FALHA; }
        public static int FechaPorta_64() { return FALHA; }
        public static int Le_Status_32() { return FALHA; }
        public static int Le_Status_64() { return FALHA; }
        public static int ImprimeTexto_32(string texto) { return FALHA; }
        public static int ImprimeTexto_64(string texto) { return FALHA; }
        public static int ImprimeTextoTag_32(string texto) { return FALHA; }
        public static int ImprimeTextoTag_64(string texto) { return FALHA; }
        public static int FormataTX_32(string texto, int fonte, int italico, int sublinhado, int expandido, int enfatizado) { return FALHA; }
        public static int FormataTX_64(string texto, int fonte, int italico, int sublinhado, int expandido, int enfatizado) { return FALHA; }
        public static int AcionaGuilhotina_32(int tipo) { return FALHA; }
        public static int AcionaGuilhotina_64(int tipo) { return FALHA; }
        public static int ImprimeBmpEspecial_32(string caminho, int x, int y, int angulo) { return FALHA; }
        public static int ImprimeBmpEspecial_64(string caminho, int x, int y, int angulo) { return FALHA; }
        public static int ImprimeCodigoQRCODE_32(int restauracao, int modulo, int tipo, int versao, int modo, string dados) { return FALHA; }
        public static int ImprimeCodigoQRCODE_64(int restauracao, int modulo, int tipo, int versao, int modo, string dados) { return FALHA; }
    }
}
