using System;
using System.Diagnostics;
using MiveMex.Controls;
using MiveMex.Enumeration;
using Xunit;
using IntegradorGlobal = Integrador.GlobalVariables;

namespace Security.Tests.Forms
{
    /// <summary>
    /// O Windows Forms do Mono precisa de um servidor X: sem DISPLAY (o CI roda o dotnet test como está),
    /// um Xvfb é aberto para o processo dos testes; ele se fecha 10 s depois que o último cliente (este
    /// processo) sai.
    /// </summary>
    internal static class ServidorX
    {
        private static readonly object trava = new object();

        public static void Garantir()
        {
            lock (trava)
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                    return;
                var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -terminate 10") { UseShellExecute = false, RedirectStandardOutput = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            }
        }
    }

    [Collection("Banco de dados")]
    public class DispositivoControlTests
    {
        // Uma digital de número digitado no cadastro de morador (DispositivoCadastro), num grupo Control iD
        // de condomínio com cartões do condomínio: o controle dá o serial Wiegand e o número do cartão que a
        // tela grava, convertidos como no cadastro WPF.
        [Fact]
        public void BiometriaDigitadaDaSerialWiegandENumeroDoCartao()
        {
            ServidorX.Garantir();
            var anterior = (IntegradorGlobal.CARTAO_TIPO, IntegradorGlobal.CADASTRADORA_LINEAR, IntegradorGlobal.FACILITY_CODE);
            (IntegradorGlobal.CARTAO_TIPO, IntegradorGlobal.CADASTRADORA_LINEAR, IntegradorGlobal.FACILITY_CODE) = (CartaoTipo.Condominio, false, "0");
            try
            {
                var controle = new DispositivoControl { CarregarTodosTiposDispositivo = true };
                controle.EquipamentoFabricante = EquipamentoFabricante.CONTROL_ID;
                controle.CadastradoraFabricante = EquipamentoFabricante.CONTROL_ID;
                controle.TipoDispositivo = TipoDispositivo.BIOMETRIA;
                controle.Serial = controle.SerialExibicao = "12345678";

                // 12345678 = 0xBC614E: facility 188, número 24910
                Assert.Equal(("18824910", "12345678"), (controle.SerialWiegand, controle.CartaoNumero));
            }
            finally
            {
                (IntegradorGlobal.CARTAO_TIPO, IntegradorGlobal.CADASTRADORA_LINEAR, IntegradorGlobal.FACILITY_CODE) = anterior;
            }
        }
    }
}
