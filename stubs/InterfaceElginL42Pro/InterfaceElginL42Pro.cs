// Stand-in for the Elgin label printer library (E1_Etiqueta01.dll, 32- and 64-bit entry points) that the
// Integrador calls through InterfaceElginL42Pro. The library drives a printer on USB, a serial port or the
// network; no printer and no such library exist on this machine. The label building calls (Limpa, Set*,
// Gerar*) keep the label in memory and answer 0 (success); the calls that need the printer (Status, Imprime,
// Feed, Reset) answer that none was reached: Status a null pointer, the others SEM_IMPRESSORA.
// Only the members that ImpressoraElginL42ProController uses.
using System;
using System.Collections.Generic;

namespace Integrador.Controller.Impressora
{
    public static class InterfaceElginL42Pro
    {
        public const int SUCESSO = 0;
        public const int SEM_IMPRESSORA = -5;

        private static readonly List<string> etiqueta = new List<string>();

        public static void CarregarBiblioteca() { }

        public static IntPtr GetVersaoDLL_32() { return IntPtr.Zero; }
        public static IntPtr GetVersaoDLL_64() { return IntPtr.Zero; }

        public static IntPtr Status_32(int tipo, string modelo, string conexao, int param) { return IntPtr.Zero; }
        public static IntPtr Status_64(int tipo, string modelo, string conexao, int param) { return IntPtr.Zero; }

        public static int Limpa_32(int manterPropriedades) { return Limpa(); }
        public static int Limpa_64(int manterPropriedades) { return Limpa(); }

        public static int SetMedidas_32(int medida) { return Guardar("medidas " + medida); }
        public static int SetMedidas_64(int medida) { return Guardar("medidas " + medida); }
        public static int SetLength_32(int comprimento) { return Guardar("length " + comprimento); }
        public static int SetLength_64(int comprimento) { return Guardar("length " + comprimento); }
        public static int SetOffsetColuna_32(int offset) { return Guardar("offsetColuna " + offset); }
        public static int SetOffsetColuna_64(int offset) { return Guardar("offsetColuna " + offset); }
        public static int SetOffsetLinha_32(int offset) { return Guardar("offsetLinha " + offset); }
        public static int SetOffsetLinha_64(int offset) { return Guardar("offsetLinha " + offset); }
        public static int SetCalor_32(int calor) { return Guardar("calor " + calor); }
        public static int SetCalor_64(int calor) { return Guardar("calor " + calor); }
        public static int SetVelImpressao_32(int velocidade) { return Guardar("velocidade " + velocidade); }
        public static int SetVelImpressao_64(int velocidade) { return Guardar("velocidade " + velocidade); }
        public static int SetQtde_32(int quantidade) { return Guardar("qtde " + quantidade); }
        public static int SetQtde_64(int quantidade) { return Guardar("qtde " + quantidade); }

        /// <summary>
        /// Rotation, font and the two size multipliers are dropped here, so the stored entry holds
        /// only position and text, while the Elgin library uses them to lay out the text on the
        /// label.
        /// </summary>
        public static int GerarTexto_32(int rotacao, int fonte, int multH, int multV, int coordY, int coordX, string texto) { return Guardar($"texto {coordX},{coordY} {texto}"); }
        public static int GerarTexto_64(int rotacao, int fonte, int multH, int multV, int coordY, int coordX, string texto) { return Guardar($"texto {coordX},{coordY} {texto}"); }
        public static int GerarQRCodeAuto_32(int rotacao, int mult, int coordY, int coordX, string dados) { return Guardar($"qrcode {coordX},{coordY} {dados}"); }
        public static int GerarQRCodeAuto_64(int rotacao, int mult, int coordY, int coordX, string dados) { return Guardar($"qrcode {coordX},{coordY} {dados}"); }
        public static int GerarLinha_32(int coordY, int coordX, int comprimento, int altura) { return Guardar($"linha {coordX},{coordY} {comprimento}x{altura}"); }
        public static int GerarLinha_64(int coordY, int coordX, int comprimento, int altura) { return Guardar($"linha {coordX},{coordY} {comprimento}x{altura}"); }

        public static int Imprime_32(int tipo, string modelo, string conexao, int param) { return SEM_IMPRESSORA; }
        public static int Imprime_64(int tipo, string modelo, string conexao, int param) { return SEM_IMPRESSORA; }
        public static int Feed_32(int tipo, string modelo, string conexao, int param) { return SEM_IMPRESSORA; }
        public static int Feed_64(int tipo, string modelo, string conexao, int param) { return SEM_IMPRESSORA; }
        public static int Reset_32(int tipo, string modelo, string conexao, int param) { return SEM_IMPRESSORA; }
        public static int Reset_64(int tipo, string modelo, string conexao, int param) { return SEM_IMPRESSORA; }

        private static int Limpa()
        {
            lock (etiqueta) etiqueta.Clear();
            return SUCESSO;
        }

        private static int Guardar(string comando)
        {
            lock (etiqueta) etiqueta.Add(comando);
            return SUCESSO;
        }
    }
}
