/*
 * Flat event record with no constructor and no navigation properties. Each reference to a device,
 * receiver, resident, visitor, authorization or occurrence is a nullable plain id, often paired
 * with an *_id_local copy. None of them is declared as a foreign key, so the database enforces no
 * link between an event and those rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Evento
    {
        /// <summary>
        /// Generated int key, assigned by the database on insert.
        /// </summary>
        [Key]
        public int id_local { get; set; }
        public int? evento { get; set; }
        public long? id_equipamento { get; set; }
        public string chave { get; set; }
        public int? tipo { get; set; }
        public int? dispositivo_tipo { get; set; }
        public string serial { get; set; }
        public int? modulo { get; set; }
        public int? receptor { get; set; }
        public string receptor_tipo { get; set; }
        public int? saida { get; set; }
        /// <summary>
        /// Non-unique index on the event date, which serves lookups and ordering by time.
        /// </summary>
        [Index]
        public DateTime data { get; set; }
        public int? dispositivo_id { get; set; }
        public int? dispositivo_id_local { get; set; }
        public int? receptor_id { get; set; }
        public int? receptor_saida_id { get; set; }
        public int? morador_id { get; set; }
        public int? morador_id_local { get; set; }
        public int? visitante_id { get; set; }
        public int? visitante_id_local { get; set; }
        public int? autorizacao_acesso_id { get; set; }
        public int? autorizacao_acesso_id_local { get; set; }
        /// <summary>
        /// Non-nullable flag, false on a new instance until set.
        /// </summary>
        public bool sincronizado { get; set; }
        public bool tempo_real { get; set; }
        public int? ocorrencia_id { get; set; }
        public int? ocorrencia_id_local { get; set; }
        public int? morador_acionador_id { get; set; }
        public int? morador_acionador_id_local { get; set; }
        public bool ? emprestimo { get; set; }
    }
}
