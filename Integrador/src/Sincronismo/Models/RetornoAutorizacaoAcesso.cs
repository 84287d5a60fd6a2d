/*
 * Return shape that holds a visitante_autorizacao id and an array of AutorizacoesIds, each pairing
 * an id_integrador with an id_web.
 */
namespace Integrador.Sincronismo.Models
{
    public class RetornoAutorizacaoAcesso
    {
        public int visitante_autorizacao { get; set; }
        public AutorizacoesIds[] AutorizacaoAcessoIds { get; set; }
    }

    public class AutorizacoesIds
    {
        public int id_integrador { get; set; }
        public int id_web { get; set; }
    }
}
