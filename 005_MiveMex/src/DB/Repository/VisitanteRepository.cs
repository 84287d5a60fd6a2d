using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MiveMex.DB.Model;

namespace MiveMex.DB.Repository
{
    public class VisitanteRepository : BaseRepository<Visitante>, IDisposable
    {
        public VisitanteRepository(System.Data.Entity.DbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Builds x =&gt; x.columnName == searchValue for ZonaTempo; an unknown column name gives x
        /// =&gt; true, which matches every row. searchValue must have the property's exact type or
        /// Expression.Equal throws.
        /// </summary>
        public static Expression<Func<ZonaTempo, bool>> CreatePredicate(string columnName, object searchValue)
        {
            Type objType = typeof(ZonaTempo);

            ParameterExpression inputObj = Expression.Parameter(objType, "x");
            PropertyInfo property = objType.GetProperties().FirstOrDefault(p => p.Name == columnName);

            Expression expression = Expression.Constant(true);
            if (property != null)
                expression = Expression.Equal(Expression.PropertyOrField(inputObj, columnName), Expression.Constant(searchValue));

            return Expression.Lambda<Func<ZonaTempo, bool>>(expression, inputObj);
        }

        public class VisitanteRow
        {
            public int? visitante_id_local
            {
                get; set;
            }
            public int? dispositivo_id_local
            {
                get; set;
            }
            public int? autorizacao_id_local
            {
                get; set;
            }
            /// <summary>
            /// Pode ser o nome do visitante, do portador ou da pessoa de taxi/moto/uber
            /// </summary>
            public string Nome { get; set; }
            /// <summary>
            /// Exists apart from Nome so it can hold the form used for searching while Nome is
            /// shown as is.
            /// </summary>
            public string NomeBusca { get; set; }
            public string placa { get; set; }
            public int? tipoId { get; set; }
            public string VisitanteTipoNome
            {
                get; set;
            }
            /// <summary>
            /// Dispositivo do credenciamento de local, ou dispositivo de autorizacao de acesso
            /// </summary>
            public string dispositivo { get; set; }
            public String Documento { get; set; }
            public int? blocoId { get; set; }
            public int? unidadeId { get; set; }
            public int? ultimaVisitaCondominioId { get; set; }
            public int? areaId { get; set; }
            public String BlocoNome { get; set; }
            public String UnidadeNome { get; set; }
            public String BlocoUnidade { get; set; }
            public DateTime? dtIni { get; set; }
            public DateTime? dtFim
            {
                get; set;
            }
            /// <summary>
            /// For example dtIni 01/02/2024 08:00 with dtFim 01/02/2024 18:00 gives "ini.
            /// 01/02/2024 08:00\nfim 01/02/2024 18:00"; either part is left out when its date is
            /// null, and both null give an empty string.
            /// </summary>
            public string Periodo
            {
                get
                {
                    return (dtIni.HasValue ? "ini. " + dtIni.Value.ToString("dd/MM/yyyy HH:mm") : "")
                            + (dtFim.HasValue ? "\nfim " + dtFim.Value.ToString("dd/MM/yyyy HH:mm") : "");
                }
            }
            /// <summary>
            /// Two lines, name then type; a null part is an empty line.
            /// </summary>
            public string NomeETipo
            {
                get
                {
                    return Nome + "\n" + VisitanteTipoNome;
                }
            }
            public String ultima_visita { get; set; }
            public int total_visitas { get;  set; }
            public DateTime? dtChegada { get; set; }
            public bool? finalizada { get; set; }
            public String empresa { get; set; }
            public int? GrupoId { get; set; }
            public string CorFundo { get; set; }
            public string CorFonte { get; set; }
            public string CorMouseOver { get; set; }
            public int? CondominioId { get; set; }
            public string CondominioNome { get; set; }
            public string DestinoLinha1 { get; set; }
            public string DestinoLinha2 { get; set; }
            public bool possui_unidade_filtrada { get; set; }
            
        }

        public class VisitanteConsulta
        {
            public Visitante visitante { get; set; }
            public CondominioRelacionado condominio { get; set; }
            public VisitanteTipo visitanteTipo { get; set; }
            public int? ultimaAreaVisitada { get; set; }
            public String condominioVisitaNome { get; set; }
            public bool possui_unidade_filtrada { get; set; }
        }
        public class AutorizacaoAcessoConsulta
        {
            public AutorizacaoAcesso autorizacao { get; set; }
            public CondominioRelacionado condominio { get; set; }
            public VisitanteTipo visitanteTipo { get; set; }
            public bool possui_unidade_filtrada { get; set; }
        }

    }
}
