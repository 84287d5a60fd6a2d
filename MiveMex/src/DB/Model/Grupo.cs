/*
 * Group definition for a condominium. It carries a receiver type, manufacturer codes for equipment
 * and for the registering device, visitor and anti-passback settings, and flags for active state
 * and relay activation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Grupo
    {
        /// <summary>
        /// The database does not generate this key; the caller supplies it, as the constructor
        /// does.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int grupo { get; set; }
        public int condominio_id { get; set; }
        public string receptor_tipo { get; set; }
        public string nome { get; set; }
        public int equipamento_fabricante { get; set; }
        public int cadastradora_fabricante { get; set; }
        public bool visitante { get; set; }
        /// <summary>
        /// Stored as a short code, and its values are not checked here.
        /// </summary>
        public short antipassback { get; set; }
        /// <summary>
        /// Nullable and independent of antipassback; nothing in this class ties the two together.
        /// </summary>
        public double? tempo_antipassback { get; set; }
        public bool baixa_cofre { get; set; }
        public bool ativo { get; set; }
        /// <summary>
        /// Free-text identifier with no uniqueness constraint declared.
        /// </summary>
        public string identificador { get; set; }
        public bool aciona_rele { get; set; }

        public Grupo()
        {
        }

        public Grupo(int grupo, int condominio_id, string receptor_tipo, string nome, int equipamento_fabricante, int cadastradora_fabricante, bool visitante, short antipassback, double? tempo_antipassback, bool baixa_cofre, bool ativo, string identificador, bool aciona_rele)
        {
            this.grupo = grupo;
            this.condominio_id = condominio_id;
            this.receptor_tipo = receptor_tipo;
            this.nome = nome;
            this.equipamento_fabricante = equipamento_fabricante;
            this.cadastradora_fabricante = cadastradora_fabricante;
            this.visitante = visitante;
            this.antipassback = antipassback;
            this.tempo_antipassback = tempo_antipassback;
            this.baixa_cofre = baixa_cofre;
            this.ativo = ativo;
            this.identificador = identificador;
            this.aciona_rele = aciona_rele;
        }
    }
}
