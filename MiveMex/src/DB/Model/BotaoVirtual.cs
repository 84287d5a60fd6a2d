/*
 * Maps each BotaoVirtual row as an entity keyed by a caller-supplied botao number. Every row must
 * point at one ReceptorSaida through receptor_saida_id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class BotaoVirtual {

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int botao { get; set; }

        public string nome { get; set; }

        /// <summary>
        /// receptor_saida_id is a non-nullable int, so the relationship is required, and saving a
        /// value that matches no ReceptorSaida breaks the foreign key.
        /// </summary>
        [ForeignKey("receptor_saida")]
        public int receptor_saida_id { get; set; }

        public virtual ReceptorSaida receptor_saida { get; set; }

        public int tempo_acionamento { get; set; }

        public bool ativo { get; set; }

        public int condominio_id { get; set; }

        public bool? identifica_acionamento { get; set; }

        public bool encomenda_publica { get; set; }

        public int? modulo_camera_id { get; set; }

        public BotaoVirtual() {
        }

        /// <summary>
        /// encomenda_publica comes in as a nullable bool but is stored in a non-nullable one: a
        /// null argument becomes false through ??, while identifica_acionamento is copied as given,
        /// null included.
        /// </summary>
        public BotaoVirtual(int botao, string nome, int receptor_saida_id, int tempo_acionamento, bool ativo, int condominio_id, bool? identifica_acionamento, bool? encomenda_publica, int? modulo_camera_id)
        {
            this.botao = botao;
            this.nome = nome;
            this.receptor_saida_id = receptor_saida_id;
            this.tempo_acionamento = tempo_acionamento;
            this.ativo = ativo;
            this.condominio_id = condominio_id;
            this.identifica_acionamento = identifica_acionamento;
            this.encomenda_publica = encomenda_publica ?? false;
            this.modulo_camera_id = modulo_camera_id;
        }
    }
}
