/*
 * Entity for a person record holding identity documents, contacts, birth date, photo, login
 * fields, flags and audit dates. It is scoped to a condominio_id that is a plain int rather than a
 * mapped foreign key. The store generates id_local, while pessoa is a separate nullable number
 * under a unique index. The parameterized constructor copies its arguments one by one and leaves
 * id_local at 0 for the store to fill on insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Pessoa
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int id_local { get; set; }
        
        [Index(IsUnique = true)]
        public int? pessoa { get; set; }
        public int condominio_id { get; set; }
        public string nome { get; set; }
        /// <summary>
        /// Kept in its own column beside nome. Nothing in this class derives it from nome, so
        /// whoever builds a Pessoa sets both.
        /// </summary>
        public string nome_busca { get; set; }
        public string cpf { get; set; }
        public string rg { get; set; }
        public string emissor { get; set; }
        public string telefone1 { get; set; }
        public string telefone2 { get; set; }
        public string email { get; set; }
        public DateTime? dt_nascimento { get; set; }
        public string foto { get; set; }
        public bool atestado_saude { get; set; }
        public string usuario { get; set; }
        public string senha { get; set; }
        public bool oculto { get; set; }
        public bool ativo { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        /// <summary>
        /// Passed in rather than defaulted by the constructor, so a new row takes whatever value
        /// the caller gives.
        /// </summary>
        public bool sincronizado { get; set; }
        public string origem { get; set; }
        public int? pessoa_cadastro { get; set; }
        public string matricula { get; set; }
        public int? nivel { get; set; }
        public string sexo { get; set; }
        public string observacao { get; set; }

        public Pessoa() { }

        /// <summary>
        /// nomeBusca is the only camel-case parameter and lands in nome_busca. Every other argument
        /// matches its property by name.
        /// </summary>
        public Pessoa(int? pessoa, int condominio_id, string nome, string nomeBusca, string cpf, string rg, string emissor, string telefone1, string telefone2, string email, DateTime? dt_nascimento, string foto, bool atestado_saude, string usuario, string senha, bool oculto, bool ativo, DateTime dt_insert, DateTime? dt_update, bool sincronizado, string origem, int? pessoa_cadastro, string matricula, int? nivel, string sexo, string observacao)
        {
            this.pessoa = pessoa;
            this.condominio_id = condominio_id;
            this.nome = nome;
            this.nome_busca = nomeBusca;
            this.cpf = cpf;
            this.rg = rg;
            this.emissor = emissor;
            this.telefone1 = telefone1;
            this.telefone2 = telefone2;
            this.email = email;
            this.dt_nascimento = dt_nascimento;
            this.foto = foto;
            this.atestado_saude = atestado_saude;
            this.usuario = usuario;
            this.senha = senha;
            this.oculto = oculto;
            this.ativo = ativo;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.origem = origem;
            this.pessoa_cadastro = pessoa_cadastro;
            this.matricula = matricula;
            this.nivel = nivel;
            this.sexo = sexo;
            this.observacao = observacao;
        }
    }
}
