/*
 * Entity Framework entity for an ocorrencia row, linking a Visitante, Unidade, Morador, Condominio
 * and Dispositivo to arrival and exit times plus several flags. The store generates the local key
 * id_local, while ocorrencia is a separate nullable number under a unique index. Visitante,
 * Morador and Dispositivo each appear as a plain _id column next to an _id_local column. Only the
 * _id_local column is bound to the navigation property, so EF fills and checks that one and keeps
 * the plain one as ordinary data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Ocorrencia
    {
        /// <summary>
        /// An int key with no DatabaseGenerated attribute follows EF's convention of a
        /// store-generated identity. The constructor therefore leaves it at 0, and the real value
        /// appears after SaveChanges.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public int id_local { get; set; }
        /// <summary>
        /// Nullable so a row can exist before this number is known. The unique index rejects a
        /// second row carrying the same non-null value.
        /// </summary>
        [Index(IsUnique = true)]
        public int? ocorrencia { get; set; }
        public int? visitante_id { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("visitante")]
        public int? visitante_id_local { get; set; }

        /// <summary>
        /// Virtual so EF can substitute a lazy-loading proxy when proxies are enabled. On a freshly
        /// constructed object it stays null until it is loaded or assigned.
        /// </summary>
        public virtual Visitante visitante { get; set; }

        /// <summary>
        /// Unlike visitante, unidade and condominio have no _local pair: this single column is
        /// itself the foreign key.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("unidade")]
        public int? unidade_id { get; set; }

        public virtual Unidade unidade { get; set; }

        public int? morador_id { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("morador")]
        public int? morador_id_local { get; set; }

        public virtual Morador morador { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("condominio")]
        public int? condominio_id { get; set; }

        public virtual Condominio condominio { get; set; }

        public int? dispositivo_id { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("dispositivo")]
        public int? dispositivo_id_local { get; set; }

        public virtual Dispositivo dispositivo { get; set; }

        public int? area_id { get; set; }
        public DateTime? dt_chegada { get; set; }
        public DateTime? dt_saida { get; set; }
        public Boolean finalizada { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        public Boolean sincronizado { get; set; }
        public int? pessoa { get; set; }
        public int? pessoa_finalizacao { get; set; }
        public String identificador { get; set; }
        public String autorizado_por { get; set; }
        public Boolean notificar { get; set; }
        public int? condominio_origem { get; set; }

        public Ocorrencia() { }

        /// <summary>
        /// Copies every argument to the property of the same name. id_local and the navigation
        /// properties are left unset, so the row gets its key from the store on insert.
        /// </summary>
        public Ocorrencia(int? ocorrencia, int? visitante_id, int? visitante_id_local, int? unidade_id, int? morador_id, int? morador_id_local, int? condominio_id, int? dispositivo_id, int? dispositivo_id_local, int? area_id, DateTime? dt_chegada, DateTime? dt_saida, bool finalizada, DateTime dt_insert, DateTime? dt_update, bool sincronizado, int? pessoa, int? pessoa_finalizacao, string identificador, string autorizado_por, bool notificar, int? condominio_origem)
        {
            this.ocorrencia = ocorrencia;
            this.visitante_id = visitante_id;
            this.visitante_id_local = visitante_id_local;
            this.unidade_id = unidade_id;
            this.morador_id = morador_id;
            this.morador_id_local = morador_id_local;
            this.condominio_id = condominio_id;
            this.dispositivo_id = dispositivo_id;
            this.dispositivo_id_local = dispositivo_id_local;
            this.area_id = area_id;
            this.dt_chegada = dt_chegada;
            this.dt_saida = dt_saida;
            this.finalizada = finalizada;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.pessoa = pessoa;
            this.pessoa_finalizacao = pessoa_finalizacao;
            this.identificador = identificador;
            this.autorizado_por = autorizado_por;
            this.notificar = notificar;
            this.condominio_origem = condominio_origem;
        }
    }
}
