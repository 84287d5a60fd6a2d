/*
 * Builds LINQ to Entities queries for the visitor screens of access control. QueryControleAcesso
 * first narrows active Dispositivo rows with filters that work on the device itself. It then
 * projects each one into a VisitanteRow that joins visitor, authorization, unit, type and
 * condominium data, and applies the remaining filters to the projected fields. Nothing runs until
 * the caller enumerates the result, so it executes against the given context.
 * ControleAcessoExtension exposes the same query as a method on the context with fewer filters,
 * and CreatePredicate builds an equality filter for ZonaTempo from a column name.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Data.Entity;
using MiveMex.DB.Utility;
using MiveMex.DB.Model;

namespace MiveMex.DB.Repository
{
    /// <summary>
    /// Repository for Visitante built on BaseRepository, plus the row and result types used by the
    /// access control screens.
    /// </summary>
    public class VisitanteRepository : BaseRepository<Visitante>, IDisposable
    {
        public VisitanteRepository(System.Data.Entity.DbContext dbContext) : base(dbContext) { }

        /// <summary>
        /// Builds x =&gt; x.columnName == searchValue, or x =&gt; true when no public property has
        /// that name, so an unknown column filters nothing.
        /// </summary>
        public static Expression<Func<ZonaTempo, bool>> CreatePredicate(string columnName, object searchValue)
        {
            Type objType = typeof(ZonaTempo);

            ParameterExpression inputObj = Expression.Parameter(objType, "x");
            // The name match is case-sensitive, so "Nome" and "nome" are different columns.
            PropertyInfo property = objType.GetProperties().FirstOrDefault(p => p.Name == columnName);

            Expression expression = Expression.Constant(true);
            // Expression.Equal needs both sides to have the same type, so searchValue must have
            // the property's exact type; an int value against an int? property throws.
            if (property != null)
                expression = Expression.Equal(Expression.PropertyOrField(inputObj, columnName), Expression.Constant(searchValue));

            return Expression.Lambda<Func<ZonaTempo, bool>>(expression, inputObj);
        }

        /// <summary>
        /// Consulta do controle de acesso: uma linha por credencial ativa de visitante ou de
        /// autorização de acesso (Dispositivo), dos condomínios visíveis (WhereCondominioId), com o
        /// nome, documento, tipo, destino e período da credencial. Os filtros vazios (null, texto em
        /// branco ou false) não restringem; expirado traz só as credenciais cujo fim já passou e
        /// mostrarSomenteAtivos só as que ainda valem. moradorDsbOrfao acrescenta as credenciais de
        /// moradores sem pessoa.
        /// </summary>
        public static IQueryable<VisitanteRow> QueryControleAcesso(IntegradorDbContext dbContext, int idConsulta, int? condominio_pai,
            int? condominio_selecionado = null, string nomeDocumento = null, string numCartao = null, string numAtalho = null,
            string dtEntrada = null, string dtSaida = null, bool mostrarSomenteAtivos = false, bool expirado = false,
            object tipoVisitante = null, int? bloco = null, int? unidade = null, int? area = null, int? condominioId = null,
            bool retornarSomenteDentroCondominio = false, bool moradorDsbOrfao = false)
        {
            // One timestamp is captured, so both date filters compare against the same instant.
            var agora = DateTime.Now;
            // Keeps only active devices that carry a visitor or an authorization. Devices of
            // residents that have no pessoa are added only when moradorDsbOrfao is set.
            var dispositivos = dbContext.Dispositivo.WhereCondominioId(idConsulta, condominio_pai, condominio_selecionado)
                .Where(d => d.ativo && (d.visitante_id_local != null || d.autorizacao_acesso_id_local != null
                    || (moradorDsbOrfao && d.morador_id_local != null && d.morador.pessoa_id_local == null)));

            // Ativos and expirado exclude each other, since dt_fim cannot be both at least agora
            // and earlier than agora; with both set, no row passes.
            if (mostrarSomenteAtivos)
                dispositivos = dispositivos.Where(d => d.dt_fim == null || d.dt_fim >= agora);
            if (expirado)
                dispositivos = dispositivos.Where(d => d.dt_fim != null && d.dt_fim < agora);
            if (retornarSomenteDentroCondominio)
                dispositivos = dispositivos.Where(d => d.dentro_condominio == true);
            // Contains becomes a LIKE search, so a partial card number matches either the serial
            // or its display form.
            if (!string.IsNullOrWhiteSpace(numCartao))
                dispositivos = dispositivos.Where(d => d.serial.Contains(numCartao) || d.serial_exibicao.Contains(numCartao));
            // A shortcut filter matches only devices flagged as atalho whose name contains the
            // text.
            if (!string.IsNullOrWhiteSpace(numAtalho))
                dispositivos = dispositivos.Where(d => d.atalho && d.atalho_nome.Contains(numAtalho));
            // A null or unparsable date makes TryParse fail, so no filter is added. Otherwise only
            // the calendar day is compared, with the time removed on both sides.
            if (DateTime.TryParse(dtEntrada, out var entrada))
                dispositivos = dispositivos.Where(d => DbFunctions.TruncateTime(d.dt_inicio) == entrada.Date);
            if (DateTime.TryParse(dtSaida, out var saida))
                dispositivos = dispositivos.Where(d => DbFunctions.TruncateTime(d.dt_fim) == saida.Date);

            // The destination unit is the device's own unidade when set, otherwise the visitor's
            // last visited unit or the authorization's unit. tipoId is the raw type from the
            // visitor or the authorization.
            var linhas = from d in dispositivos
                         let unidadeDestino = d.unidade ?? (d.visitante != null ? d.visitante.ultima_visita_unidade : d.autorizacao_acesso.unidade)
                         let tipoId = d.visitante != null ? d.visitante.visitante_tipo_id : d.autorizacao_acesso.visitante_tipo_id
                         select new VisitanteRow
                         {
                             // In LINQ to Entities, reading through a missing navigation such as
                             // d.visitante gives null rather than throwing. Rows of a resident
                             // without a pessoa therefore get the vehicle plate as Nome and null
                             // visitor fields. VisitanteTipoNome, areaId and CondominioNome are
                             // correlated subqueries evaluated for every row.
                             visitante_id_local = d.visitante_id_local,
                             dispositivo_id_local = d.id_local,
                             autorizacao_id_local = d.autorizacao_acesso_id_local,
                             Nome = d.visitante != null ? d.visitante.nome : d.autorizacao_acesso != null ? d.autorizacao_acesso.nome : d.morador.veiculo.placa,
                             NomeBusca = d.visitante != null ? d.visitante.nome_busca : d.autorizacao_acesso.nome_busca,
                             placa = d.visitante != null ? d.visitante.veiculo_placa : d.autorizacao_acesso.veiculo_placa,
                             // a linha de uma autorização leva TIPO_AUTORIZACAO, o tipo que o filtro e a janela esperam; o nome abaixo segue o tipo da autorização
                             tipoId = d.visitante == null && d.autorizacao_acesso != null ? GlobalVariables.TIPO_AUTORIZACAO : tipoId,
                             VisitanteTipoNome = dbContext.VisitanteTipo.Where(t => t.visitante_tipo == tipoId && t.condominio_id == d.condominio_id).Select(t => t.nome).FirstOrDefault(),
                             dispositivo = d.serial_exibicao ?? d.serial,
                             Documento = d.visitante != null ? d.visitante.documento : d.autorizacao_acesso.documento,
                             blocoId = unidadeDestino.bloco_id,
                             unidadeId = unidadeDestino.unidade,
                             ultimaVisitaCondominioId = d.visitante.ultima_visita_condominio_id,
                             // a área da autorização ou, do visitante, a da sua última visita
                             areaId = d.autorizacao_acesso.area_id ?? dbContext.VisitanteDestino.Where(v => v.visitante_id_local == d.visitante_id_local).OrderByDescending(v => v.id_local).Select(v => v.destino_area_id).FirstOrDefault(),
                             BlocoNome = unidadeDestino.bloco.nome,
                             UnidadeNome = unidadeDestino.nome,
                             BlocoUnidade = unidadeDestino.bloco.nome + " - " + unidadeDestino.nome,
                             dtIni = d.dt_inicio,
                             dtFim = d.dt_fim,
                             dtChegada = d.dt_ultima_entrada,
                             finalizada = d.visitante.ult_visita_finalizada,
                             empresa = d.visitante.empresa,
                             GrupoId = d.grupo_id,
                             CondominioId = d.condominio_id,
                             CondominioNome = dbContext.Condominio.Where(c => c.condominio == d.condominio_id).Select(c => c.nome).FirstOrDefault(),
                             possui_unidade_filtrada = unidade != null && unidadeDestino.unidade == unidade,
                         };

            // These filters run on the projected values. Name matching lowercases both sides,
            // while the document check uses the text as typed.
            if (!string.IsNullOrWhiteSpace(nomeDocumento))
                linhas = linhas.Where(x => x.NomeBusca.ToLower().Contains(nomeDocumento.ToLower()) || x.Nome.ToLower().Contains(nomeDocumento.ToLower()) || x.Documento.Contains(nomeDocumento));
            // Any object whose text parses as an int is accepted. It is compared with the
            // projected tipoId, so authorization rows match only TIPO_AUTORIZACAO.
            if (tipoVisitante != null && int.TryParse(tipoVisitante.ToString(), out var tipo))
                linhas = linhas.Where(x => x.tipoId == tipo);
            if (bloco != null)
                linhas = linhas.Where(x => x.blocoId == bloco);
            if (unidade != null)
                linhas = linhas.Where(x => x.unidadeId == unidade);
            if (area != null)
                linhas = linhas.Where(x => x.areaId == area);
            if (condominioId != null)
                linhas = linhas.Where(x => x.CondominioId == condominioId);

            // The query is returned unexecuted; paging, ordering and enumeration are left to the
            // caller.
            return linhas;
        }

        /// <summary>
        /// Flat row shown by the access control grid, filled by the projection in
        /// QueryControleAcesso. Properties it does not assign, such as the colors, destination
        /// lines, ultima_visita and total_visitas, keep their default values from that query.
        /// </summary>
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
            /// Joins the available ends of the period. With both set the result is "ini. dd/MM/yyyy
            /// HH:mm\nfim dd/MM/yyyy HH:mm"; with only dtFim it starts with the line break, and
            /// with neither it is an empty string.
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
            /// Name on the first line and type name on the second; a null type name leaves the
            /// second line empty.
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

        /// <summary>
        /// Holds a visitor together with its condominium, its type, the last area visited and the
        /// name of the visited condominium.
        /// </summary>
        public class VisitanteConsulta
        {
            public Visitante visitante { get; set; }
            public CondominioRelacionado condominio { get; set; }
            public VisitanteTipo visitanteTipo { get; set; }
            public int? ultimaAreaVisitada { get; set; }
            public String condominioVisitaNome { get; set; }
            public bool possui_unidade_filtrada { get; set; }
        }
        /// <summary>
        /// Holds an access authorization together with its condominium and type, and whether it
        /// matched the unit filter.
        /// </summary>
        public class AutorizacaoAcessoConsulta
        {
            public AutorizacaoAcesso autorizacao { get; set; }
            public CondominioRelacionado condominio { get; set; }
            public VisitanteTipo visitanteTipo { get; set; }
            public bool possui_unidade_filtrada { get; set; }
        }

    }

    /// <summary>
    /// Lets callers write dbContext.QueryControleAcesso(...) without naming the repository.
    /// </summary>
    public static class ControleAcessoExtension
    {
        /// <summary>
        /// VisitanteRepository.QueryControleAcesso chamada a partir do contexto.
        /// </summary>
        public static IQueryable<VisitanteRepository.VisitanteRow> QueryControleAcesso(this IntegradorDbContext dbContext, int idConsulta, int? condominio_pai,
            int? condominio_selecionado = null, bool mostrarSomenteAtivos = false, bool retornarSomenteDentroCondominio = false, bool moradorDsbOrfao = false)
        {
            // Only the scope, active, inside-condominium and orphan-resident options pass through;
            // every text, date, type and location filter stays at its default, so none of them
            // restricts the result.
            return VisitanteRepository.QueryControleAcesso(dbContext, idConsulta, condominio_pai, condominio_selecionado,
                mostrarSomenteAtivos: mostrarSomenteAtivos, retornarSomenteDentroCondominio: retornarSomenteDentroCondominio, moradorDsbOrfao: moradorDsbOrfao);
        }
    }
}
