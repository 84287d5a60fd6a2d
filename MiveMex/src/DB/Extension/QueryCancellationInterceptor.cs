using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;

namespace MiveMex.DB.Extension
{
    /// <summary>
    /// Intercepta os comandos do contexto: uma consulta que o PostgreSQL cancelou (SQLSTATE 57014,
    /// por statement_timeout ou pg_cancel_backend) chega ao chamador como OperationCanceledException,
    /// não como falha genérica do banco.
    /// </summary>
    public class QueryCancellationInterceptor : DbCommandInterceptor
    {
        private const string SQLSTATE_CONSULTA_CANCELADA = "57014";

        public override void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            Traduzir(interceptionContext);
        }

        public override void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            Traduzir(interceptionContext);
        }

        public override void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            Traduzir(interceptionContext);
        }

        private static void Traduzir<T>(DbCommandInterceptionContext<T> interceptionContext)
        {
            if (interceptionContext.Exception is Npgsql.PostgresException postgres && postgres.SqlState == SQLSTATE_CONSULTA_CANCELADA)
            {
                interceptionContext.Exception = new OperationCanceledException(postgres.MessageText, postgres);
            }
        }
    }
}
