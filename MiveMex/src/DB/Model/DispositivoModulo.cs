/*
 * Entity Framework row that links a Dispositivo to a Modulo and tracks saving it there. It stores
 * a saved flag and date, an attempt counter, a status code, the last operation text, an error id
 * and message, and a sync flag. Each linked entity is referenced twice. One reference is a plain
 * nullable id with no relation. The other is a required *_id_local foreign key to the local row
 * behind the virtual navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class DispositivoModulo
    {
        /// <summary>
        /// An int [Key] is database-generated by convention. Neither constructor sets it, so it
        /// reads 0 until the row is inserted.
        /// </summary>
        [Key]
        public int id_local { get; set; }
        /// <summary>
        /// Unique index, so saving a second row with the same value is rejected by the database.
        /// The full constructor takes a non-nullable int, so rows built through it always carry a
        /// value here.
        /// </summary>
        [Index(IsUnique = true)]
        public int? dispositivo_modulo { get; set; }
        public int? dispositivo_id { get; set; }
        /// <summary>
        /// Non-nullable foreign key, so every row must point at an existing Dispositivo. The
        /// dispositivo_id above it carries no relation.
        /// </summary>
        [ForeignKey("dispositivo")]
        public int dispositivo_id_local { get; set; }
        public virtual Dispositivo dispositivo { get; set; }
        public int modulo_id { get; set; }
        /// <summary>
        /// Also required, while modulo_id above is a plain int with no foreign key.
        /// </summary>
        [ForeignKey("modulo")]
        public int modulo_id_local { get; set; }
        public virtual Modulo modulo { get; set; }
        public int? equipamento_dispositivo_id { get; set; }
        public bool salvo_modulo { get; set; }
        public int numero_tentativas { get; set; }
        public int status { get; set; }
        public string ultima_operacao { get; set; }
        public DateTime? dt_salvo_modulo { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        public bool sincronizado { get; set; }
        public int? pessoa { get; set; }
        public int? erro_id { get; set; }
        public string erro_mensagem { get; set; }
        /// <summary>
        /// Defaults to false on rows made with the parameterless constructor; the full constructor
        /// overwrites it with its argument.
        /// </summary>
        public bool extra { get; set; } = false;

        /// <summary>
        /// Parameterless constructor that Entity Framework uses when materializing rows.
        /// </summary>
        public DispositivoModulo()
        {

        }

        public DispositivoModulo(int dispositivo_modulo, int? dispositivo_id, int dispositivo_id_local, int modulo_id, int modulo_id_local, int? equipamento_dispositivo_id, bool salvo_modulo, int numero_tentativas, int status, string ultima_operacao, DateTime? dt_salvo_modulo, DateTime dt_insert, DateTime? dt_update, bool sincronizado, int? pessoa, int? erro_id, string erro_mensagem, bool extra)
        {
            this.dispositivo_modulo = dispositivo_modulo;
            this.dispositivo_id = dispositivo_id;
            this.dispositivo_id_local = dispositivo_id_local;
            this.modulo_id = modulo_id;
            this.modulo_id_local = modulo_id_local;
            this.equipamento_dispositivo_id = equipamento_dispositivo_id;
            this.salvo_modulo = salvo_modulo;
            this.numero_tentativas = numero_tentativas;
            this.status = status;
            this.ultima_operacao = ultima_operacao;
            this.dt_salvo_modulo = dt_salvo_modulo;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.pessoa = pessoa;
            this.erro_id = erro_id;
            this.erro_mensagem = erro_mensagem;
            this.extra = extra;
        }
    }
}
