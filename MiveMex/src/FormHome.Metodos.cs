using System.Windows.Forms;
using MiveMex.Enumeration;
using MiveMex.View;

namespace MiveMex
{
    public partial class FormHome : Form
    {
        public void SetDadosUsuario()
        {
            tsslUsuario.Text = GlobalVariables.PessoaLogada?.nome ?? "";
        }

        /// <summary>
        /// A fingerprint captured on a remote station completes the capture of the open device
        /// registration screen.
        /// </summary>
        public void BiometriaCapturada(long user_id, string image64)
        {
            if (formAtual is DispositivoCadastro dispositivoCadastro)
                dispositivoCadastro.FinalizarCapturaBiometria(user_id, image64);
        }

        /// <summary>
        /// A card that no device knows fills the open device registration screen.
        /// </summary>
        public void CartaoNaoIdentificado(TipoDispositivo tipo, string serial)
        {
            if (formAtual is DispositivoCadastro dispositivoCadastro)
                dispositivoCadastro.DispositivoNaoCadastrado(tipo, serial);
        }

        /// <summary>
        /// Reloads the list of the open screen after devices record new events.
        /// </summary>
        public void AtualizarEventos()
        {
            if (formAtual is ControleAcesso controleAcesso)
                controleAcesso.CarregarControleAcesso();
            else if (formAtual is VisitantesAgendados visitantesAgendados)
                visitantesAgendados.Carregar();
        }

        /// <summary>
        /// Opens the visitor registration of an access authorization sent by a station.
        /// </summary>
        public void AcessoAutorizacao(int? autorizacao_id_local, int? dispositivo_id_local, int? visitante_id_local)
        {
            new CadastroVisitante(autorizacao_id_local, dispositivo_id_local, visitante_id_local).Show();
        }
    }
}
