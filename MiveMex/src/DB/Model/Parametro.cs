/*
 * Key-value entity: each row pairs a string key chave with a string valor. The nested
 * ParametroChave constants give the key strings used to look rows up. Because chave is the primary
 * key, each key holds one value, and a second insert with the same key fails.
 */
namespace MiveMex.DB.Model
{
    public class Parametro
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string chave { get; set; }
        public string valor { get; set; }

        public Parametro() { }

        public Parametro(string chave, string valor)
        {
            this.chave = chave;
            this.valor = valor;
        }

        public static class ParametroChave
        {
            public const string ULTIMA_SINCRONIZACAO = "ultima_sincronizacao";
            public const string NOME_MAQUINA_SERVIDOR = "nome_maquina_servidor";
            public const string VERSAO_SERVIDOR = "versao_servidor";
            public const string VERSAO_ULTIMO_SINCRONISMO = "versao_ultimo_sincronismo";
            public const string QTD_DISPOSITIVOS_PRE_CADASTRADO = "qtd_dispositivos_pre_cadastrado";
            public const string MODULOS_ULTIMO_PRE_CADASTRO = "modulos_ultimo_pre_cadastro";
            public const string DT_ULTIMA_CONTAGEM_PRE_CADASTRO = "dt_ultima_contagem_pre_cadastro";
        }
    }
}
