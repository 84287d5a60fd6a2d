/*
 * Converts DB.Model records into the matching WSAcesso web-service objects, with one static method
 * per entity type. Each method creates a fresh WSAcesso object, copies the fields across under
 * their web-service names and returns it. Nothing is shared between calls, so call order does not
 * matter. Nullable keys are flattened with GetValueOrDefault, so a missing id arrives as the
 * type's default value, and the Modulo and Evento conversions turn dates into strings. The Pessoa
 * and Veiculo conversions also take the owning Morador, which supplies the unit and type among
 * other fields.
 */
using System.Collections.Generic;
using MiveMex.WSAcesso;

namespace MiveMex.Support
{
    public class DBModelWebServiceParser
    {
        /// <summary>
        /// Copies a visitor record field by field. The argument is dereferenced without a check, so
        /// a null dbVisitante throws NullReferenceException.
        /// </summary>
        public static Visitante ParseVisitante(DB.Model.Visitante dbVisitante)
        {
            var v = new WSAcesso.Visitante();

            v.ativo = dbVisitante.ativo;
            v.autorizaVeiculo = dbVisitante.autoriza_veiculo;
            v.documento = dbVisitante.documento;
            v.documento_tipo = dbVisitante.documento_tipo;
            v.documento_uf = dbVisitante.documento_uf_id;
            v.email = dbVisitante.email;
            v.empresa = dbVisitante.empresa;

            // A non-blank photo goes through Util.CreateString64 and is kept only when that result
            // is non-blank; otherwise v.foto stays at its default. A null, empty or whitespace
            // photo is copied unchanged by the else branch.
            if (!string.IsNullOrWhiteSpace(dbVisitante.foto))
            {
                var foto = Util.CreateString64(dbVisitante.foto);
                if (!string.IsNullOrWhiteSpace(foto))
                {
                    v.foto = foto;
                }
            }
            else
            {
                v.foto = dbVisitante.foto;
            }
            
            v.nome = dbVisitante.nome;
            v.obs_morador = dbVisitante.obs_morador;
            v.obs_portaria = dbVisitante.obs_portaria;
            v.telefone1 = dbVisitante.telefone1;
            v.telefone2 = dbVisitante.telefone2;
            v.ultimo_veiculo_marcamodelo = dbVisitante.veiculo_marca_modelo;
            v.ultimo_veiculo_placa = dbVisitante.veiculo_placa;
            v.ultimo_veiculo_cor = dbVisitante.veiculo_cor;
            v.tipo = dbVisitante.visitante_tipo_id;
            // A null visitante key becomes the default value (0 for a numeric key), so the
            // web-service object never carries null here.
            v.visitante = dbVisitante.visitante.GetValueOrDefault();
            v.dentroCondominio = dbVisitante.dentro_condominio;

            return v;
        }

        /// <summary>
        /// Copies a device record. operacao is optional, and when it is left empty the integration
        /// fields int_operacao and int_status are not assigned at all.
        /// </summary>
        public static Dispositivo ParseDispositivo(DB.Model.Dispositivo dbDispositivo, string operacao = "")
        {
            var d = new WSAcesso.Dispositivo();

            d.dispositivo = dbDispositivo.dispositivo.GetValueOrDefault();
            d.morador = dbDispositivo.morador_id;
            d.unidade = dbDispositivo.unidade_id;
            d.visitante = dbDispositivo.visitante_id;
            d.device_id = dbDispositivo.device_id;
            d.ica_grupo = dbDispositivo.grupo_id;
            d.dt_ini = dbDispositivo.dt_inicio;
            d.dt_fim = dbDispositivo.dt_fim;
            d.tipo = dbDispositivo.tipo_id;

            d.serial = dbDispositivo.serial;
            d.serial_exibicao = dbDispositivo.serial_exibicao;
            d.serial_wiegand = dbDispositivo.serial_wiegand;
            d.contador = dbDispositivo.contador;
            d.fingerprint1 = dbDispositivo.fingerprint1;
            d.fingerprint2 = dbDispositivo.fingerprint2;
            d.qualidade_fingerprint1 = dbDispositivo.qualidade_fingerprint1;
            d.qualidade_fingerprint2 = dbDispositivo.qualidade_fingerprint2;
            d.id_digital = dbDispositivo.fingerprint_id;
            d.card_number = dbDispositivo.cartao_numero;
            d.senha = dbDispositivo.senha;
            d.identificador = dbDispositivo.identificador;
            d.modulo_tipo = dbDispositivo.modulo_tipo_id;
            d.ativo = dbDispositivo.ativo;

            // Example: ParseDispositivo(d, "X") sets int_operacao to "X" and int_status to 1,
            // while the default "" or a null skips both assignments.
            if (!string.IsNullOrEmpty(operacao))
            {
                d.int_operacao = operacao;
                d.int_status = 1; // pendente
            }

            return d;
        }

        /// <summary>
        /// Copies an occurrence record. Only the ocorrencia key is flattened from nullable; the
        /// other ids are assigned directly.
        /// </summary>
        public static WSAcesso.Ocorrencia ParseOcorrencia(DB.Model.Ocorrencia dbOcorrencia)
        {
            var o = new Ocorrencia();

            o.area = dbOcorrencia.area_id;
            o.dt_chegada = dbOcorrencia.dt_chegada;
            o.dt_saida = dbOcorrencia.dt_saida;
            o.finalizada = dbOcorrencia.finalizada;
            o.morador = dbOcorrencia.morador_id;
            o.ocorrencia = dbOcorrencia.ocorrencia.GetValueOrDefault();
            o.unidade = dbOcorrencia.unidade_id;
            o.visitante = dbOcorrencia.visitante_id;
            o.dispositivo = dbOcorrencia.dispositivo_id;
            o.condominio = dbOcorrencia.condominio_id;
            // The badge field cracha takes the record's identificador.
            o.cracha = dbOcorrencia.identificador;
            return o;
        }

        /// <summary>
        /// Copies the link between a device and a module together with its sync bookkeeping: last
        /// operation, retry count, status, module save time and error details.
        /// </summary>
        public static WSAcesso.DispositivoModulo ParseDispositivoModulo(DB.Model.DispositivoModulo dbDispositivoModulo)
        {
            var o = new DispositivoModulo();

            // Both the link id and the device id are flattened, so a null in either becomes the
            // default value.
            o.ica_dispositivos_modulo = dbDispositivoModulo.dispositivo_modulo.GetValueOrDefault();
            o.ica_dispositivo = dbDispositivoModulo.dispositivo_id.GetValueOrDefault();
            o.ica_modulo = dbDispositivoModulo.modulo_id;
            o.equipamento_dispositivo_id = dbDispositivoModulo.equipamento_dispositivo_id;
            o.int_operacao = dbDispositivoModulo.ultima_operacao;
            o.numero_tentativas = dbDispositivoModulo.numero_tentativas;
            o.int_status = dbDispositivoModulo.status;
            o.dt_atz_modulo = dbDispositivoModulo.dt_salvo_modulo;
            o.erro_id = dbDispositivoModulo.erro_id;
            o.erro_msg = dbDispositivoModulo.erro_mensagem;
            return o;
        }

        /// <summary>
        /// Builds a person from two records. Identity and contact data come from dbPessoa, while
        /// unidade, tipo, usuario and ativo come from dbMorador.
        /// </summary>
        public static WSAcesso.Pessoa ParsePessoa(DB.Model.Pessoa dbPessoa, DB.Model.Morador dbMorador)
        {
            var o = new Pessoa();

            o.pessoa = dbPessoa.pessoa.GetValueOrDefault();
            o.unidade = dbMorador.unidade_id;
            o.nome = dbPessoa.nome;
            o.rg = dbPessoa.rg;
            o.rg_emissor = dbPessoa.emissor;
            o.telefone1 = dbPessoa.telefone1;
            o.telefone2 = dbPessoa.telefone2;
            o.email = dbPessoa.email;
            o.dt_nascimento = dbPessoa.dt_nascimento;
            o.tipo = dbMorador.morador_tipo_id;
            // pessoa_cadastro is sent in its string form, so 42 becomes "42", and a missing value
            // stays null.
            o.usuario = dbMorador.pessoa_cadastro.HasValue ? dbMorador.pessoa_cadastro.Value.ToString() : null;
            o.ativo = dbMorador.ativo;

            return o;
        }

        /// <summary>
        /// Builds a vehicle from its own record plus the owner's Morador row. unidade and tipo are
        /// the resident's, while ativo is the vehicle's own flag.
        /// </summary>
        public static WSAcesso.Veiculo ParseVeiculo(DB.Model.Veiculo dbVeiculo, DB.Model.Morador dbMorador)
        {
            var o = new Veiculo();

            o.veiculo = dbVeiculo.veiculo.GetValueOrDefault();
            o.unidade = dbMorador.unidade_id;
            o.proprietario = dbVeiculo.proprietario_morador_id;
            o.tipo = dbMorador.morador_tipo_id;
            o.marca = dbVeiculo.marca_id;
            o.modelo = dbVeiculo.modelo_id;
            o.cor = dbVeiculo.cor_id;
            o.placa = dbVeiculo.placa;
            o.ativo = dbVeiculo.ativo;

            return o;
        }

        /// <summary>
        /// Copies a resident. The pessoa and veiculo links are flattened, so a resident without a
        /// vehicle is sent with the default value in veiculo.
        /// </summary>
        public static WSAcesso.Morador ParseMorador(DB.Model.Morador dbMorador)
        {
            var o = new Morador();

            o.morador = dbMorador.morador.GetValueOrDefault();
            o.pessoa = dbMorador.pessoa_id.GetValueOrDefault();
            o.veiculo = dbMorador.veiculo_id.GetValueOrDefault();
            o.unidade = dbMorador.unidade_id;
            o.tipo = dbMorador.morador_tipo_id;
            o.ativo = dbMorador.ativo;

            return o;
        }
        public static WSAcesso.Unidade ParseUnidade(DB.Model.Unidade dbUnidade)
        {
            var o = new Unidade();

            o.unidade = dbUnidade.unidade;
            o.bloco = dbUnidade.bloco_id;
            o.nome = dbUnidade.nome;
            o.nome_ca = dbUnidade.nome_ca;
            o.tipo = dbUnidade.tipo;
            o.ordem = dbUnidade.ordem;
            // status is converted explicitly to int to fit the web-service field.
            o.status = (int)dbUnidade.status;
            o.ativo = dbUnidade.ativo;

            return o;
        }

        /// <summary>
        /// Maps a MoradorModulo row onto DispositivoControlId. The row id becomes
        /// ica_dispositivo_control_id, and the text userid becomes a number.
        /// </summary>
        public static WSAcesso.DispositivoControlId ParseDispositivoControlId(DB.Model.MoradorModulo dbDispositivoControlId)
        {
            var o = new DispositivoControlId();

            o.ica_dispositivo_control_id = dbDispositivoControlId.morador_modulo.GetValueOrDefault();
            o.morador = dbDispositivoControlId.morador_id;
            o.visitante = dbDispositivoControlId.visitante_id;
            // long.Parse throws ArgumentNullException for a null userid, and FormatException or
            // OverflowException for text that is not a 64-bit integer, so the call then returns
            // nothing.
            o.userid_controlid = long.Parse(dbDispositivoControlId.userid);
            return o;
        }

        /// <summary>
        /// Copies a ControleVagaLog entry field by field. Only its own id is flattened from
        /// nullable.
        /// </summary>
        public static LogControleVagas ParseControleVagaLog(DB.Model.ControleVagaLog dbControleVagaLog)
        {
            var w = new LogControleVagas();

            w.ica_log_controle_vaga = dbControleVagaLog.controle_vaga_log.GetValueOrDefault();
            w.unidade = dbControleVagaLog.unidade;
            w.vaga_utilizada = dbControleVagaLog.vaga_utilizada;
            w.ocupante = dbControleVagaLog.ocupante_id;
            w.ica_dispositivo = dbControleVagaLog.dispositivo_id;
            w.ica_receptor_saida = dbControleVagaLog.receptor_saida_id;
            w.acao = dbControleVagaLog.acao;
            w.acesso_autorizado = dbControleVagaLog.acesso_autorizado;
            w.descricao = dbControleVagaLog.descricao;
            w.ocupante_uso = dbControleVagaLog.ocupante_uso_id;
            w.dt_registro = dbControleVagaLog.dt_registro;

            return w;
        }

        /// <summary>
        /// Copies a module configuration. Several fields change name on the way: for example,
        /// modo_catraca becomes modo_controladora, modelo becomes modelo_equipamento and
        /// validacao_online becomes online.
        /// </summary>
        public static WSAcesso.Modulo ParseModulo(DB.Model.Modulo dbModulo)
        {
            var m = new WSAcesso.Modulo();

            m.ativo = dbModulo.ativo;
            m.atz_receptor = dbModulo.atz_receptor;
            m.cartao_virtual = dbModulo.cartao_virtual;
            m.controla_atestado = dbModulo.controla_atestado;
            m.ica_modulo = dbModulo.modulo;
            m.id_biometria = dbModulo.id_biometria;
            m.indice = dbModulo.indice;
            m.ip = dbModulo.ip;
            m.login = dbModulo.login;
            m.modelo_equipamento = dbModulo.modelo;
            m.modo_controladora = dbModulo.modo_catraca;
            m.modulo_tipo = dbModulo.modulo_tipo_id;
            m.nome = dbModulo.nome;
            m.online = dbModulo.validacao_online;
            m.porta = dbModulo.porta;
            m.public_key = dbModulo.public_key;
            m.receptor_saida_impressao = dbModulo.receptor_saida_impressao_id;
            m.senha = dbModulo.senha;
            m.server_ip = dbModulo.servidor_ip;
            m.tipo_controle = dbModulo.tipo_controle;
            // Timestamps use the "s" sortable format, yyyy-MM-ddTHH:mm:ss with no time zone, and a
            // missing value is sent as null rather than an empty string.
            m.ultima_interacao = dbModulo.data_ultima_interacao.HasValue ? dbModulo.data_ultima_interacao.Value.ToString("s") : null;
            m.ultimo_evento = dbModulo.data_ultimo_evento.HasValue ? dbModulo.data_ultimo_evento.Value.ToString("s") : null;
            m.status = dbModulo.status;
            m.status_mensagem = dbModulo.status_mensagem;

            return m;
        }

        /// <summary>
        /// Converts an event. Each reference (device, receiver, output) is sent as its id when one
        /// is present, and as the record's raw fields otherwise.
        /// </summary>
        public static WSAcesso.Evento ParseEvento(DB.Model.Evento dbEvento)
        {
            var evento = new WSAcesso.Evento();

            // Missing ids become 0 here, and the checks below treat null and 0 alike.
            evento.Receptor = dbEvento.receptor_id.GetValueOrDefault();
            evento.Saida = dbEvento.receptor_saida_id.GetValueOrDefault();
            // The event time is not nullable and is written in the "s" sortable format. TipoEvento
            // carries the string form of tipo.
            evento.DataHoraEvento = dbEvento.data.ToString("s");
            evento.TipoEvento = dbEvento.tipo.ToString();
            evento.Dispositivo = dbEvento.dispositivo_id.GetValueOrDefault();
            evento.Morador = dbEvento.morador_id.GetValueOrDefault();
            evento.TempoReal = dbEvento.tempo_real;

            // Example: a dispositivo_id of null or 0 sends Dispositivo 0 together with the raw
            // serial and its type. A dispositivo_id of 15 sends 15 and leaves Serial and
            // SerialTipo unset.
            if (dbEvento.dispositivo_id.GetValueOrDefault() == 0)
            {
                evento.Serial = dbEvento.serial;
                evento.SerialTipo = dbEvento.dispositivo_tipo;
            }

            // The same rule applies to the receiver: its raw number and type are sent only when no
            // receiver id is known.
            if (dbEvento.receptor_id.GetValueOrDefault() == 0)
            {
                evento.ReceptorNumero = dbEvento.receptor;
                evento.ReceptorTipo = dbEvento.receptor_tipo;
            }

            // The output follows the same rule, but only its raw number is available.
            if (dbEvento.receptor_saida_id.GetValueOrDefault() == 0)
            {
                evento.SaidaNumero = dbEvento.saida;
            }

            return evento;
        }
    }
}
