/*
 * Declares void delegate types whose arguments are database model objects, integer ids, strings, a
 * Bitmap with an index, or nothing at all.
 */
using MiveMex.DB.Model;
using System.Drawing;

namespace Integrador
{
    /// <summary>
    /// The optional parameter defaults to null, so invoking without an argument passes null and
    /// every handler must accept that.
    /// </summary>
    public delegate void RetornoSelection(ControleBusca.ItenBusca itemSelecionado = null);
    public delegate void VisitanteCadastrado();
    public delegate void VisitaFilaAtualizada();
    public delegate void BiometriaCapturada(Bitmap digitalFoto, int numBiometria);
    public delegate void DispositivoCadastrado(Dispositivo dispositivo);
    public delegate void ModuloCadastrado(Modulo modulo);
    public delegate void MoradorCadastrado(Morador morador);
    /// <summary>
    /// The nullable id also defaults to null, which lets callers invoke the delegate without giving
    /// any id.
    /// </summary>
    public delegate void RetornoPesquisaFacial(int? visitanteIdLocal = null);
    public delegate void FotoCapturada(string caminhoFoto);
    public delegate void AtribuiContato(string pessoaNome);
    public delegate void Imprimir(int dispIdLocal, int moduloId);
    public delegate void ExibirCredencial(int dispositivoId, int moradorId);
    public delegate void ExcluirCredencial(int dispositivoId);
    public delegate void EditarCredencial(int dispositivoId, int moradorId);
    public delegate void CancelarImpressao();
    public delegate void StatusCredencial(int dispositivoId);
}
