/*
 * Entity for a permission row. For a nivel and a funcao, each stored with its name, and a chave,
 * five flags record whether consulting, inserting, altering, deleting and viewing detail are
 * allowed.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MiveMex.DB.Model
{
    public class Permissao
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int id_local { get; set; }
        public int nivel { get; set; }
        public String nivel_nome { get; set; }
        public int funcao { get; set; }
        public String funcao_nome { get; set; }
        public String chave { get; set; }
        public Boolean consultar { get; set; }
        public Boolean inserir { get; set; }
        public Boolean alterar { get; set; }
        public Boolean deletar { get; set; }
        public Boolean ver_detalhe { get; set; }
        /// <summary>
        /// Unlike most entities here, dt_insert is nullable, so a row may be saved without it.
        /// </summary>
        public DateTime? dt_insert { get; set; }
        public DateTime? dt_update { get; set; }

        public Permissao() { }

        /// <summary>
        /// Parameter order differs from property order: ver_detalhe comes last, after dt_insert and
        /// dt_update, so positional callers must follow this list. id_local is not set here and
        /// stays 0 for the store to assign.
        /// </summary>
        public Permissao(int nivel, string nivel_nome, int funcao, string funcao_nome, string chave, bool consultar, bool inserir, bool alterar, bool deletar, DateTime? dt_insert, DateTime? dt_update, bool ver_detalhe)
        {
            this.nivel = nivel;
            this.nivel_nome = nivel_nome;
            this.funcao = funcao;
            this.funcao_nome = funcao_nome;
            this.chave = chave;
            this.consultar = consultar;
            this.inserir = inserir;
            this.alterar = alterar;
            this.deletar = deletar;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.ver_detalhe = ver_detalhe;
        }
    }
}
