namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.AutorizacaoAcesso",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        id = c.Int(nullable: false),
                        unidade_id = c.Int(),
                        pessoa_id = c.Int(),
                        visitante_id = c.Int(),
                        visitante_id_local = c.Int(),
                        autorizacao_acesso = c.String(),
                        empresa = c.String(),
                        inicio = c.DateTime(),
                        fim = c.DateTime(),
                        ultima_alteracao = c.DateTime(nullable: false),
                        atualizado = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Unidade", t => t.unidade_id)
                .ForeignKey("dbo.Visitante", t => t.visitante_id_local)
                .Index(t => t.autorizacao_acesso, unique: true)
                .Index(t => t.unidade_id)
                .Index(t => t.visitante_id_local);
            
            CreateTable(
                "dbo.Unidade",
                c => new
                    {
                        unidade = c.Int(nullable: false),
                        bloco_id = c.Int(nullable: false),
                        sigla = c.String(),
                        bloco = c.String(),
                        descricao = c.String(),
                        unidade_total = c.Int(nullable: false),
                        torre = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.unidade)
                .ForeignKey("dbo.Bloco", t => t.bloco_id, cascadeDelete: true)
                .Index(t => t.bloco_id);
            
            CreateTable(
                "dbo.Bloco",
                c => new
                    {
                        bloco = c.Int(nullable: false),
                        sigla = c.String(),
                        descricao = c.String(),
                        area_comum = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.bloco);
            
            CreateTable(
                "dbo.Visitante",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        visitante = c.Int(),
                        nome = c.String(),
                        email = c.String(),
                        celular = c.String(),
                        telefone = c.String(),
                        documento_uf_id = c.String(maxLength: 128),
                        ultima_visita_unidade_id = c.Int(),
                        nascimento = c.DateTime(),
                        documento_008 = c.String(),
                        documento_rg = c.String(),
                        documento_cnh = c.String(),
                        visitante_tipo_id = c.Int(),
                        arquivo_biometria1 = c.String(),
                        arquivo_biometria2 = c.String(),
                        arquivo_foto1 = c.String(),
                        reconhecimento_facial_habilitado = c.Boolean(),
                        calculo_dactiloscopico_habilitado = c.Boolean(),
                        reconhecimento_veicular_habilitado = c.Boolean(),
                        ultima_alteracao = c.DateTime(nullable: false),
                        sincronizado = c.DateTime(),
                        atualizado = c.Boolean(nullable: false),
                        arquivo_foto2 = c.String(),
                        visitante_tipo = c.String(),
                        unidade = c.String(),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Estado", t => t.documento_uf_id)
                .ForeignKey("dbo.Unidade", t => t.ultima_visita_unidade_id)
                .ForeignKey("dbo.VisitanteTipo", t => t.visitante_tipo_id)
                .Index(t => t.visitante, unique: true)
                .Index(t => t.documento_uf_id)
                .Index(t => t.ultima_visita_unidade_id)
                .Index(t => t.visitante_tipo_id);
            
            CreateTable(
                "dbo.Estado",
                c => new
                    {
                        sigla = c.String(nullable: false, maxLength: 128),
                        estado = c.String(),
                    })
                .PrimaryKey(t => t.sigla);
            
            CreateTable(
                "dbo.VisitanteTipo",
                c => new
                    {
                        visitante_tipo = c.Int(nullable: false),
                        descricao = c.String(),
                        permitido = c.Boolean(nullable: false),
                        permanencia_maxima = c.Int(),
                        permanencia = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.visitante_tipo);
            
            CreateTable(
                "dbo.Camera",
                c => new
                    {
                        camera = c.Int(nullable: false),
                        nome = c.String(),
                        url = c.String(),
                        clipboard = c.String(),
                        login = c.String(),
                        senha = c.String(),
                        intervalo = c.String(),
                        remover = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.camera);
            
            CreateTable(
                "dbo.Condominio",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        nome = c.String(),
                        dias = c.Int(nullable: false),
                        apelido = c.String(),
                        controla_visitante_anual = c.Boolean(nullable: false),
                        controla_visitante_auditoria = c.Int(),
                        bloqueia_cadastro = c.Boolean(nullable: false),
                        fuso_horario = c.String(),
                        bloqueia_cadastro_transferencia = c.Boolean(nullable: false),
                        permite_cadastro_origem_transferencia = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local);
            
            CreateTable(
                "dbo.Dispositivo",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        dispositivo = c.Int(),
                        grupo_id = c.Int(),
                        modulo_tipo_id = c.Int(),
                        unidade_id = c.Int(),
                        morador_id_local = c.Int(),
                        visitante_id_local = c.Int(),
                        inicio = c.DateTime(),
                        fim = c.DateTime(),
                        tipo_id = c.Int(nullable: false),
                        serial = c.String(),
                        apelido = c.String(),
                        _tag = c.Binary(),
                        _face = c.Binary(),
                        dispositivo_tipo = c.String(),
                        dispositivo_tag = c.String(),
                        infravermelho = c.Int(),
                        triplice_fator = c.Int(),
                        dispositivo_registro_ponto = c.String(),
                        desligado = c.DateTime(),
                        reconhecimento_facial = c.Boolean(),
                        ultimo_acesso = c.DateTime(),
                        ultimo_evento = c.DateTime(),
                        remover = c.Boolean(nullable: false),
                        ultima_alteracao = c.DateTime(nullable: false),
                        sincronizado = c.DateTime(),
                        atualizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Grupo", t => t.grupo_id)
                .ForeignKey("dbo.ModuloTipo", t => t.modulo_tipo_id)
                .ForeignKey("dbo.Morador", t => t.morador_id_local)
                .ForeignKey("dbo.DispositivoTipo", t => t.tipo_id, cascadeDelete: true)
                .ForeignKey("dbo.Unidade", t => t.unidade_id)
                .ForeignKey("dbo.Visitante", t => t.visitante_id_local)
                .Index(t => t.dispositivo, unique: true)
                .Index(t => t.morador_id_local)
                .Index(t => t.unidade_id)
                .Index(t => t.visitante_id_local)
                .Index(t => t.tipo_id)
                .Index(t => t.modulo_tipo_id)
                .Index(t => t.grupo_id);
            
            CreateTable(
                "dbo.Grupo",
                c => new
                    {
                        grupo = c.Int(nullable: false),
                        controle_acesso = c.Int(nullable: false),
                        descricao = c.String(),
                        sigla = c.String(),
                        veiculo_cor_permitido = c.Boolean(nullable: false),
                        tag_permitido = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.grupo);
            
            CreateTable(
                "dbo.ModuloTipo",
                c => new
                    {
                        modulo_tipo = c.Int(nullable: false),
                        descricao = c.String(),
                    })
                .PrimaryKey(t => t.modulo_tipo);
            
            CreateTable(
                "dbo.Morador",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        morador = c.Int(),
                        pessoa_id_local = c.Int(),
                        veiculo_id_local = c.Int(),
                        procurador = c.Int(),
                        responsavel = c.Int(),
                        unidade_id = c.Int(nullable: false),
                        morador_tipo_id = c.Int(nullable: false),
                        ausente = c.Boolean(),
                        tag_permitido = c.Boolean(nullable: false),
                        ultima_alteracao = c.DateTime(nullable: false),
                        sincronizado = c.DateTime(),
                        atualizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.MoradorTipo", t => t.morador_tipo_id, cascadeDelete: true)
                .ForeignKey("dbo.Pessoa", t => t.pessoa_id_local)
                .ForeignKey("dbo.Unidade", t => t.unidade_id, cascadeDelete: true)
                .ForeignKey("dbo.Veiculo", t => t.veiculo_id_local)
                .Index(t => t.morador, unique: true)
                .Index(t => t.pessoa_id_local)
                .Index(t => t.veiculo_id_local)
                .Index(t => t.unidade_id)
                .Index(t => t.morador_tipo_id);
            
            CreateTable(
                "dbo.MoradorTipo",
                c => new
                    {
                        morador_tipo = c.Int(nullable: false),
                        descricao = c.String(),
                        sigla = c.String(),
                        prioridade = c.Int(nullable: false),
                        qrcode = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.morador_tipo);
            
            CreateTable(
                "dbo.Pessoa",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        pessoa = c.Int(),
                        nome = c.String(),
                        email = c.String(),
                        celular = c.String(),
                        contato1 = c.String(),
                        nascimento = c.DateTime(),
                        contato2 = c.String(),
                        mostrar_celular = c.Boolean(nullable: false),
                        contato3 = c.String(),
                        empresa = c.String(),
                        blacklist = c.Boolean(nullable: false),
                        ultima_alteracao = c.DateTime(nullable: false),
                        sincronizado = c.DateTime(),
                        atualizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .Index(t => t.pessoa, unique: true);
            
            CreateTable(
                "dbo.Veiculo",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        veiculo = c.Int(),
                        tipo_id = c.Int(nullable: false),
                        marca_id = c.Int(),
                        modelo_id = c.Int(),
                        cor_id = c.Int(),
                        placa = c.String(),
                        _placa = c.String(),
                        autorizado = c.Boolean(nullable: false),
                        ultima_alteracao = c.DateTime(nullable: false),
                        sincronizado = c.DateTime(),
                        atualizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.VeiculoCor", t => t.cor_id)
                .ForeignKey("dbo.VeiculoMarca", t => t.marca_id)
                .ForeignKey("dbo.VeiculoModelo", t => t.modelo_id)
                .ForeignKey("dbo.VeiculoTipo", t => t.tipo_id, cascadeDelete: true)
                .Index(t => t.veiculo, unique: true)
                .Index(t => t.tipo_id)
                .Index(t => t.marca_id)
                .Index(t => t.modelo_id)
                .Index(t => t.cor_id);
            
            CreateTable(
                "dbo.VeiculoCor",
                c => new
                    {
                        cor = c.Int(nullable: false),
                        sigla = c.String(),
                        descricao = c.String(),
                    })
                .PrimaryKey(t => t.cor);
            
            CreateTable(
                "dbo.VeiculoMarca",
                c => new
                    {
                        marca = c.Int(nullable: false),
                        descricao = c.String(),
                        sigla = c.String(),
                        tipo_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.marca)
                .ForeignKey("dbo.VeiculoTipo", t => t.tipo_id, cascadeDelete: true)
                .Index(t => t.tipo_id);
            
            CreateTable(
                "dbo.VeiculoTipo",
                c => new
                    {
                        tipo = c.Int(nullable: false),
                        descricao = c.String(),
                    })
                .PrimaryKey(t => t.tipo);
            
            CreateTable(
                "dbo.VeiculoModelo",
                c => new
                    {
                        modelo = c.Int(nullable: false),
                        marca_id = c.Int(),
                        descricao = c.String(),
                    })
                .PrimaryKey(t => t.modelo)
                .ForeignKey("dbo.VeiculoMarca", t => t.marca_id)
                .Index(t => t.marca_id);
            
            CreateTable(
                "dbo.DispositivoTipo",
                c => new
                    {
                        dispositivo_tipo = c.Int(nullable: false),
                        descricao = c.String(),
                    })
                .PrimaryKey(t => t.dispositivo_tipo);
            
            CreateTable(
                "dbo.DispositivoModulo",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        id = c.Int(),
                        dispositivo_id = c.Int(),
                        dispositivo_id_local = c.Int(nullable: false),
                        modulo_id = c.Int(nullable: false),
                        zerado = c.Boolean(nullable: false),
                        firmware = c.Int(nullable: false),
                        leitora = c.Int(nullable: false),
                        serial = c.String(),
                        data_zerado = c.DateTime(),
                        ultima_alteracao = c.DateTime(nullable: false),
                        sincronizado = c.DateTime(),
                        atualizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Dispositivo", t => t.dispositivo_id_local, cascadeDelete: true)
                .ForeignKey("dbo.Modulo", t => t.modulo_id, cascadeDelete: true)
                .Index(t => t.dispositivo_id_local)
                .Index(t => t.modulo_id);
            
            CreateTable(
                "dbo.Modulo",
                c => new
                    {
                        modulo = c.Int(nullable: false),
                        local = c.String(),
                        ip = c.String(),
                        porta = c.Int(nullable: false),
                        modulo_tipo_id = c.Int(),
                        desligado = c.Boolean(),
                        firmware = c.Int(),
                        conectado = c.Boolean(),
                        modo = c.Int(),
                        ativo = c.Boolean(nullable: false),
                        dsn = c.String(),
                        modelo = c.String(),
                        configuracao = c.Binary(),
                        dispositivo_por_leitora = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.modulo)
                .ForeignKey("dbo.ModuloTipo", t => t.modulo_tipo_id)
                .Index(t => t.modulo_tipo_id);
            
            CreateTable(
                "dbo.Log",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        modulo_tipo_id = c.Int(),
                        modulo_id = c.String(),
                        dispositivo_id = c.String(),
                        evento_id = c.Int(),
                        nsr = c.Int(nullable: false),
                        json = c.String(),
                        data = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.ModuloTipo", t => t.modulo_tipo_id)
                .Index(t => t.modulo_tipo_id);
            
            CreateTable(
                "dbo.Ocorrencia",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        ocorrencia = c.Int(),
                        dispositivo_id = c.Int(),
                        dispositivo_id_local = c.Int(),
                        morador_id = c.Int(),
                        morador_id_local = c.Int(),
                        unidade_id = c.Int(),
                        visitante_id = c.Int(),
                        visitante_id_local = c.Int(),
                        tipo = c.Int(),
                        inicio = c.DateTime(),
                        fim = c.DateTime(),
                        resolvido = c.Boolean(nullable: false),
                        ultima_alteracao = c.DateTime(nullable: false),
                        sincronizado = c.DateTime(),
                        atualizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Dispositivo", t => t.dispositivo_id_local)
                .ForeignKey("dbo.Morador", t => t.morador_id_local)
                .ForeignKey("dbo.Unidade", t => t.unidade_id)
                .ForeignKey("dbo.Visitante", t => t.visitante_id_local)
                .Index(t => t.ocorrencia, unique: true)
                .Index(t => t.visitante_id_local)
                .Index(t => t.unidade_id)
                .Index(t => t.morador_id_local)
                .Index(t => t.dispositivo_id_local);
            
            CreateTable(
                "dbo.Parametro",
                c => new
                    {
                        chave = c.String(nullable: false, maxLength: 128),
                        valor = c.String(),
                    })
                .PrimaryKey(t => t.chave);
            
            CreateTable(
                "dbo.Receptor",
                c => new
                    {
                        receptor = c.Int(nullable: false),
                        modulo_id = c.Int(nullable: false),
                        descricao = c.String(),
                        protocolo = c.Int(nullable: false),
                        serial = c.String(),
                        selecionado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.receptor)
                .ForeignKey("dbo.Modulo", t => t.modulo_id, cascadeDelete: true)
                .Index(t => t.modulo_id);
            
            CreateTable(
                "dbo.ReceptorSaida",
                c => new
                    {
                        receptor_saida = c.Int(nullable: false),
                        receptor_id = c.Int(nullable: false),
                        descricao = c.String(),
                        apelido = c.String(),
                        saida = c.Int(nullable: false),
                        ativo = c.Boolean(nullable: false),
                        tempo = c.Int(nullable: false),
                        data_hora = c.Boolean(nullable: false),
                        motivo = c.Boolean(nullable: false),
                        usuario = c.Boolean(nullable: false),
                        selecionado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.receptor_saida)
                .ForeignKey("dbo.Receptor", t => t.receptor_id, cascadeDelete: true)
                .Index(t => t.receptor_id);
            
            CreateTable(
                "dbo.ReceptorSaidaGrupo",
                c => new
                    {
                        receptor_saida_grupo = c.Int(nullable: false),
                        receptor_saida_id = c.Int(nullable: false),
                        grupo_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.receptor_saida_grupo)
                .ForeignKey("dbo.Grupo", t => t.grupo_id, cascadeDelete: true)
                .ForeignKey("dbo.ReceptorSaida", t => t.receptor_saida_id, cascadeDelete: true)
                .Index(t => t.receptor_saida_id)
                .Index(t => t.grupo_id);
            
        }
    }
}
