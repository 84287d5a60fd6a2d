/*
 * Log entry recording an optional module type, an ip and port, an optional module status, a log
 * type code, a description and a timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MiveMex.Enumeration;

namespace MiveMex.DB.Model
{
    public class Log
    {
        [Key]
        public int id_local { get; set; }
        /// <summary>
        /// Optional foreign key, so a log entry may have no ModuloTipo.
        /// </summary>
        [ForeignKey("modulo_tipo")]
        public int? modulo_tipo_id { get; set; }
        public virtual ModuloTipo modulo_tipo { get; set; }
        public string ip { get; set; }
        /// <summary>
        /// Kept as a string here, unlike the int porta on Modulo.
        /// </summary>
        public string porta { get; set; }
        /// <summary>
        /// Nullable enum from MiveMex.Enumeration, which Entity Framework stores as its underlying
        /// integer.
        /// </summary>
        public ModuloStatus? status { get; set; }
        public int log_tipo { get; set; }
        public string descricao { get; set; }
        public DateTime data { get; set; }
        public Log()
        {
        }

        public Log(int? modulo_tipo_id, string ip, string porta, ModuloStatus? status, int log_tipo, string descricao, DateTime data)
        {
            this.modulo_tipo_id = modulo_tipo_id;
            this.ip = ip;
            this.porta = porta;
            this.status = status;
            this.log_tipo = log_tipo;
            this.descricao = descricao;
            this.data = data;
        }
    }
}
