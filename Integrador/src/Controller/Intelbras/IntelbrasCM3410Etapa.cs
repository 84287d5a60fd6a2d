/*
 * Enumerates enrollment stages numbered 0 to 7 in declared order, ending with Concluido and Falha.
 */
namespace Integrador.Controller.Intelbras
{
    public enum IntelbrasCM3410Etapa
    {
        Iniciando,
        AguardandoDedo,
        ImagemCapturada,
        CaracteristicasGeradas,
        AguardandoRetiradaDedo,
        RealizandoMerge,
        Concluido,
        Falha
    }
}
