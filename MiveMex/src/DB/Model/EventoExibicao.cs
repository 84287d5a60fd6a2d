/*
 * Maps each EventoExibicao row as an entity holding a flat set of columns: ids, names, colors,
 * photos and document text for the device, event, morador, visitante, autorizacao, vehicle, bloco
 * and unidade sit side by side. No navigation property or foreign key is declared, so nothing
 * links these ids to other tables. The class has no constructor, so each row is filled property by
 * property.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MiveMex.DB.Model
{
	public class EventoExibicao
	{
        /// <summary>
        /// Only id_local carries [Key] and is generated by the database; IdLocal below differs only
        /// in casing but is a separate ordinary column.
        /// </summary>
        [Key]
        public int id_local { get; set; }

        public int IdLocal { get; set; }

        public int CondominioId { get; set; }

        /// <summary>
        /// DipositivoID maps to a column of that exact name, so renaming the property changes the
        /// mapping.
        /// </summary>
        public int? DipositivoID { get; set; }

        public string DispositivoTipoNome { get; set; }

        public int? DispositivoTipo { get; set; }

        public string DispositivoSerial { get; set; }

        public bool? DispositivoStatus { get; set; }

        public string EventoSerial { get; set; }

        public int? EventoTipo { get; set; }

        /// <summary>
        /// Colors are kept as text; String and string are the same type.
        /// </summary>
        public String EventoCorFundo { get; set; }

        public String EventoCorFonte { get; set; }

        public String EventoCorFonteForte { get; set; }

        public string EventoTipoNome { get; set; }

        public string MoradorNome { get; set; }

        public string MoradorTipoNome { get; set; }

        public string Documento { get; set; }

        public int? UnidadeID { get; set; }

        public int? BlocoId { get; set; }

        public string ModuloNome { get; set; }

        public int? Modulo { get; set; }

        public int? ModuloTipo { get; set; }

        public string ReceptorNome { get; set; }

        public int? Receptor { get; set; }

        public string SaidaNome { get; set; }

        public int? Saida { get; set; }

        /// <summary>
        /// TipoPessoa is a non-nullable int and defaults to 0 when unassigned.
        /// </summary>
        public int TipoPessoa { get; set; }

        public string TipoPessoaIcone { get; set; }

        public string TipoPessoaNome { get; set; }

        public bool? CorrespondenciaAtiva { get; set; }

        public string AcionamentoNome { get; set; }

        /// <summary>
        /// Data is non-nullable, so an unassigned value is stored as DateTime.MinValue.
        /// </summary>
        public DateTime Data { get; set; }

        public int? Pessoa { get; set; }

        public int? Veiculo { get; set; }

        /// <summary>
        /// Visitante and autorizacao references come as pairs of a *IdLocal and a plain id, both
        /// nullable and neither constrained.
        /// </summary>
        public int? VisitanteIdLocal { get; set; }

        public int? Visitante { get; set; }

        public int? AutorizacaoIdLocal { get; set; }

        public int? Autorizacao { get; set; }

        public string PessoaNome { get; set; }

        public string PessoaRG { get; set; }

        public string PessoaCPF { get; set; }

        public string VisitanteNome { get; set; }

        public string VisitanteTipoNome { get; set; }

        public string VisitanteDocumento { get; set; }

        public string VisitanteUnidadeNome { get; set; }

        public string VisitanteBlocoNome { get; set; }

        public string AutorizacaoNome { get; set; }

        public string AutorizacaoDocumento { get; set; }

        public string VeiculoMarcaNome { get; set; }

        public string VeiculoModeloNome { get; set; }

        public string VeiculoCorNome { get; set; }

        public string VeiculoPlaca { get; set; }

        public string VeiculoFoto { get; set; }

        public string BlocoNome { get; set; }

        public string UnidadeNome { get; set; }

        public string MoradorGrupo { get; set; }

        public string PessoaFoto { get; set; }

        public string VisitanteFoto { get; set; }

        public string AutorizacaoFoto { get; set; }

        public int? AutorizacaoUnidadeID { get; set; }

        public string AutorizacaoUnidadeNome { get; set; }

        public int? AutorizacaoBlocoID { get; set; }

        public string AutorizacaoBlocoNome { get; set; }

        /// <summary>
        /// MoradorIdLocal and Morador follow the same pairing, with no foreign key behind either.
        /// </summary>
        public int? MoradorIdLocal { get; set; }

        public int? Morador { get; set; }

        /// <summary>
        /// UnidadeInadiplente is three-state, so null has to be handled apart from false.
        /// </summary>
        public bool? UnidadeInadiplente { get; set; }

        public string CondominioNome { get; set; }
    }


}
