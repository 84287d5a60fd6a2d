/*
 * Runs two cycles of SincronizacaoDados.Sincronizar against a local server object and checks the
 * local database after each. Before the first cycle, Preencher loads the server's Leituras
 * dictionary with a response for each table key, and the global URL_API is pointed at that server.
 * The first cycle is expected to fill the empty database with two linked rows per table and record
 * the server's time as the last sync. The test then edits local data and the server's responses,
 * and the second cycle checks several things. It checks the posted photo, the server id written
 * back, local fields kept, the logged failure of one table and that the sync date does not
 * advance. The URL is restored and the temporary photo deleted in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using Security.Tests.DB;
using Xunit;

namespace Security.Tests.Sync
{
    /// <summary>
    /// The test shares this xUnit collection with the other database tests, so they run one at a
    /// time over the same database and the same GlobalVariables statics.
    /// </summary>
    [Collection("Banco de dados")]
    public class SincronizacaoDadosTests : IClassFixture<BancoVazio>
    {
        /// <summary>
        /// The parameter only makes xUnit build the BancoVazio fixture before the test runs; the
        /// instance is not kept.
        /// </summary>
        public SincronizacaoDadosTests(BancoVazio banco)
        {
        }

        /// <summary>
        /// Uma instalação nova (base migrada, só com os dois módulos cadastrados aqui) faz um ciclo contra
        /// o servidor central: recebe o condomínio com as configurações, os condomínios relacionados, as
        /// tabelas de que as credenciais dependem e os visitantes e veículos; no ciclo seguinte um morador
        /// cadastrado aqui vai ao servidor com a sua foto.
        /// </summary>
        [Fact]
        public void SincronizarBaseVaziaRecebeCondominioETabelasEDepoisEnviaFotoDoMorador()
        {
            // URL_API is a static read by other tests in the collection, so its value is saved
            // here and put back in the finally block.
            var urlOriginal = Integrador.GlobalVariables.URL_API;
            // A Guid in "N" format gives 32 hex digits with no hyphens, so each run gets its own
            // temporary photo file.
            var foto = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            using (var servidor = new ServidorCentralSubstituto())
            {
                try
                {
                    // Every table key must have a response before the first cycle reads from the
                    // server.
                    Preencher(servidor);
                    Integrador.GlobalVariables.URL_API = servidor.Url;
                    using (var db = new IntegradorDbContext())
                    {
                        // Initialize(false) brings the schema up before rows are added; the false
                        // argument skips the initializer if it already ran for this context type.
                        db.Database.Initialize(false);
                        // Only modules 501 and 502 exist locally. The server's receptor 83 belongs
                        // to module 503, so the rows hanging from it are expected to be left out.
                        db.Modulo.Add(new Modulo { modulo = 501, condominio_id = 1, nome = "Portaria", ip = "127.0.0.1", porta = 1, sincronizado = true, ativo = true, dt_insert = DateTime.Now });
                        db.Modulo.Add(new Modulo { modulo = 502, condominio_id = 1, nome = "Garagem", ip = "127.0.0.1", porta = 2, sincronizado = true, ativo = true, dt_insert = DateTime.Now });
                        db.SaveChanges();
                    }

                    SincronizacaoDados.Sincronizar();

                    using (var db = new IntegradorDbContext())
                    {
                        // The descriptions are loaded with ToList first, so StartsWith runs in
                        // memory. Any entry starting with "Sincronismo" counts as a failure and is
                        // printed by the assertion.
                        var erros = db.Log.Select(x => x.descricao).ToList().Where(x => x.StartsWith("Sincronismo")).ToList();
                        Assert.True(erros.Count == 0, string.Join("\n", erros));
                        var condominio = db.Condominio.Single();
                        // The server names differ from the local columns: signalr becomes
                        // signalr_web, avisoCorrespondencia becomes avisa_correspondencia and
                        // qrCodeCript becomes qr_code_cript.
                        Assert.Equal(new object[] { 1, "Residencial Central", true, true, true, 9, "America/Sao_Paulo", 2, true },
                            new object[] { condominio.condominio, condominio.nome, condominio.signalr_web, condominio.facial_morador, condominio.avisa_correspondencia, condominio.cond_pai, condominio.fuso_horario, condominio.qr_code_cript, condominio.pre_cadastra_visitante });
                        // The server sends ativo = true, but the local ativo column stays null;
                        // the test later stores its own text there.
                        Assert.Null(condominio.ativo);
                        // The cycle also sets the SIGNALR_WEB and ID_CONDOMINIO statics from the
                        // received configuration.
                        Assert.True(Integrador.GlobalVariables.SIGNALR_WEB);
                        Assert.Equal(1, Integrador.GlobalVariables.ID_CONDOMINIO);
                        Assert.Equal(new[] { 2, 3 }, db.CondominioRelacionado.OrderBy(x => x.condominio).Select(x => x.condominio));
                        // Local grupo values come from the server's ica_grupo field (71, 72).
                        Assert.Equal(new[] { 71, 72 }, db.Grupo.OrderBy(x => x.grupo).Select(x => x.grupo));
                        // O receptor de um módulo que esta instalação não tem fica de fora, com a sua saída e o que pende dela.
                        Assert.Equal(new[] { 81, 82 }, db.Receptor.OrderBy(x => x.receptor).Select(x => x.receptor));
                        // Output 93 hangs from receptor 83, so only 91 and 92 remain.
                        Assert.Equal(new[] { 91, 92 }, db.ReceptorSaida.OrderBy(x => x.receptor_saida).Select(x => x.receptor_saida));
                        var zonas = db.ZonaTempo.OrderBy(x => x.zona_tempo).ToList();
                        // Each time zone keeps the group it was sent with, and inicio is parsed
                        // from the string "08:00".
                        Assert.Equal(new int?[] { 71, 72 }, zonas.Select(x => x.grupo_id));
                        Assert.Equal(new TimeSpan(8, 0, 0), zonas[0].inicio);
                        Assert.Equal(new[] { "Ana Souza", "Bruno Lima" }, db.Visitante.OrderBy(x => x.visitante).Select(x => x.nome));
                        Assert.Equal(new[] { "ABC1D23", "XYZ9K87" }, db.Veiculo.OrderBy(x => x.veiculo).Select(x => x.placa));
                        // Each table should hold exactly two rows. Destinations and module users
                        // count only when visitante_id_local or modulo_id_local were filled, which
                        // shows that server ids were resolved to local rows.
                        var contagens = new[]
                        {
                            ("tipos de módulo", db.ModuloTipo.Count()), ("tipos de dispositivo", db.DispositivoTipo.Count()), ("blocos", db.Bloco.Count()), ("unidades", db.Unidade.Count()), ("áreas", db.Area.Count()), ("países", db.Pais.Count()), ("câmeras", db.Camera.Count()),
                            ("tipos de veículo", db.VeiculoTipo.Count()), ("marcas", db.VeiculoMarca.Count()), ("modelos", db.VeiculoModelo.Count()), ("cores", db.VeiculoCor.Count()),
                            ("tipos de morador", db.MoradorTipo.Count()), ("saída x grupo", db.ReceptorSaidaGrupo.Count()), ("saída x bloco", db.ReceptorSaidaBloco.Count()),
                            ("saída x área", db.ReceptorSaidaArea.Count()), ("botões virtuais", db.BotaoVirtual.Count()), ("tipos de visitante", db.VisitanteTipo.Count()),
                            ("destinos", db.VisitanteDestino.Count(x => x.visitante_id_local != null)), ("autorizações", db.AutorizacaoAcesso.Count()),
                            ("ocupantes", db.UnidadeOcupante.Count()), ("usuários dos módulos", db.MoradorModulo.Count(x => x.visitante_id_local != null && x.modulo_id_local != null)),
                            ("encomendas públicas", db.EncomendaPublica.Count()), ("etiquetas", db.EntregaEtiqueta.Count()),
                        };
                        // Any tuple listed in the failure names its table. "saída x grupo" and
                        // "botões virtuais" get three rows from the server, so a 3 here means the
                        // row tied to output 93 was kept.
                        Assert.Empty(contagens.Where(x => x.Item2 != 2));
                        // The stored value is the DataHoraCA string exactly as the server sent it.
                        Assert.Equal("2026-12-18T12:00:00", db.Parametro.Single(x => x.chave == "ultima_sincronizacao").valor);

                        // Para o próximo ciclo: ajustes locais do condomínio e um morador cadastrado aqui, com foto.
                        condominio.operar_offline = true;
                        // Both values are set locally so the second cycle can show it does not
                        // overwrite them.
                        condominio.ativo = "licença local";
                        File.WriteAllBytes(foto, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
                        var pessoa = new Pessoa { condominio_id = 1, nome = "Carlos Dias", foto = foto, ativo = true, dt_insert = DateTime.Now };
                        db.Pessoa.Add(pessoa);
                        // Saving first fills pessoa.id_local, which the resident row below points
                        // to.
                        db.SaveChanges();
                        // The resident has no server id yet; the next cycle must send it and store
                        // the id the server returns.
                        db.Morador.Add(new Morador { condominio_id = 1, pessoa_id_local = pessoa.id_local, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now, origem = "CA" });
                        db.SaveChanges();
                    }
                    // The reply to the PessoaCA post carries the server ids, morador 77 and pessoa
                    // 88.
                    servidor.Envios["PessoaCA"] = new { morador = 77, pessoa = 88 };
                    // Uma tabela que falha fica no log e não para as outras, mas a data do último sincronismo não anda.
                    servidor.Leituras.Remove("GrupoCA");
                    servidor.Leituras["DataHoraCA"] = new { dataHora = "2026-12-18T13:00:00" };
                    servidor.Leituras["VisitanteCA"] = new { numeroRegistro = 1, listaVisitante = new[] { new { visitante = 301, cond = 1, nome = "Ana Souza Lima", documento = "111", tipo = 1, ativo = true } } };

                    SincronizacaoDados.Sincronizar();

                    // Single requires exactly one FotoCA post. Its morador value is 77, taken from
                    // the PessoaCA reply, so the photo is sent after the resident gets its server
                    // id.
                    var enviada = servidor.Recebidos.Single(x => x.Key == "FotoCA").Value;
                    Assert.Equal(77, (int)enviada["foto"]["morador"]);
                    // The photo travels as the Base64 of the file's bytes.
                    Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(foto)), (string)enviada["foto"]["fotoBase64"]);
                    using (var db = new IntegradorDbContext())
                    {
                        Assert.Equal(77, db.Morador.Single().morador);
                        var condominio = db.Condominio.Single();
                        // The local edits survive the second cycle, and nome still matches what
                        // the server sent.
                        Assert.Equal(new object[] { true, "licença local", "Residencial Central" }, new object[] { condominio.operar_offline, condominio.ativo, condominio.nome });
                        Assert.Single(db.Log.Where(x => x.descricao.StartsWith("Sincronismo - Recebendo grupos:")));
                        Assert.Equal(new[] { "Ana Souza Lima", "Bruno Lima" }, db.Visitante.OrderBy(x => x.visitante).Select(x => x.nome));
                        Assert.Equal("2026-12-18T12:00:00", db.Parametro.Single(x => x.chave == "ultima_sincronizacao").valor);
                    }
                }
                finally
                {
                    Integrador.GlobalVariables.URL_API = urlOriginal;
                    // File.Delete does not throw when the file is missing, so cleanup works even
                    // if the test failed before writing it.
                    File.Delete(foto);
                }
            }
        }

        /// <summary>
        /// Duas linhas por tabela, ligadas entre si como o servidor as manda.
        /// </summary>
        private static void Preencher(ServidorCentralSubstituto servidor)
        {
            // A fixed date keeps the date fields in the responses the same on every run.
            var hoje = new DateTime(2026, 12, 18, 8, 0, 0);
            var l = servidor.Leituras;
            // This value is what ends up as ultima_sincronizacao after a cycle that succeeds.
            l["DataHoraCA"] = new { dataHora = "2026-12-18T12:00:00" };
            // configCondominio is an empty array, so only the main configuration object is
            // received.
            l["ConfiguracaoCA"] = new
            {
                configuracao = new
                {
                    condominio = 1, condominioNome = "Residencial Central", condominioNomeCurto = "Central", tipoCartao = 1, facilityCode = 123, cadastradorPadraoLinear = true,
                    timeoutPassagem = 30, controleAcesso = true, autorizacaoAcesso = true, uf = "SP", controleVagas = false, facialMorador = true, qrCodeCript = 2,
                    avisoCorrespondencia = true, signalr = true, cond_pai = 9, preCadastraVisitante = true, fuso_horario = "America/Sao_Paulo", ativo = true
                },
                configCondominio = new object[0]
            };
            // Some keys answer with a count and a named list and others with a bare array; the
            // test gives each table the shape shown here.
            l["CondominioRelacionadoCA"] = new { numeroRegistro = 2, listaCondominioRelacionado = new[] { new { condominio = 2, nome = "Jardins", cond_pai = 9 }, new { condominio = 3, nome = "Bosque", cond_pai = 9 } } };
            l["ModuloTipoCA"] = new[] { new { modulo_tipo = 1, nome = "Controladora" }, new { modulo_tipo = 2, nome = "Leitor facial" } };
            l["DispositivoTipoCA"] = new[] { new { ica_dispositivo_tipo = 1, nome = "Cartão" }, new { ica_dispositivo_tipo = 2, nome = "Biometria" } };
            l["BlocoCA"] = new { numeroRegistro = 2, listaBloco = new[] { new { condominio = 1, bloco = 10, nome = "Torre A", ativo = true }, new { condominio = 1, bloco = 11, nome = "Torre B", ativo = true } } };
            l["UnidadeCA"] = new { numeroRegistro = 2, listaUnidade = new[] { new { cond = 1, unidade = 101, bloco = 10, nome = "101", ativo = true }, new { cond = 1, unidade = 102, bloco = 11, nome = "102", ativo = true } } };
            l["RecursoCA"] = new[] { new { recurso = 31, cond = 1, nome = "Piscina", ativo = true }, new { recurso = 32, cond = 1, nome = "Salão", ativo = true } };
            l["PaisCA"] = new[] { new { pais = "BR", nome = "Brasil" }, new { pais = "AR", nome = "Argentina" } };
            l["CameraCA"] = new[] { new { camera = 41, nome = "Portão", ip = "127.0.0.1", ativo = true }, new { camera = 42, nome = "Garagem", ip = "127.0.0.1", ativo = true } };
            // Person, resident and device keys answer with empty objects, so the first cycle gets
            // none of them; the test checks no rows for these.
            l["PessoaCA"] = new { };
            l["MoradorCA"] = new { };
            l["DispositivoCA"] = new { };
            l["VeiculoTipoCA"] = new[] { new { tipo = 1, nome = "Carro" }, new { tipo = 2, nome = "Moto" } };
            l["VeiculoMarcaCA"] = new[] { new { marca = 11, nome = "Fiat", tipo = 1 }, new { marca = 12, nome = "Honda", tipo = 2 } };
            l["VeiculoModeloCA"] = new { numeroRegistro = 2, listaVeiculoModelo = new[] { new { modelo = 21, nome = "Uno", tipo = 1, marca = 11 }, new { modelo = 22, nome = "CG", tipo = 2, marca = 12 } } };
            l["VeiculoCorCA"] = new[] { new { cor = 1, nome = "Prata" }, new { cor = 2, nome = "Preta" } };
            l["VeiculoCA"] = new { numeroRegistro = 2, listaVeiculo = new[] { new { veiculo = 61, cond = 1, tipo = 1, marca = 11, modelo = 21, cor = 1, placa = "ABC1D23", ativo = true }, new { veiculo = 62, cond = 1, tipo = 2, marca = 12, modelo = 22, cor = 2, placa = "XYZ9K87", ativo = true } } };
            l["MoradorTipoCA"] = new[] { new { morador_tipo = 1, nome = "Proprietário", ativo = true }, new { morador_tipo = 2, nome = "Inquilino", ativo = true } };
            l["GrupoCA"] = new[] { new { ica_grupo = 71, cond = 1, nome = "Moradores", ativo = true }, new { ica_grupo = 72, cond = 1, nome = "Visitantes", ativo = true } };
            // The third receptor points to module 503, which this database does not have.
            l["ReceptorCA"] = new[] { new { ica_receptor = 81, ica_modulo = 501, receptor_numero = 1, nome = "Leitor portaria", ativo = true }, new { ica_receptor = 82, ica_modulo = 502, receptor_numero = 1, nome = "Leitor garagem", ativo = true }, new { ica_receptor = 83, ica_modulo = 503, receptor_numero = 1, nome = "Leitor de outra instalação", ativo = true } };
            l["ReceptorSaidaCA"] = new[] { new { ica_receptor_saida = 91, ica_receptor = 81, nome = "Portão social", saida = 1, recurso = 31, ativo = true }, new { ica_receptor_saida = 92, ica_receptor = 82, nome = "Portão garagem", saida = 1, recurso = 32, ativo = true }, new { ica_receptor_saida = 93, ica_receptor = 83, nome = "Portão de outra instalação", saida = 1, recurso = 32, ativo = true } };
            // Row 3 links output 93 to a group, so it should be dropped with that output, leaving
            // two.
            l["ReceptorSaidaGrupoCA"] = new[] { new { receptor_saida_grupo = 1, receptor_saida = 91, grupo = 71 }, new { receptor_saida_grupo = 2, receptor_saida = 92, grupo = 72 }, new { receptor_saida_grupo = 3, receptor_saida = 93, grupo = 72 } };
            l["ReceptorSaidaBlocoCA"] = new[] { new { receptor_saida_bloco = 1, receptor_saida = 91, bloco = 10 }, new { receptor_saida_bloco = 2, receptor_saida = 92, bloco = 11 } };
            // area_id values 31 and 32 are the ids of the two RecursoCA entries.
            l["ReceptorSaidaAreaCA"] = new[] { new { receptor_saida_area = 1, receptor_saida_id = 91, area_id = 31 }, new { receptor_saida_area = 2, receptor_saida_id = 92, area_id = 32 } };
            // Button 3 fires output 93 and is expected to be left out like it.
            l["BotaoVirtualCA"] = new[] { new { ica_botao = 1, nome = "Abertura", saida = 91, tempo_acionamento = 3, condominio_id = 1 }, new { ica_botao = 2, nome = "Saída", saida = 92, tempo_acionamento = 3, condominio_id = 1 }, new { ica_botao = 3, nome = "Outra", saida = 93, tempo_acionamento = 3, condominio_id = 1 } };
            l["VisitanteTipoCA"] = new[] { new { oco_tipo_condominio_id = 1001, visitante_tipo = 1, nome = "Visitante", cond = 1 }, new { oco_tipo_condominio_id = 1002, visitante_tipo = 2, nome = "Prestador", cond = 1 } };
            l["VisitanteCA"] = new { numeroRegistro = 2, listaVisitante = new[] { new { visitante = 301, cond = 1, nome = "Ana Souza", documento = "111", tipo = 1, ativo = true }, new { visitante = 302, cond = 1, nome = "Bruno Lima", documento = "222", tipo = 2, ativo = true } } };
            l["VisitanteDestinoCA"] = new { numeroRegistro = 2, listaVisitanteDestino = new[] { new { visitante_destino = 401, visitante = 301, tipo = 1, destino_unidade = 101, dt_inicio = hoje }, new { visitante_destino = 402, visitante = 302, tipo = 1, destino_unidade = 102, dt_inicio = hoje } } };
            l["AutorizacaoAcessoCA"] = new { numeroRegistro = 2, listaAutorizacaoAcesso = new[] { new { autorizacao = 501, cond = 1, unidade = 101, nome = "Carla", dthora = hoje, ativo = true }, new { autorizacao = 502, cond = 1, unidade = 102, nome = "Davi", dthora = hoje, ativo = true } } };
            l["ZonaTempoCA"] = new { numeroRegistro = 2, listaZonaTempo = new[] { new { zona_tempo = 601, cond = 1, ica_grupo = 71, saida = 91, str_inicio = "08:00", str_fim = "18:00", segunda = true, ativo = true }, new { zona_tempo = 602, cond = 1, ica_grupo = 72, saida = 92, str_inicio = "00:00", str_fim = "23:59", segunda = true, ativo = true } } };
            l["UnidadeOcupanteCA"] = new { numeroRegistro = 2, listaUnidadeOcupante = new[] { new { unidade_ocupante = 701, unidade = 101, dt_hora = hoje }, new { unidade_ocupante = 702, unidade = 102, dt_hora = hoje } } };
            l["MoradorModuloCA"] = new { numeroRegistro = 2, listaMoradorModulo = new[] { new { morador_modulo = 801, cond = 1, userid_controlid = 5001L, visitante = 301, modulo_id = 501 }, new { morador_modulo = 802, cond = 1, userid_controlid = 5002L, visitante = 302, modulo_id = 502 } } };
            l["EncomendaPublicaCA"] = new[] { new { encomenda_publica = 901, dt_hora = hoje, cond = 1, status = 0 }, new { encomenda_publica = 902, dt_hora = hoje, cond = 1, status = 1 } };
            // This response also carries a sucesso flag, and each label names one of the two local
            // modules.
            l["EntregaEtiquetaCA"] = new { sucesso = true, numeroRegistro = 2, listaEntregaEtiqueta = new[] { new { entregas_etiqueta = 1001, bloco_nome = "Torre A", unidade_nome = "101", pessoa_nome = "Ana", dthora = hoje, ica_modulo = 501 }, new { entregas_etiqueta = 1002, bloco_nome = "Torre B", unidade_nome = "102", pessoa_nome = "Bruno", dthora = hoje, ica_modulo = 502 } } };
        }
    }
}
