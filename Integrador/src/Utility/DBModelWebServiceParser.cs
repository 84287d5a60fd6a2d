/*
 * Converts entity objects from MiveMex.DB.Model into the request models of
 * Integrador.Sincronismo.Models, mostly by copying fields one to one under new property names.
 * Each method is static and keeps no state. Most take one entity and return a new model.
 * ParsePessoa and ParseVeiculo combine a record with its Morador row, and the Post helpers wrap a
 * list or a single item in an envelope object. Along the way some nullable keys are flattened with
 * GetValueOrDefault, some dates become "s"-pattern text, and binary fingerprints or images become
 * Base64. Only two paths read beyond their arguments: ParseVisitante asks GaleriaRepository for
 * image bytes, and the error-log builders read the logged-in person and the version from
 * GlobalVariables.
 */
using Integrador.Sincronismo.Models;
using MiveMex.DB.Repository;
using System;
using System.Collections.Generic;
using DB_Autorizacao = MiveMex.DB.Model.AutorizacaoAcesso;
using DB_Dispositivo = MiveMex.DB.Model.Dispositivo;
using DB_Ocorrencia = MiveMex.DB.Model.Ocorrencia;

namespace Integrador.Utility
{
    /// <summary>
    /// Static mapping helpers with no fields. Each call builds a fresh model, so results never
    /// share instances with each other or with the entity passed in.
    /// </summary>
    public class DBModelWebServiceParser
    {
        /// <summary>
        /// Copies an access-authorization entity field by field, with no defaulting or conversion.
        /// Several properties are renamed on the way: observacao becomes obs, the veiculo_* columns
        /// become VeiMarcaModelo, VeiCor and VeiPlaca, visitante_tipo_id becomes visitante_tipo,
        /// and the local row key id_local is sent as id_integrador.
        /// </summary>
        public static Integrador.Sincronismo.Models.AutorizacaoAcesso ParseAutorizacaoAcesso(DB_Autorizacao dbAutorizacaoAcesso)
        {
            Integrador.Sincronismo.Models.AutorizacaoAcesso autorizacaoAcesso = new Integrador.Sincronismo.Models.AutorizacaoAcesso
            {
                cond = dbAutorizacaoAcesso.condominio_id,
                autorizacao = dbAutorizacaoAcesso.autorizacao_acesso,
                unidade = dbAutorizacaoAcesso.unidade_id,
                area = dbAutorizacaoAcesso.area_id,
                visitante = dbAutorizacaoAcesso.visitante_id,
                reserva = dbAutorizacaoAcesso.reserva_id,
                nome = dbAutorizacaoAcesso.nome,
                documento_tipo = dbAutorizacaoAcesso.documento_tipo,
                documento = dbAutorizacaoAcesso.documento,
                dt_inicio = dbAutorizacaoAcesso.dt_inicio,
                dt_fim = dbAutorizacaoAcesso.dt_fim,
                dthora = dbAutorizacaoAcesso.dthora,
                pessoa = dbAutorizacaoAcesso.pessoa,
                obs = dbAutorizacaoAcesso.observacao,
                ativo = dbAutorizacaoAcesso.ativo,
                VeiMarcaModelo = dbAutorizacaoAcesso.veiculo_marca_modelo,
                VeiCor = dbAutorizacaoAcesso.veiculo_cor,
                VeiPlaca = dbAutorizacaoAcesso.veiculo_placa,
                visitante_tipo = dbAutorizacaoAcesso.visitante_tipo_id,
                interfonar = dbAutorizacaoAcesso.interfonar,
                status = dbAutorizacaoAcesso.status,
                id_integrador = dbAutorizacaoAcesso.id_local
            };

            return autorizacaoAcesso;
        }

        /// <summary>
        /// Builds the sync visitor from a visitor entity. Most fields are straight copies. The
        /// photo is resolved to Base64 text, which may call into GaleriaRepository, and the
        /// nullable visitante key is flattened to a plain value.
        /// </summary>
        public static Integrador.Sincronismo.Models.Visitante ParseVisitante(MiveMex.DB.Model.Visitante dbVisitante)
        {
            Integrador.Sincronismo.Models.Visitante visitante = new Integrador.Sincronismo.Models.Visitante();

            visitante.ativo = dbVisitante.ativo;
            visitante.autorizaVeiculo = dbVisitante.autoriza_veiculo;
            visitante.documento = dbVisitante.documento;
            visitante.documento_tipo = dbVisitante.documento_tipo;
            visitante.documento_uf = dbVisitante.documento_uf_id;
            visitante.documento_pais = dbVisitante.pais_id;
            visitante.email = dbVisitante.email;
            visitante.empresa = dbVisitante.empresa;

            // Only a foto column with visible content triggers an image lookup or conversion.
            if (!string.IsNullOrWhiteSpace(dbVisitante.foto))
            {
                string strImage = null;

                // The bytes are looked up by the visitor's id_local alone; the other arguments are
                // passed as null, null and true.
                byte[] imageByte = MiveMex.DB.Repository.GaleriaRepository.GetImageBytes(null, dbVisitante.id_local, null, true);

                if (imageByte != null)
                {
                    // Stored bytes take priority. When the repository returns any, they are
                    // Base64-encoded and the foto column itself is not used for the image.
                    strImage = Convert.ToBase64String(imageByte);
                }
                else
                {
                    // With no bytes from the repository, the foto value with every "_c" occurrence
                    // removed is handed to Util.CreateString64. For example, "abc_c.jpg" is passed
                    // as "abc.jpg".
                    strImage = Util.CreateString64(dbVisitante.foto.Replace("_c", ""));
                }

                // A null or whitespace result is not stored, so foto keeps whatever value the new
                // model started with instead of being overwritten.
                if (!String.IsNullOrWhiteSpace(strImage))
                {
                    visitante.foto = strImage;
                }
            }
            else
            {
                // A foto that is null, empty or only whitespace is copied through unchanged, with
                // no repository call.
                visitante.foto = dbVisitante.foto;
            }

            visitante.nome = dbVisitante.nome;
            visitante.obs_morador = dbVisitante.obs_morador;
            visitante.obs_portaria = dbVisitante.obs_portaria;
            visitante.telefone1 = dbVisitante.telefone1;
            visitante.telefone2 = dbVisitante.telefone2;
            // The entity's current vehicle columns are sent under the ultimo_veiculo_* names.
            visitante.ultimo_veiculo_marcamodelo = dbVisitante.veiculo_marca_modelo;
            visitante.ultimo_veiculo_placa = dbVisitante.veiculo_placa;
            visitante.ultimo_veiculo_cor = dbVisitante.veiculo_cor;
            visitante.tipo = dbVisitante.visitante_tipo_id;
            // A null visitante key becomes the default of its underlying type instead of throwing.
            visitante.visitante = dbVisitante.visitante.GetValueOrDefault();
            visitante.dentroCondominio = dbVisitante.dentro_condominio;
            // The last-visit fields are copied together, and ultima_visita_condominio_id goes out
            // as ult_visita_cond a few lines below.
            visitante.ultima_unidade_visitada = dbVisitante.ultima_visita_unidade_id;
            visitante.ult_visita_dt_ini = dbVisitante.ult_visita_dt_ini;
            visitante.ult_visita_dt_fim = dbVisitante.ult_visita_dt_fim;
            visitante.ult_visita_finalizada = dbVisitante.ult_visita_finalizada;
            visitante.ult_visita_cond = dbVisitante.ultima_visita_condominio_id;
            visitante.interfonar = dbVisitante.interfonar;
            visitante.endereco = dbVisitante.endereco;
            visitante.dt_nascimento = dbVisitante.dt_nascimento;
            visitante.end_numero = dbVisitante.endereco_numero;
            visitante.end_bairro = dbVisitante.endereco_bairro;
            visitante.end_cep = dbVisitante.endereco_cep;
            visitante.end_estado = dbVisitante.endereco_estado;
            visitante.end_cidade = dbVisitante.endereco_cidade;
            visitante.end_obs1 = dbVisitante.endereco_observacao1;
            visitante.end_obs2 = dbVisitante.endereco_observacao2;
            visitante.end_complemento = dbVisitante.endereco_complemento;
            // The entity's pessoa is sent as usuario, and condominio_id as cond.
            visitante.usuario = dbVisitante.pessoa;
            visitante.cond = dbVisitante.condominio_id;

            return visitante;
        }

        /// <summary>
        /// Maps a visitor-destination record. The destination fields keep their meaning under
        /// shorter names, and dt_ini and pessoa_insert go out as dt_inicio and usuario.
        /// </summary>
        public static Integrador.Sincronismo.Models.VisitanteDestino ParseVisitanteDestino(MiveMex.DB.Model.VisitanteDestino dbVisitanteDestino)
        {
            // Calling .Value on visitante_id and tipo_id throws InvalidOperationException when
            // either is null, so the record must have both set. The visitante_destino key, by
            // contrast, falls back to its type's default when null.
            VisitanteDestino visitanteDestino = new VisitanteDestino
            {
                visitante = dbVisitanteDestino.visitante_id.Value,
                tipo = dbVisitanteDestino.tipo_id.Value,
                destino_tipo = dbVisitanteDestino.destino_tipo_id,
                destino_morador = dbVisitanteDestino.destino_morador_id,
                destino_unidade = dbVisitanteDestino.destino_unidade_id,
                destino_condominio = dbVisitanteDestino.destino_condominio_id,
                destino_area = dbVisitanteDestino.destino_area_id,
                destino_nome = dbVisitanteDestino.destino_nome,
                autorizado_por = dbVisitanteDestino.autorizado_por,
                dt_inicio = dbVisitanteDestino.dt_ini,
                dt_fim = dbVisitanteDestino.dt_fim,
                finalizada = dbVisitanteDestino.finalizada,
                usuario = dbVisitanteDestino.pessoa_insert,
                usuario_finalizacao = dbVisitanteDestino.pessoa_finalizacao,
                reserva = dbVisitanteDestino.reserva_id,
                condominio_origem = dbVisitanteDestino.condominio_origem,
                liberacao_status = dbVisitanteDestino.liberacao_status,
                visitante_destino = dbVisitanteDestino.visitante_destino.GetValueOrDefault()
            };

            return visitanteDestino;
        }

        /// <summary>
        /// Maps a device entity. The dispositivo key is defaulted when null, grupo_id is sent as
        /// ica_grupo, and identifiers, owner, validity dates and status follow after the
        /// fingerprint handling.
        /// </summary>
        public static Integrador.Sincronismo.Models.Dispositivo ParseDispositivo(DB_Dispositivo dbDispositivo, string operacao = "")
        {
            Integrador.Sincronismo.Models.Dispositivo dispositivo = new Integrador.Sincronismo.Models.Dispositivo
            {
                dispositivo = dbDispositivo.dispositivo.GetValueOrDefault(),
                morador = dbDispositivo.morador_id,
                unidade = dbDispositivo.unidade_id,
                visitante = dbDispositivo.visitante_id,
                device_id = dbDispositivo.device_id,
                ica_grupo = dbDispositivo.grupo_id,
                dt_ini = dbDispositivo.dt_inicio,
                dt_fim = dbDispositivo.dt_fim,
                tipo = dbDispositivo.tipo_id,
                serial = dbDispositivo.serial,
                serial_exibicao = dbDispositivo.serial_exibicao,
                serial_wiegand = dbDispositivo.serial_wiegand,
                contador = dbDispositivo.contador,
            };

            // Fingerprint templates are converted only when tipo_id equals 5, and each one only
            // when its bytes are present. For any other type, both fingerprint strings are left
            // unassigned even if bytes exist, while the quality values below are copied for every
            // type.
            if (dbDispositivo.tipo_id == 5)
            {
                if (dbDispositivo.fingerprint1 != null)
                {
                    // Base64 turns the raw template bytes into text the model can carry. Each
                    // template is encoded on its own.
                    dispositivo.fingerprint1 = Convert.ToBase64String(dbDispositivo.fingerprint1);
                }
                if (dbDispositivo.fingerprint2 != null)
                {
                    dispositivo.fingerprint2 = Convert.ToBase64String(dbDispositivo.fingerprint2);
                }
            }
            dispositivo.qualidade_fingerprint1 = dbDispositivo.qualidade_fingerprint1;
            dispositivo.qualidade_fingerprint2 = dbDispositivo.qualidade_fingerprint2;
            // fingerprint_id is sent in its ToString form as id_digital, and cartao_numero goes
            // out as card_number.
            dispositivo.id_digital = dbDispositivo.fingerprint_id.ToString();
            dispositivo.card_number = dbDispositivo.cartao_numero;
            dispositivo.senha = dbDispositivo.senha;
            dispositivo.identificador = dbDispositivo.identificador;
            dispositivo.modulo_tipo = dbDispositivo.modulo_tipo_id;
            // The inserting and deleting users are sent as usuario_insercao and usuario_delecao.
            dispositivo.usuario_insercao = dbDispositivo.pessoa;
            dispositivo.usuario_delecao = dbDispositivo.pessoa_exclusao;
            dispositivo.ativo = dbDispositivo.ativo;
            dispositivo.atalho_nome = dbDispositivo.atalho_nome;
            dispositivo.dentro_condominio = dbDispositivo.dentro_condominio;
            dispositivo.pre_cadastrado = dbDispositivo.pre_cadastrado;
            // As in the authorization mapper, the local row key id_local is sent as id_integrador.
            dispositivo.id_integrador = dbDispositivo.id_local;

            return dispositivo;
        }

        /// <summary>
        /// Maps an occurrence entity. identificador is sent as cracha and pessoa_finalizacao as
        /// pessoa_registro_retirada. Only the ocorrencia key is defaulted when null; every other
        /// value is copied as stored.
        /// </summary>
        public static Integrador.Sincronismo.Models.Ocorrencia ParseOcorrencia(DB_Ocorrencia dbOcorrencia)
        {
            Integrador.Sincronismo.Models.Ocorrencia ocorrencia = new Integrador.Sincronismo.Models.Ocorrencia
            {
                area = dbOcorrencia.area_id,
                dt_chegada = dbOcorrencia.dt_chegada,
                dt_saida = dbOcorrencia.dt_saida,
                finalizada = dbOcorrencia.finalizada,
                morador = dbOcorrencia.morador_id,
                ocorrencia = dbOcorrencia.ocorrencia.GetValueOrDefault(),
                unidade = dbOcorrencia.unidade_id,
                visitante = dbOcorrencia.visitante_id,
                dispositivo = dbOcorrencia.dispositivo_id,
                condominio = dbOcorrencia.condominio_id,
                cracha = dbOcorrencia.identificador,
                pessoa = dbOcorrencia.pessoa,
                pessoa_registro_retirada = dbOcorrencia.pessoa_finalizacao,
                autorizado_por = dbOcorrencia.autorizado_por,
                notificar = dbOcorrencia.notificar,
                condominio_origem = dbOcorrencia.condominio_origem
            };

            return ocorrencia;
        }

        /// <summary>
        /// Maps the link between a device and a module. The link key, the device key and pessoa are
        /// defaulted when null. ultima_operacao, status and dt_salvo_modulo go out as int_operacao,
        /// int_status and dt_atz_modulo, and erro_mensagem as erro_msg.
        /// </summary>
        public static Integrador.Sincronismo.Models.DispositivoModulo ParseDispositivoModulo(MiveMex.DB.Model.DispositivoModulo dbDispositivoModulo)
        {
            Integrador.Sincronismo.Models.DispositivoModulo dispositivoModulo = new Integrador.Sincronismo.Models.DispositivoModulo
            {
                id_integrador = dbDispositivoModulo.id_local,
                ica_dispositivos_modulo = dbDispositivoModulo.dispositivo_modulo.GetValueOrDefault(),
                ica_dispositivo = dbDispositivoModulo.dispositivo_id.GetValueOrDefault(),
                ica_modulo = dbDispositivoModulo.modulo_id,
                equipamento_dispositivo_id = dbDispositivoModulo.equipamento_dispositivo_id,
                int_operacao = dbDispositivoModulo.ultima_operacao,
                numero_tentativas = dbDispositivoModulo.numero_tentativas,
                int_status = dbDispositivoModulo.status,
                dt_atz_modulo = dbDispositivoModulo.dt_salvo_modulo,
                erro_id = dbDispositivoModulo.erro_id,
                erro_msg = dbDispositivoModulo.erro_mensagem,
                usuario = dbDispositivoModulo.pessoa.GetValueOrDefault(),
                extra = dbDispositivoModulo.extra
            };

            return dispositivoModulo;
        }
        /// <summary>
        /// Maps a time-zone record with its weekday and holiday flags. inicio and fim are turned
        /// into text with their default ToString, so the text follows that type's default format
        /// and, for culture-sensitive types, the current culture. pessoa is defaulted when null.
        /// </summary>
        public static Integrador.Sincronismo.Models.ZonaTempo ParseZonaTempo(MiveMex.DB.Model.ZonaTempo dbZonaTempo)
        {
            Integrador.Sincronismo.Models.ZonaTempo zonaTempo = new Integrador.Sincronismo.Models.ZonaTempo
            {
                visitante = dbZonaTempo.visitante_id,
                autorizacao = dbZonaTempo.autorizacao_acesso_id,
                saida = dbZonaTempo.receptor_saida_id,
                ica_grupo = dbZonaTempo.grupo_id,
                str_inicio = dbZonaTempo.inicio.ToString(),
                str_fim = dbZonaTempo.fim.ToString(),
                domingo = dbZonaTempo.domingo,
                segunda = dbZonaTempo.segunda,
                terca = dbZonaTempo.terca,
                quarta = dbZonaTempo.quarta,
                quinta = dbZonaTempo.quinta,
                sexta = dbZonaTempo.sexta,
                sabado = dbZonaTempo.sabado,
                feriado = dbZonaTempo.feriado,
                dt_ini = dbZonaTempo.dt_ini,
                dt_fim = dbZonaTempo.dt_fim,
                usuario = dbZonaTempo.pessoa.GetValueOrDefault(),
                ativo = dbZonaTempo.ativo,
                morador = dbZonaTempo.morador_id,
                zona_tempo = dbZonaTempo.zona_tempo
            };

            return zonaTempo;
        }
        /// <summary>
        /// Merges a person with the Morador row that places them. Name, documents, contacts and
        /// observacao come from dbPessoa. unidade, tipo, ativo, cond, pessoa_exclusao and the
        /// registering user come from dbMorador. Both must describe the same resident, and neither
        /// may be null.
        /// </summary>
        public static Integrador.Sincronismo.Models.Pessoa ParsePessoa(MiveMex.DB.Model.Pessoa dbPessoa, MiveMex.DB.Model.Morador dbMorador)
        {
            // The usuario value is text: a pessoa_cadastro of 42 becomes "42", and an absent one
            // stays null rather than turning into "0".
            Integrador.Sincronismo.Models.Pessoa pessoa = new Integrador.Sincronismo.Models.Pessoa
            {
                pessoa = dbPessoa.pessoa.GetValueOrDefault(),
                unidade = dbMorador.unidade_id,
                nome = dbPessoa.nome,
                cpf = dbPessoa.cpf,
                rg = dbPessoa.rg,
                rg_emissor = dbPessoa.emissor,
                sexo = dbPessoa.sexo,
                telefone1 = dbPessoa.telefone1,
                telefone2 = dbPessoa.telefone2,
                email = dbPessoa.email,
                dt_nascimento = dbPessoa.dt_nascimento,
                tipo = dbMorador.morador_tipo_id,
                observacao = dbPessoa.observacao,
                usuario = dbMorador.pessoa_cadastro.HasValue ? dbMorador.pessoa_cadastro.GetValueOrDefault().ToString() : null,
                ativo = dbMorador.ativo,
                cond = dbMorador.condominio_id,
                pessoa_exclusao = dbMorador.pessoa_exclusao
            };

            return pessoa;
        }

        /// <summary>
        /// Pairs a vehicle with a Morador row. unidade, tipo and pessoa_exclusao are read from
        /// dbMorador and every other field from dbVeiculo, so the Morador passed in decides which
        /// unit and resident type the vehicle is reported under.
        /// </summary>
        public static Integrador.Sincronismo.Models.Veiculo ParseVeiculo(MiveMex.DB.Model.Veiculo dbVeiculo, MiveMex.DB.Model.Morador dbMorador)
        {
            Integrador.Sincronismo.Models.Veiculo ocorrencia = new Integrador.Sincronismo.Models.Veiculo
            {
                veiculo = dbVeiculo.veiculo.GetValueOrDefault(),
                unidade = dbMorador.unidade_id,
                proprietario = dbVeiculo.proprietario_morador_id,
                tipo = dbMorador.morador_tipo_id,
                marca = dbVeiculo.marca_id,
                modelo = dbVeiculo.modelo_id,
                cor = dbVeiculo.cor_id,
                placa = dbVeiculo.placa,
                ativo = dbVeiculo.ativo,
                cond = dbVeiculo.condominio_id,
                pessoa_insercao = dbVeiculo.pessoa_cadastro,
                pessoa_exclusao = dbMorador.pessoa_exclusao
            };

            return ocorrencia;
        }

        /// <summary>
        /// Maps a resident link row. morador, pessoa_id and veiculo_id are defaulted when null.
        /// pessoa_cadastro and pessoa_exclusao are sent as origem_pessoa and exclusao_pessoa, and
        /// condominio_id as cond.
        /// </summary>
        public static Integrador.Sincronismo.Models.Morador ParseMorador(MiveMex.DB.Model.Morador dbMorador)
        {
            Integrador.Sincronismo.Models.Morador morador = new Integrador.Sincronismo.Models.Morador
            {
                morador = dbMorador.morador.GetValueOrDefault(),
                pessoa = dbMorador.pessoa_id.GetValueOrDefault(),
                veiculo = dbMorador.veiculo_id.GetValueOrDefault(),
                unidade = dbMorador.unidade_id,
                tipo = dbMorador.morador_tipo_id,
                ativo = dbMorador.ativo,
                origem_pessoa = dbMorador.pessoa_cadastro,
                ordem_telefone = dbMorador.ordem_telefone,
                cond = dbMorador.condominio_id,
                exclusao_pessoa = dbMorador.pessoa_exclusao
            };

            return morador;
        }

        /// <summary>
        /// Maps a unit-occupant row. Only the unidade_ocupante key is defaulted; the occupant ids
        /// and the occupation and release dates are copied as stored.
        /// </summary>
        public static Integrador.Sincronismo.Models.UnidadeOcupante ParseUnidadeOcupante(MiveMex.DB.Model.UnidadeOcupante dbUnidadeOcupante)
        {
            Integrador.Sincronismo.Models.UnidadeOcupante unidadeOcupante = new Integrador.Sincronismo.Models.UnidadeOcupante
            {
                unidade_ocupante = dbUnidadeOcupante.unidade_ocupante.GetValueOrDefault(),
                unidade = dbUnidadeOcupante.unidade_id,
                ocupante = dbUnidadeOcupante.ocupante_id,
                ocupante_visitante = dbUnidadeOcupante.ocupante_visitante_id,
                dt_ocupacao = dbUnidadeOcupante.dt_ocupacao,
                dt_liberacao = dbUnidadeOcupante.dt_liberacao
            };

            return unidadeOcupante;
        }

        /// <summary>
        /// Turns a MoradorModulo row into its sync model, converting the text userid into a 64-bit
        /// number for userid_controlid.
        /// </summary>
        public static Integrador.Sincronismo.Models.MoradorModulo ParseDispositivoControlId(MiveMex.DB.Model.MoradorModulo dbDispositivoControlId)
        {
            // Int64.Parse throws ArgumentNullException for a null userid, FormatException for
            // non-numeric text and OverflowException beyond the Int64 range. For example, "1234"
            // becomes 1234.
            Integrador.Sincronismo.Models.MoradorModulo dispositivoControlId = new Integrador.Sincronismo.Models.MoradorModulo
            {
                morador_modulo = dbDispositivoControlId.morador_modulo.GetValueOrDefault(),
                morador = dbDispositivoControlId.morador_id,
                visitante = dbDispositivoControlId.visitante_id,
                userid_controlid = Int64.Parse(dbDispositivoControlId.userid),
                modulo_id = dbDispositivoControlId.modulo_id
            };

            return dispositivoControlId;
        }

        /// <summary>
        /// Maps a ControleVagaLog entry. The controle_vaga_log key is defaulted when null,
        /// dispositivo_id and receptor_saida_id go out as ica_dispositivo and ica_receptor_saida,
        /// and the remaining fields are copied as stored.
        /// </summary>
        public static Integrador.Sincronismo.Models.LogControleVaga ParseControleVagaLog(MiveMex.DB.Model.ControleVagaLog dbControleVagaLog)
        {
            Integrador.Sincronismo.Models.LogControleVaga logControleVaga = new Integrador.Sincronismo.Models.LogControleVaga
            {
                ica_log_controle_vaga = dbControleVagaLog.controle_vaga_log.GetValueOrDefault(),
                unidade = dbControleVagaLog.unidade,
                vaga_utilizada = dbControleVagaLog.vaga_utilizada,
                ocupante = dbControleVagaLog.ocupante_id,
                ocupante_visitante = dbControleVagaLog.ocupante_visitante_id,
                ica_dispositivo = dbControleVagaLog.dispositivo_id,
                ica_receptor_saida = dbControleVagaLog.receptor_saida_id,
                acao = dbControleVagaLog.acao,
                acesso_autorizado = dbControleVagaLog.acesso_autorizado,
                descricao = dbControleVagaLog.descricao,
                ocupante_uso = dbControleVagaLog.ocupante_uso_id,
                ocupante_uso_visitante = dbControleVagaLog.ocupante_uso_visitante_id,
                dt_registro = dbControleVagaLog.dt_registro
            };

            return logControleVaga;
        }

        /// <summary>
        /// Maps a module entity with its connection settings, status and credentials. modulo
        /// becomes ica_modulo, modelo becomes modelo_equipamento, modo_catraca becomes
        /// modo_controladora and validacao_online becomes online.
        /// </summary>
        public static Integrador.Sincronismo.Models.Modulo ParseModulo(MiveMex.DB.Model.Modulo dbModulo)
        {
            // data_ultima_interacao and data_ultimo_evento are written with the "s" pattern,
            // yyyy-MM-ddTHH:mm:ss with no offset or fractions, or null when absent.
            // atualizar_modulo is true exactly when sincronizado_edicao is false.
            // pre_cadastro_margem is always sent as null.
            Integrador.Sincronismo.Models.Modulo modulo = new Integrador.Sincronismo.Models.Modulo
            {
                ativo = dbModulo.ativo,
                atz_receptor = dbModulo.atz_receptor,
                cartao_virtual = dbModulo.cartao_virtual,
                controla_atestado = dbModulo.controla_atestado,
                ica_modulo = dbModulo.modulo,
                id_biometria = dbModulo.id_biometria,
                indice = dbModulo.indice,
                ip = dbModulo.ip,
                login = dbModulo.login,
                modelo_equipamento = dbModulo.modelo,
                modo_controladora = dbModulo.modo_catraca,
                modulo_tipo = dbModulo.modulo_tipo_id,
                nome = dbModulo.nome,
                online = dbModulo.validacao_online,
                porta = dbModulo.porta,
                public_key = dbModulo.public_key,
                receptor_saida_impressao = dbModulo.receptor_saida_impressao_id,
                senha = dbModulo.senha,
                server_ip = dbModulo.servidor_ip,
                server_port = dbModulo.servidor_porta,
                url_rtsp = dbModulo.url_rtsp,
                tipo_controle = dbModulo.tipo_controle,
                ultima_interacao = dbModulo.data_ultima_interacao.HasValue ? dbModulo.data_ultima_interacao.GetValueOrDefault().ToString("s") : null,
                ultimo_evento = dbModulo.data_ultimo_evento.HasValue ? dbModulo.data_ultimo_evento.GetValueOrDefault().ToString("s") : null,
                status = dbModulo.status,
                status_mensagem = dbModulo.status_mensagem,
                firmware = dbModulo.firmware,
                pessoa = dbModulo.pessoa_criacao,
                atualizar_modulo = !dbModulo.sincronizado_edicao,
                modelo_nome = dbModulo.modelo_nome,
                limite_registros = dbModulo.limite_registros,
                pre_cadastro_margem = null
            };

            return modulo;
        }
        /// <summary>
        /// Maps an event entity. Its data timestamp is written with the "s" pattern, and tipo is
        /// sent as text. Missing receptor, saida and dispositivo keys become zero in the model.
        /// </summary>
        public static Integrador.Sincronismo.Models.Evento ParseEvento(MiveMex.DB.Model.Evento dbEvento)
        {
            Integrador.Sincronismo.Models.Evento evento = new Integrador.Sincronismo.Models.Evento
            {
                Receptor = dbEvento.receptor_id.GetValueOrDefault(),
                Saida = dbEvento.receptor_saida_id.GetValueOrDefault(),
                DataHoraEvento = dbEvento.data.ToString("s"),
                TipoEvento = dbEvento.tipo.ToString(),
                Dispositivo = dbEvento.dispositivo_id.GetValueOrDefault(),
                Morador = dbEvento.morador_id,
                TempoReal = dbEvento.tempo_real,
                Modulo = dbEvento.modulo,
                EventoId = dbEvento.evento,
                Ocorrencia = dbEvento.ocorrencia_id,
                MoradorAcionamento = dbEvento.morador_acionador_id,
                Visitante = dbEvento.visitante_id,
                AutorizacaoAcesso = dbEvento.autorizacao_acesso_id,
                Emprestimo = dbEvento.emprestimo
            };

            // A device key that is null or zero leaves Dispositivo at 0, and instead the raw
            // serial and dispositivo_tipo are sent, so the event still carries what identifies the
            // device.
            if (dbEvento.dispositivo_id.GetValueOrDefault() == 0)
            {
                evento.Serial = dbEvento.serial;
                evento.SerialTipo = dbEvento.dispositivo_tipo;
            }

            // The same fallback applies to the receptor: its number and type are sent only when
            // receptor_id resolved to 0.
            if (dbEvento.receptor_id.GetValueOrDefault() == 0)
            {
                evento.ReceptorNumero = dbEvento.receptor;
                evento.ReceptorTipo = dbEvento.receptor_tipo;
            }

            // The saida number is sent only when receptor_saida_id resolved to 0. No type field is
            // sent alongside it.
            if (dbEvento.receptor_saida_id.GetValueOrDefault() == 0)
            {
                evento.SaidaNumero = dbEvento.saida;
            }

            return evento;
        }

        /// <summary>
        /// Builds the unit payload from just three fields: the unidade key, correspondencia_ativa
        /// as tem_correspondencia, and observacao.
        /// </summary>
        public static Integrador.Sincronismo.Models.UnidadePost ParseUnidade(MiveMex.DB.Model.Unidade unidade) 
        {
            Integrador.Sincronismo.Models.UnidadePost unidadePost = new Integrador.Sincronismo.Models.UnidadePost
            {
                unidade = unidade.unidade,
                tem_correspondencia = unidade.correspondencia_ativa,
                observacao = unidade.observacao
            };

            return unidadePost;
        }

        /// <summary>
        /// Builds an error log from an exception. The message and stack trace come from ex itself.
        /// The inner-exception fields come from the exception that Util.GetExceptionOriginal
        /// returns for it.
        /// </summary>
        public static Integrador.Sincronismo.Models.LogErro ParseLogErro(Exception ex, string nomeObjeto = "INTEGRACAO")
        {
            Exception innerExceptionOriginal = Integrador.Utility.Util.GetExceptionOriginal(ex);
            return ParseLogErro(ex.Message, ex.StackTrace, innerExceptionOriginal, nomeObjeto);
        }

        /// <summary>
        /// Builds an error log from a bare message, with no stack trace, no inner exception and the
        /// INTEGRACAO object name.
        /// </summary>
        public static Integrador.Sincronismo.Models.LogErro ParseLogErro(string msg)
        {
            return ParseLogErro(msg, null, null, "INTEGRACAO");
        }
        /// <summary>
        /// Shared builder behind both public overloads. It stamps the time and the session context
        /// itself, so callers supply only the error details.
        /// </summary>
        private static Integrador.Sincronismo.Models.LogErro ParseLogErro(string msg, string stackTrace, Exception innerExceptionOriginal, string nomeObjeto = "INTEGRACAO")
        {
            // data is DateTime.Now, the machine's local time. pessoa becomes the default when no
            // one is logged in, because the null-conditional yields null and GetValueOrDefault
            // flattens it. The inner-exception fields stay null without an inner exception, and
            // comentario carries GlobalVariables.VERSAO.
            Integrador.Sincronismo.Models.LogErro logErro = new Integrador.Sincronismo.Models.LogErro
            {
                objeto = nomeObjeto,
                data = DateTime.Now,
                message = msg,
                stack_trace = stackTrace,
                inner_exception_message = innerExceptionOriginal != null ? innerExceptionOriginal.Message : null,
                inner_exception_stack_trace = innerExceptionOriginal != null ? innerExceptionOriginal.StackTrace : null,
                pessoa = (GlobalVariables.PessoaLogada?.pessoa).GetValueOrDefault(),
                comentario = GlobalVariables.VERSAO
            };

            return logErro;
        }

        #region "Post low Level"

        /// <summary>
        /// Wraps every Client row in one ClientPost, keeping the input order. An empty list yields
        /// a post with an empty ListClient, and a null list throws when the loop enumerates it.
        /// </summary>
        public static Integrador.Sincronismo.Models.ClientPost ParseClient(List<MiveMex.DB.Model.Client> listClient)
        {
            //Listar os objetos do cliente
            List<Integrador.Sincronismo.Models.Client> lstClient = new List<Integrador.Sincronismo.Models.Client>();
            foreach (var objDB in listClient)
            {
                var objModel = new Integrador.Sincronismo.Models.Client();
                // The machine name is sent as nome. The serial, address, adapter type and version
                // keep their names.
                objModel.nome = objDB.nome_da_maquina;
                objModel.serial_number = objDB.serial_number;
                objModel.ip = objDB.ip;
                objModel.tipo_adaptador = objDB.tipo_adaptador;
                objModel.versao = objDB.versao;
                objModel.dt_update = objDB.dt_update;
                // dt_insert is sent as dt_hora, while dt_update keeps its name.
                objModel.dt_hora = objDB.dt_insert;
                objModel.anydesk = objDB.anydesk;
                // A null servidor becomes the default of its type.
                objModel.servidor = objDB.servidor.GetValueOrDefault();
                objModel.sincroniza_dados = objDB.sincroniza_dados;
                objModel.apelido = objDB.apelido;

                lstClient.Add(objModel);
            }
            var ClientPost = new Integrador.Sincronismo.Models.ClientPost()
            {
                ListClient = lstClient
            };

            return ClientPost;
        }

        /// <summary>
        /// Wraps every EncomendaPublica row in one EncomendaPublicaPost, in input order. An empty
        /// list gives an empty ListEncomendaPublica, and a null list throws when enumerated.
        /// </summary>
        public static Integrador.Sincronismo.Models.EncomendaPublicaPost ParseEncomendaPublica(List<MiveMex.DB.Model.EncomendaPublica> listEncomenda)
        {
            ///Listar os objetos do Registro de Encomenda Publica
            List<Integrador.Sincronismo.Models.EncomendaPublica> lstEncomenda = new List<Integrador.Sincronismo.Models.EncomendaPublica>();
            foreach (var objDB in listEncomenda)
            {
                var objModel = new Integrador.Sincronismo.Models.EncomendaPublica();
                // ocorrencia_id is sent as ocorrencia. The two recording paths, the status and the
                // end date are copied unchanged.
                objModel.ocorrencia = objDB.ocorrencia_id;
                objModel.cond = objDB.cond;
                objModel.encomenda_publica = objDB.encomenda_publica;
                objModel.path_gravacao = objDB.path_gravacao;
                objModel.path_gravacao2 = objDB.path_gravacao2;
                objModel.dt_fim = objDB.dt_fim;
                // dt_insert goes out as dt_hora, matching the Client mapping above.
                objModel.dt_hora = objDB.dt_insert;
                objModel.dt_update = objDB.dt_update;
                objModel.status = objDB.status;

                lstEncomenda.Add(objModel);
            }

            var EncomendaPublicaPost = new Integrador.Sincronismo.Models.EncomendaPublicaPost()
            {
                ListEncomendaPublica = lstEncomenda
            };

            return EncomendaPublicaPost;
        }

        /// <summary>
        /// Wraps a single EntregaEtiqueta record, not a list, in an EntregaEtiquetaPost, under its
        /// entregaEtiqueta property.
        /// </summary>
        public static Integrador.Sincronismo.Models.EntregaEtiquetaPost ParseEntregaEtiqueta(MiveMex.DB.Model.EntregaEtiqueta Etiqueta)
        {
            ///Listar os objetos do Registro de Entrega de Etiqueta
            var objModel = new Integrador.Sincronismo.Models.EntregaEtiqueta();
            {
                // The braces around these lines form a plain statement block, not an object
                // initializer, so these are ordinary assignments made one after another on
                // objModel. The entregas_etiqueta key defaults when null.
                objModel.entregas_etiqueta = Etiqueta.entregas_etiqueta.GetValueOrDefault();
                objModel.bloco_nome = Etiqueta.bloco_nome;
                objModel.unidade_nome = Etiqueta.unidade_nome;
                objModel.pessoa_nome = Etiqueta.pessoa_nome;
                objModel.dthora = Etiqueta.dthora;
                objModel.dthora_impressao = Etiqueta.dthora_impressao;
                objModel.ica_modulo = Etiqueta.ica_modulo;
            };

            var EntregaEtiquetaPost = new Integrador.Sincronismo.Models.EntregaEtiquetaPost()
            {
                entregaEtiqueta = objModel
            };

            return EntregaEtiquetaPost;
        }
        #endregion
    }
}
