/*
 * Entity for a receptor attached to a Modulo, with a type, number, name and active flag. Its key
 * receptor is supplied by the caller (DatabaseGenerated None), so inserting two Receptors with the
 * same value conflicts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Receptor
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public int receptor { get; set; }
        public int modulo_id { get; set; }

        /// <summary>
        /// Non-nullable foreign key, so every Receptor must reference an existing Modulo. The
        /// modulo_id column beside it is a plain int that is not tied to the navigation.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("modulo")]
        public int modulo_id_local { get; set; }

        public virtual Modulo modulo { set; get; }

        public String receptor_tipo { get; set; }
        public int receptor_numero { get; set; }
        public String nome { get; set; }
        public bool ativo { get; set; }

        public Receptor() { }

        /// <summary>
        /// Sets the caller-supplied key and both Modulo columns directly; the modulo navigation
        /// stays unset until EF loads it.
        /// </summary>
        public Receptor(int receptor, int modulo_id, int modulo_id_local, string receptor_tipo, int receptor_numero, string nome, bool ativo)
        {
            this.receptor = receptor;
            this.modulo_id = modulo_id;
            this.modulo_id_local = modulo_id_local;
            this.receptor_tipo = receptor_tipo;
            this.receptor_numero = receptor_numero;
            this.nome = nome;
            this.ativo = ativo;
        }
    }
}
