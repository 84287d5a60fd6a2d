/*
 * Creates the Evento and EventoExibicao tables when the migration runs up and drops both when it
 * runs down. It also supplies the metadata Entity Framework uses to identify the migration: a
 * fixed Id, no Source model, and a Target model read from a resource set tied to this class.
 * Neither table declares a foreign key here, so the creation order is not forced by constraints.
 * Down still removes the tables in the reverse order.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    /// <summary>
    /// Cria as tabelas Evento e EventoExibicao deste modelo, que nenhuma outra migração cria, com as
    /// colunas que tinham antes das migrações seguintes (BotaoVirtual__Evento_Chave em diante
    /// acrescentam e alteram colunas de Evento; EventoExibicao_id_local troca a chave de IdLocal
    /// para id_local).
    /// </summary>
    public sealed class CriacaoEvento : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// The ResourceManager finds its resource set by this type's full name. Renaming or moving
        /// the class therefore breaks the Target lookup.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(CriacaoEvento));

        public override void Up()
        {
            // The database assigns id_local because it is an identity column. The required columns
            // are modulo, receptor, saida and data. dispositivo_tipo, serial and receptor_tipo may
            // be null.
            CreateTable(
                "dbo.Evento",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        tipo = c.Int(nullable: false),
                        dispositivo_tipo = c.Int(),
                        serial = c.String(),
                        modulo = c.Int(nullable: false),
                        receptor = c.Int(nullable: false),
                        receptor_tipo = c.String(),
                        saida = c.Int(nullable: false),
                        data = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.id_local);

            // IdLocal is the primary key but not an identity column, so each inserted row must
            // supply its own unique value. Apart from the key, only TipoPessoa and Data are
            // non-nullable. Every other display column may be left empty.
            CreateTable(
                "dbo.EventoExibicao",
                c => new
                    {
                        IdLocal = c.Int(nullable: false),
                        DipositivoID = c.Int(),
                        DispositivoTipoNome = c.String(),
                        DispositivoTipo = c.Int(),
                        DispositivoSerial = c.String(),
                        DispositivoStatus = c.Boolean(),
                        EventoSerial = c.String(),
                        EventoTipo = c.Int(),
                        EventoCorFundo = c.String(),
                        EventoCorFonte = c.String(),
                        EventoCorFonteForte = c.String(),
                        EventoTipoNome = c.String(),
                        MoradorNome = c.String(),
                        MoradorTipoNome = c.String(),
                        Documento = c.String(),
                        UnidadeID = c.Int(),
                        BlocoId = c.Int(),
                        ModuloNome = c.String(),
                        Modulo = c.Int(),
                        ModuloTipo = c.Int(),
                        ReceptorNome = c.String(),
                        Receptor = c.Int(),
                        SaidaNome = c.String(),
                        Saida = c.Int(),
                        TipoPessoa = c.Int(nullable: false),
                        TipoPessoaIcone = c.String(),
                        TipoPessoaNome = c.String(),
                        CorrespondenciaAtiva = c.Boolean(),
                        AcionamentoNome = c.String(),
                        Data = c.DateTime(nullable: false),
                        Pessoa = c.Int(),
                        Veiculo = c.Int(),
                        VisitanteIdLocal = c.Int(),
                        Visitante = c.Int(),
                        AutorizacaoIdLocal = c.Int(),
                        Autorizacao = c.Int(),
                        PessoaNome = c.String(),
                        PessoaRG = c.String(),
                        PessoaCPF = c.String(),
                        VisitanteNome = c.String(),
                        VisitanteTipoNome = c.String(),
                        VisitanteDocumento = c.String(),
                        VisitanteUnidadeNome = c.String(),
                        VisitanteBlocoNome = c.String(),
                        AutorizacaoNome = c.String(),
                        AutorizacaoDocumento = c.String(),
                        VeiculoMarcaNome = c.String(),
                        VeiculoModeloNome = c.String(),
                        VeiculoCorNome = c.String(),
                        VeiculoPlaca = c.String(),
                        VeiculoFoto = c.String(),
                        BlocoNome = c.String(),
                        UnidadeNome = c.String(),
                        MoradorGrupo = c.String(),
                        PessoaFoto = c.String(),
                        VisitanteFoto = c.String(),
                        AutorizacaoFoto = c.String(),
                        AutorizacaoUnidadeID = c.Int(),
                        AutorizacaoUnidadeNome = c.String(),
                        AutorizacaoBlocoID = c.Int(),
                        AutorizacaoBlocoNome = c.String(),
                        MoradorIdLocal = c.Int(),
                        Morador = c.Int(),
                        UnidadeInadiplente = c.Boolean(),
                    })
                .PrimaryKey(t => t.IdLocal);
        }

        public override void Down()
        {
            // Drops the tables in the reverse order of Up. Any rows already stored in either table
            // are lost.
            DropTable("dbo.EventoExibicao");
            DropTable("dbo.Evento");
        }

        string IMigrationMetadata.Id
        {
            // Entity Framework records this Id in its migrations history table to mark the
            // migration as applied. Changing it would make an applied database report this
            // migration as pending.
            get { return "202003271826321_CriacaoEvento"; }
        }

        string IMigrationMetadata.Source
        {
            // Returns null, so no source model snapshot comes with this migration.
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // Returns the stored model snapshot named Target. Entity Framework compares this
            // snapshot with the current model to detect pending model changes.
            get { return Resources.GetString("Target"); }
        }
    }
}
