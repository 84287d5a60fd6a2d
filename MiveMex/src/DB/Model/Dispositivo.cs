/*
 * Maps each Dispositivo row as an entity with a database-generated id_local. Each row is unique
 * per pair of tipo_id and serial, must link to one DispositivoTipo, and may link to Morador,
 * Unidade, Visitante, AutorizacaoAcesso, ModuloTipo and Grupo. Several links come in pairs: the
 * *_id_local column carries the mapped foreign key, and the matching *_id column is a plain value.
 * The full constructor fills every column except id_local and leaves the navigation properties
 * null, so Entity Framework resolves them from the keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Dispositivo
    {
        [Key]
        public int id_local { get; set; }

        /// <summary>
        /// dispositivo is nullable and has no index, so several rows may hold null or share a
        /// value.
        /// </summary>
        public int? dispositivo { get; set; }

        public int condominio_id { get; set; }

        public int? morador_id { get; set; }

        /// <summary>
        /// morador_id_local is the key behind the morador navigation; morador_id above is stored
        /// alongside it with no relationship.
        /// </summary>
        [ForeignKey("morador")]
        public int? morador_id_local { get; set; }
        public virtual Morador morador { get; set; }

        [ForeignKey("unidade")]
        public int? unidade_id { get; set; }

        public virtual Unidade unidade { get; set; }

        public int? visitante_id { get; set; }

        /// <summary>
        /// visitante_id_local backs the visitante navigation, and visitante_id is only a stored
        /// value.
        /// </summary>
        [ForeignKey("visitante")]
        public int? visitante_id_local { get; set; }
        public virtual Visitante visitante { get; set; }

        public int? autorizacao_acesso_id { get; set; }

        /// <summary>
        /// autorizacao_acesso_id_local points at the id_local key of AutorizacaoAcesso, not at its
        /// autorizacao_acesso number.
        /// </summary>
        [ForeignKey("autorizacao_acesso")]
        public int? autorizacao_acesso_id_local { get; set; }
        public virtual AutorizacaoAcesso autorizacao_acesso { get; set; }

        public long? device_id { get; set; }

        public DateTime? dt_inicio { get; set; }

        public DateTime? dt_fim { get; set; }

        /// <summary>
        /// IX_tipo_serial is a composite unique index with tipo_id as column 1 and serial as column
        /// 2. For example, tipo_id 1 with serial X and tipo_id 2 with serial X can coexist, but a
        /// second row with tipo_id 1 and serial X fails on save.
        /// </summary>
        [Index("IX_tipo_serial", 1, IsUnique = true)]
        [ForeignKey("tipo")]
        public int tipo_id { get; set; }
        public virtual DispositivoTipo tipo { get; set; }

        [Index("IX_tipo_serial", 2, IsUnique = true)]
        public string serial { get; set; }

        public string contador { get; set; }

        /// <summary>
        /// fingerprint1 and fingerprint2 are byte arrays mapped to binary columns, each with its
        /// own nullable qualidade_fingerprint column.
        /// </summary>
        public byte[] fingerprint1 { get; set; }

        public byte[] fingerprint2 { get; set; }

        public int? qualidade_fingerprint1 { get; set; }

        public int? qualidade_fingerprint2 { get; set; }

        public int? fingerprint_id { get; set; }

        
        public string cartao_numero { get; set; }

        public string senha { get; set; }

        public string identificador { get; set; }

        [ForeignKey("modulo_tipo")]
        public int? modulo_tipo_id { get; set; }
        public virtual ModuloTipo modulo_tipo { get; set; }

        [ForeignKey("grupo")]
        public int? grupo_id { get; set; }
        public virtual Grupo grupo { get; set; }

        public string serial_exibicao { get; set; }

        public string serial_wiegand { get; set; }

        public DateTime? dt_ultimo_acesso { get; set; }

        /// <summary>
        /// dentro_condominio is three-state, so null has to be handled apart from false.
        /// </summary>
        public bool? dentro_condominio { get; set; }

        public DateTime? dt_ultima_entrada { get; set; }

        public DateTime? dt_ultima_saida { get; set; }

        public bool ativo { get; set; }

        /// <summary>
        /// dt_insert is non-nullable and is taken as passed to the constructor, not stamped here.
        /// </summary>
        public DateTime dt_insert { get; set; }

        public DateTime? dt_update { get; set; }

        public bool sincronizado { get; set; }

        public int? pessoa { get; set; }

        public int? pessoa_exclusao { get; set; }


        public bool atalho { get; set; }

        public string atalho_nome { get; set; }

        public bool pre_cadastrado { get; set; }

        /// <summary>
        /// Parameterless constructor for Entity Framework; every nullable column starts null and
        /// every bool starts false.
        /// </summary>
        public Dispositivo() { }

        /// <summary>
        /// Assigns each argument in turn, so atalho, pre_cadastrado, sincronizado and dt_insert
        /// must always be passed explicitly.
        /// </summary>
        public Dispositivo(int? dispositivo, int condominio_id, int? morador_id_local, int? morador_id, int? unidade_id, 
            int? visitante_id, int? visitante_id_local, int? autorizacao_acesso_id_local, int? autorizacao_acesso_id, 
            long? device_id, DateTime? dt_inicio, DateTime? dt_fim, int tipo_id, string serial, string contador, 
            byte[] fingerprint1, byte[] fingerprint2, int? qualidade_fingerprint1, int? qualidade_fingerprint2, int? fingerprint_id,
            string cartao_numero, string senha, string identificador, int? modulo_tipo_id, int? grupo_id, string serial_exibicao, string serial_wiegand,
            DateTime? dt_ultimo_acesso, bool? dentro_condominio, bool ativo, DateTime dt_insert, DateTime? dt_update, bool sincronizado,
            int? pessoa, int? pessoa_exclusao, bool atalho, string atalho_nome, bool pre_cadastrado )
        {
            this.dispositivo = dispositivo;
            this.condominio_id = condominio_id;
            this.morador_id_local = morador_id_local;
            this.morador_id = morador_id;
            this.unidade_id = unidade_id;
            this.visitante_id = visitante_id;
            this.visitante_id_local = visitante_id_local;
            this.autorizacao_acesso_id_local = autorizacao_acesso_id_local;
            this.autorizacao_acesso_id = autorizacao_acesso_id;
            this.device_id = device_id;
            this.dt_inicio = dt_inicio;
            this.dt_fim = dt_fim;
            this.tipo_id = tipo_id;
            this.serial = serial;
            this.contador = contador;
            this.fingerprint1 = fingerprint1;
            this.fingerprint2 = fingerprint2;
            this.qualidade_fingerprint1 = qualidade_fingerprint1;
            this.qualidade_fingerprint2 = qualidade_fingerprint2;
            this.fingerprint_id = fingerprint_id;
            this.cartao_numero = cartao_numero;
            this.senha = senha;
            this.identificador = identificador;
            this.modulo_tipo_id = modulo_tipo_id;
            this.grupo_id = grupo_id;
            this.serial_exibicao = serial_exibicao;
            this.serial_wiegand = serial_wiegand;
            this.dt_ultimo_acesso = dt_ultimo_acesso;
            this.dentro_condominio = dentro_condominio;
            this.ativo = ativo;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.pessoa = pessoa;
            this.pessoa_exclusao = pessoa_exclusao;
            this.atalho = atalho;
            this.atalho_nome = atalho_nome;
            this.pre_cadastrado = pre_cadastrado;
        }

    }
}
