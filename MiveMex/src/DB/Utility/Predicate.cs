using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;

namespace MiveMex.DB.Utility
{
    public static class Predicate
    {
        /// <summary>
        /// Builds x =&gt; (pai != null || x.condominio == idCondominio) &amp;&amp; x.condominio_id
        /// != 12. When pai is not null the condominium equality is skipped entirely.
        /// </summary>
        public static Expression<Func<T, bool>> GetCondominioIdExpression<T>(object idCondominio, object pai) where T : class
        {
            var x = Expression.Parameter(typeof(T), "x");
            MemberExpression left = Expression.Property(x, "condominio");
            // idCondominio is converted to the property's type so that Expression.Equal gets
            // operands of the same type.
            var right = Expression.Constant(Convert.ChangeType(idCondominio, left.Type));
            var equalLeft = Expression.Equal(left, right);
            var notEqualLeft = Expression.NotEqual(Expression.Constant(pai), Expression.Constant(null));
            var notEqualRight = Expression.NotEqual(Expression.Property(x, "condominio_id"), Expression.Constant(GlobalVariables.CONDOMINIO_INTEGRACAO_ID));
            var condition = Expression.AndAlso(Expression.OrElse(notEqualLeft, equalLeft), notEqualRight);
            return Expression.Lambda<Func<T, bool>>(condition, x);
        }

        /// <summary>
        /// Extensão de Linq que faz where por condominio_id
        /// </summary>
        /// <param name="source">Dataset </param>
        /// <param name="idCondominio">Id do condominio passado nos parametros. Usado para pegar apenas os itens do condominio</param>
        /// <param name="pai">Não utilizado neste método.</param>
        /// <param name="condominioIdFiltro">Se passado, pega apenas os itens do condominio com id = condominioIdFiltro na tela de configuração, se passado = 0 pega dados que apareceriam no monitoramento</param>
        public static System.Linq.IQueryable<T> WhereCondominioId<T>(this System.Linq.IQueryable<T> source, object idCondominio, object pai, object condominioIdFiltro = null) where T : class
        {
            // Se não contiver lista de condominios visíveis não retorna nenhum item
            if (GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS == null)
            {
                // A constant-false filter gives an empty result and still keeps the return value a
                // composable query.
                return source.Where(x => false);
            }

            var x = Expression.Parameter(typeof(T), "x");
            MemberExpression condominioIdMember = Expression.Property(x, "condominio_id");

            //Is Central
            var notEqualCentralLeft = Expression.NotEqual(condominioIdMember, Expression.Constant(GlobalVariables.CONDOMINIO_INTEGRACAO_ID));

            // Se na tela de configuração for passado o filtro de condomínio != selecionados (0) e  = Geral (-1)
            if (condominioIdFiltro == null) {
                // A null filter is treated as 0, which selects every visible condominium.
                condominioIdFiltro = 0;
            }
            // A condominioIdFiltro that is not an int throws here when the expression is built.
            var equalFiltroRight = Expression.Equal(Expression.Constant(condominioIdFiltro, typeof(int)), Expression.Constant(0));
            var equalFiltroLeft = Expression.Equal(Expression.Constant(condominioIdFiltro, typeof(int)), Expression.Constant(-1));

            // Igual do filtro
            MemberExpression condominioIdMemberFiltro = Expression.Property(x, "condominio_id");
            ConstantExpression right1Filtro = Expression.Constant(condominioIdFiltro, typeof(int));
            var equalLeftFiltro = Expression.Equal(condominioIdMemberFiltro, right1Filtro);

            // Contains dos condominios visíveis
            var left = Expression.Constant(GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS, typeof(List<int>));
            MethodInfo method = typeof(List<int>).GetMethod("Contains", new Type[] { typeof(int) });
            var exp = Expression.Call(left, method, condominioIdMember);


            // The predicate is (condominio_id == filtro || filtro == 0 || filtro == -1) &&
            // condominio_id != 12 && the visible list contains condominio_id. With filtro 0 or -1,
            // all visible condominiums except 12 match.
            var resultExpression = Expression.Lambda<Func<T, bool>>(Expression.AndAlso(Expression.AndAlso(Expression.OrElse(equalLeftFiltro, Expression.OrElse(equalFiltroRight, equalFiltroLeft)), notEqualCentralLeft), exp), x);

            return source.Where(resultExpression);
        }

        /// <summary>
        /// Splits filter on '%' and ANDs a Contains test for each piece. For "ab%cd" the test is
        /// Contains("ab") &amp;&amp; Contains("cd"), with no check on their order. A filter that is
        /// empty or only "%" leaves filterExpression null, and Expression.Lambda then throws.
        /// </summary>
        public static Expression<Func<T, bool>> BuildLikeExpression<T>(Expression<Func<T, string>> propertyExpression, string filter)
        {
            var filterItems = filter.Split(new[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
            Expression filterExpression = null;

            foreach (var item in filterItems)
            {
                Expression newFilterExpression = Expression.Call(propertyExpression.Body, typeof(string).GetMethod("Contains", new[] { typeof(string) }), Expression.Constant(item));

                filterExpression = filterExpression != null ? Expression.AndAlso(filterExpression, newFilterExpression) : newFilterExpression;
            }


            return Expression.Lambda<Func<T, bool>>(filterExpression, propertyExpression.Parameters);
        }
    }
}
