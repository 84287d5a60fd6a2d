/*
 * Data holder for a virtual button. It holds ids for the button, its saida and condominio, a nome
 * and a tempo_acionamento, plus nullable flags that may be absent.
 */
namespace Integrador.Sincronismo.Models
{
    public class BotaoVirtual
    {
        public int ica_botao { get; set; }

        public string nome { get; set; }

        public int saida { get; set; }

        public int tempo_acionamento { get; set; }

        public bool? ativo { get; set; }

        public int condominio_id { get; set; }

        public bool? identifica_acionamento { get; set; }

        public bool? encomenda_publica { get; set; }

        public int? modulo_camera_id { get; set; }
    }
}
