/*
 * Builds the first schema of the database as an Entity Framework 6 migration: Up creates fourteen
 * tables for staff, people, units, authorizations, devices, cameras, readers, operation logs and
 * system users, and Down drops them again. Only one foreign key is declared, from
 * UsuarioSistemaRondaRoles.userName to UsuarioSistemaRonda, so every other id column is a plain
 * integer that the database does not check against any table. Down has to remove that key and its
 * index before the two tables involved can go.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        /// <summary>
        /// Tables are created in the order written; only the last one depends on another, so
        /// UsuarioSistemaRonda must already exist when UsuarioSistemaRondaRoles is created with its
        /// foreign key.
        /// </summary>
        public override void Up()
        {
            // Columns declared with a bare c.String() become nullable strings of unlimited length;
            // recebido_AT is the only required date, while dataNascimento, colaboradori and the
            // binary imagem may be null.
            CreateTable(
                "dbo.Colaborador",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        codigo = c.Int(nullable: false),
                        nome = c.String(),
                        tentativaSenha = c.Int(nullable: false),
                        senha = c.String(),
                        carga = c.String(),
                        funcao = c.String(),
                        telephone = c.String(),
                        picture = c.String(),
                        dataNascimento = c.DateTime(),
                        colaboradori = c.DateTime(),
                        recebido_AT = c.DateTime(nullable: false),
                        numPIS = c.String(),
                        numRG = c.String(),
                        cpf = c.String(),
                        orgaoEmissor = c.String(),
                        estadoEmissor = c.String(),
                        numCtps = c.String(),
                        serieCtps = c.String(),
                        ufCtps = c.String(),
                        ultimaAlteracaoFoto = c.String(),
                        imagem = c.Binary(),
                    })
                .PrimaryKey(t => t.id);

            // The defaults are filled in by the database only when an insert leaves the column
            // out, so such a row gets dataHora 2000-01-01, equipamentoZkId 0 and empty strings;
            // tipoOperacaoId has no default and must always be supplied.
            CreateTable(
                "dbo.Operacao",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        dataHora = c.DateTime(nullable: false, defaultValue: new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified)),
                        equipamentoZkId = c.Int(nullable: false, defaultValue: 0),
                        usuarioSistemaRonda = c.String(defaultValue: ""),
                        zenmezo = c.String(maxLength: 20, defaultValue: ""),
                        hcuid = c.String(defaultValue: ""),
                        lastLogged = c.String(maxLength: 128, defaultValue: ""),
                        tipoOperacaoId = c.Int(nullable: false),
                        codigoColaborador = c.String(defaultValue: ""),
                    })
                .PrimaryKey(t => t.id);
            
            // Unlike in Operacao, equipamentoZkId here has no default, so every insert must give
            // it, while dataHora still falls back to 2000-01-01.
            CreateTable(
                "dbo.LogSistema",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        dataHora = c.DateTime(nullable: false, defaultValue: new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified)),
                        equipamentoZkId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            // codigoBanco is required and praca may be null; nothing in this schema ties the
            // tipoOperacaoId columns of other tables to this id.
            CreateTable(
                "dbo.TipoOperacao",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        codigoBanco = c.Int(nullable: false),
                        praca = c.String(),
                    })
                .PrimaryKey(t => t.id);
            
            // The nullable booleans such as entradaSaida, inconsistente and pendente hold three
            // states, with null distinct from false; IP is capped at 15 characters like
            // BandwidthUsage.ip, and values past a limit, such as a placa over 10 or observacoes
            // over 256 characters, do not fit their columns.
            CreateTable(
                "dbo.LogOperacao",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        IP = c.String(nullable: false, maxLength: 15, defaultValue: ""),
                        dataHora = c.DateTime(nullable: false, defaultValue: new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified)),
                        entradaSaida = c.Boolean(),
                        numeracao = c.Int(),
                        seqAcessoPedestre = c.Int(nullable: false),
                        inconsistente = c.Boolean(),
                        placa = c.String(maxLength: 10, defaultValue: ""),
                        usuarioPortaria = c.String(defaultValue: ""),
                        pendente = c.Boolean(),
                        tipoChapa = c.Int(nullable: false),
                        chapaInicio = c.String(maxLength: 10, defaultValue: ""),
                        patchouVLL = c.Boolean(),
                        observacoes = c.String(maxLength: 256, defaultValue: ""),
                        zenmezo = c.String(maxLength: 20, defaultValue: ""),
                        tipoOperacaoId = c.Int(nullable: false),
                        nomePessoaRespSolPedestre = c.String(maxLength: 100, defaultValue: ""),
                        numDocumentoRespSolPedestre = c.String(maxLength: 20, defaultValue: ""),
                        tipoDocImpresso = c.String(maxLength: 100, defaultValue: ""),
                        urlDocImpresso = c.String(maxLength: 200, defaultValue: ""),
                        statusDocImpresso = c.String(maxLength: 100, defaultValue: ""),
                        codigoColaborador = c.String(defaultValue: ""),
                        timeoutTentativasUsuarioSistemaRondaId = c.Int(nullable: false),
                        entradaManualPlaca = c.Boolean(),
                        seqId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            // userName here is an unbounded string with no key to UsuarioSistemaRonda, whose
            // userName is limited to 128 characters; fimTimeout and numeroTentativasAntesTimeout
            // are both required.
            CreateTable(
                "dbo.TimeoutTentativasUsuarioSistemaRonda",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        userName = c.String(),
                        fimTimeout = c.DateTime(nullable: false),
                        numeroTentativasAntesTimeout = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            // Every link column (unidadeId, pessoaId, veiculoId, equipamentoId) is nullable, so an
            // authorization row can exist with none of them set; dataInicio and dataFim may also
            // be null, while dataCadastro and status are required.
            CreateTable(
                "dbo.Autorizacao",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        codigo = c.Int(nullable: false),
                        unidadeId = c.Int(),
                        pessoaId = c.Int(),
                        veiculoId = c.Int(),
                        equipamentoId = c.Int(),
                        nome = c.String(),
                        observacao = c.String(),
                        dataInicio = c.DateTime(),
                        dataFim = c.DateTime(),
                        dataCadastro = c.DateTime(nullable: false),
                        status = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            // id is not an identity column, so the application must supply each id itself and a
            // repeated value fails on the primary key; Camera, Leitora and Unidade follow the same
            // rule.
            CreateTable(
                "dbo.Equipamento",
                c => new
                    {
                        id = c.Int(nullable: false),
                        codigo = c.Int(nullable: false),
                        nome = c.String(),
                        ip = c.String(),
                        modelo = c.String(),
                        porta = c.Int(nullable: false),
                        ativo = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            // nome and url may be null, but ativo is required and the id comes from the caller.
            CreateTable(
                "dbo.Camera",
                c => new
                    {
                        id = c.Int(nullable: false),
                        nome = c.String(),
                        url = c.String(),
                        ativo = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            // The key is an identity again; usuarioCadastro is capped at 128 characters, the same
            // width as UsuarioSistemaRonda.userName, but no constraint links the two, and apart
            // from the key only dataCadastro and ativo are required.
            CreateTable(
                "dbo.Pessoa",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        unidadeId = c.Int(),
                        nome = c.String(),
                        documento = c.String(),
                        telefone = c.String(),
                        email = c.String(),
                        usuarioCadastro = c.String(maxLength: 128),
                        tipoPessoa = c.Int(),
                        dataNascimento = c.DateTime(),
                        placa = c.String(),
                        modelo = c.String(),
                        cor = c.String(),
                        numeroCartao = c.Int(),
                        foto = c.String(),
                        observacao = c.String(),
                        empresa = c.String(),
                        bloqueado = c.Boolean(),
                        visitante = c.Boolean(),
                        prestador = c.Boolean(),
                        dataCadastro = c.DateTime(nullable: false),
                        dataValidade = c.DateTime(),
                        ativo = c.Boolean(nullable: false),
                        biometria1 = c.String(),
                        biometria2 = c.String(),
                        qrCode = c.String(),
                    })
                .PrimaryKey(t => t.id);
            
            // The key is the userName string itself, limited to 128 characters; in SQL Server an
            // unbounded nvarchar(max) column cannot serve as a key or index column, so that limit
            // is what allows this key and the foreign key pointing at it.
            CreateTable(
                "dbo.UsuarioSistemaRonda",
                c => new
                    {
                        userName = c.String(nullable: false, maxLength: 128),
                        password = c.String(),
                    })
                .PrimaryKey(t => t.userName);
            
            // equipamentoId is a nullable plain integer, so a reader can be stored without any
            // equipment row; entrada and ativo are required flags.
            CreateTable(
                "dbo.Leitora",
                c => new
                    {
                        id = c.Int(nullable: false),
                        descricao = c.String(),
                        entrada = c.Boolean(nullable: false),
                        equipamentoId = c.Int(),
                        ativo = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            // Ids are supplied by the application, and apart from the key only ativo is required.
            CreateTable(
                "dbo.Unidade",
                c => new
                    {
                        id = c.Int(nullable: false),
                        bloco = c.String(),
                        numero = c.String(),
                        descricao = c.String(),
                        telefone = c.String(),
                        responsavel = c.String(),
                        email = c.String(),
                        ativo = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            // roleId alone is the key and is not an identity, so each row names at most one user
            // and ids are supplied by the caller; userName may be null, is indexed for lookups by
            // user, and must match an existing UsuarioSistemaRonda.userName when set.
            CreateTable(
                "dbo.UsuarioSistemaRondaRoles",
                c => new
                    {
                        roleId = c.Int(nullable: false),
                        roleName = c.String(),
                        userName = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.roleId)
                .ForeignKey("dbo.UsuarioSistemaRonda", t => t.userName)
                .Index(t => t.userName);
            
        }
        
        /// <summary>
        /// Undoes Up in reverse order, so the table holding the foreign key goes before the table
        /// it points to; all data in these tables is lost.
        /// </summary>
        public override void Down()
        {
            // The key and its index are removed explicitly before their table, leaving nothing
            // that points into UsuarioSistemaRonda when that table is dropped below.
            DropForeignKey("dbo.UsuarioSistemaRondaRoles", "userName", "dbo.UsuarioSistemaRonda");
            DropIndex("dbo.UsuarioSistemaRondaRoles", new[] { "userName" });
            DropTable("dbo.UsuarioSistemaRondaRoles");
            // Apart from UsuarioSistemaRonda, none of the remaining tables is referenced by
            // another, so their order only mirrors Up in reverse.
            DropTable("dbo.Unidade");
            DropTable("dbo.Leitora");
            // Dropped only after UsuarioSistemaRondaRoles, because as long as that table existed
            // its foreign key pointed here.
            DropTable("dbo.UsuarioSistemaRonda");
            DropTable("dbo.Pessoa");
            DropTable("dbo.Camera");
            DropTable("dbo.Equipamento");
            DropTable("dbo.Autorizacao");
            DropTable("dbo.TimeoutTentativasUsuarioSistemaRonda");
            DropTable("dbo.LogOperacao");
            DropTable("dbo.TipoOperacao");
            DropTable("dbo.LogSistema");
            DropTable("dbo.Operacao");
            DropTable("dbo.Colaborador");
        }
    }
}
