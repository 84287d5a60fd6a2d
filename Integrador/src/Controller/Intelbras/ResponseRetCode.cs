/*
 * Names return code 0 as SUCESSO and -1 as ERRO.
 */
namespace Integrador.Controller.Intelbras
{
    public enum ResponseRetCode
    {
        SUCESSO = 0,
        ERRO = -1,
    }
}
