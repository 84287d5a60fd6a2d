/*
 * Pairs a Request with a single AutorizacaoAcesso, an array of them and an IcaModulo; nothing here
 * requires any of them to be set.
 */
namespace Integrador.Sincronismo.Models
{

    public class AutorizacaoAcessoPost
    {

        public Request request { get; set; }        

        public AutorizacaoAcesso autorizacaoAcesso { get; set; }

        public AutorizacaoAcesso[] autorizacoesAcessos { get; set; }

        public IcaModulo modulo { get; set; }
    }
}
