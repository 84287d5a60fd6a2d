/*
 * Fetches one device's record set from the server and copies it into the local database as a chain
 * of upserts. The server response carries a visitor, the device, a resident-module link, a visit
 * occurrence and a list of device-module links. Each is written in turn with its own SaveChanges,
 * and several rows are read back so later rows can point at the stored id_local values. The order
 * matters because the device rows need the visitor's local id, the links and the occurrence need
 * the device's local id, and the final visitor update reads the stored occurrence. A background
 * hub refresh and a log line follow, then EscreverDispositivos is called for the device's local
 * id.
 */
using Integrador.Sincronismo;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;



namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        /// <summary>
        /// Takes the server id of a device and brings that device and its related rows into the
        /// local database. Nothing is returned. Any exception stops the method partway. Because
        /// each step saves on its own, the rows written before the failing step stay stored.
        /// </summary>
        public static void EscreverDispositivoWeb(int dispositivoId)
        {
            // The token is fetched first because it is passed by ref to the search call, so that
            // call can assign a new value to the local variable. The request body itself carries
            // GlobalVariables.Token.
            var token = SincronizacaoDados.getToken();
            // The request holds only the token, the condominium configuration and the device id.
            // The response supplies every record used below.
            var result = SincronizacaoDados.getBuscaVisitante(new RequestComIdVisitante
            {
                token = GlobalVariables.Token,
                configuracao = GlobalVariables.CONFIGURACAO_CONDOMINIO,
                dispositivoId = dispositivoId
            },
            ref token);


            // A single context serves the whole method. Entities read here stay tracked, so the
            // later assignments followed by SaveChanges write straight to those rows.
            using (var db = new IntegradorDbContext())
            {

                // Short names for the four record groups in the response. The lookups below use
                // the server ids found in these objects.
                var visitanteRecebido = result.visitante;
                var dispositivoRecebido = result.dispositivo;
                var moradorModuloRecebido = result.moradorModulo;
                var ocorrenciaRecebida = result.ocorrencia;

                // The resident match requires a non-null resident id on both sides. A device with
                // no resident therefore leaves moradorDb null and takes the visitor path below.
                var moradorDb = db.Morador.FirstOrDefault(x => x.morador != null && x.morador == dispositivoRecebido.morador);
                // Visitor, occurrence and device are matched by server id only, with no null
                // guard.
                var visitanteDb = db.Visitante.FirstOrDefault(x => x.visitante == visitanteRecebido.visitante);
                // The device lookup keys on device id alone. A device already stored under another
                // visitor or type is found here and updated.
                var dispositivoDb = db.Dispositivo.FirstOrDefault(x => x.dispositivo == dispositivoRecebido.dispositivo);
                // Chooses the resident-module row by owner. A found resident matches on either its
                // stored id or the device's resident id, together with the module id. Otherwise a
                // found visitor is matched the same way. If neither is found the result is null.
                // This uses visitanteDb from before the visitor insert below, so a visitor new to
                // this database always ends up with a new resident-module row.
                var moradorModuloDb = moradorDb != null
                    ? db.MoradorModulo.FirstOrDefault(x => (x.morador_id == moradorDb.morador.Value || x.morador_id == dispositivoRecebido.morador) && x.modulo_id == moradorModuloRecebido.modulo_id)
                    : visitanteDb != null
                        ? db.MoradorModulo.FirstOrDefault(x => (x.visitante_id == visitanteDb.visitante.Value || x.visitante_id == dispositivoRecebido.visitante) && x.modulo_id == moradorModuloRecebido.modulo_id)
                        : null;
                // Only its id_local is used, to fill autorizacao_acesso_id_local on the device. A
                // null access authorization on the device gives a null link.
                var autorizacaoAcessoDb = db.AutorizacaoAcesso.FirstOrDefault(x => x.autorizacao_acesso != null && x.autorizacao_acesso == dispositivoRecebido.autorizacao_acesso);
                var ocorrenciaDb = db.Ocorrencia.FirstOrDefault(x => x.ocorrencia == ocorrenciaRecebida.ocorrencia);


                // Collects the server ids of the downloaded device-module links. The stored rows
                // with those ids are then loaded in one query instead of one query per link in the
                // loop.
                var listaIcaDispositivosModulo = result.ListDispositivoModulo.Select(y => y.ica_dispositivos_modulo).ToList();
                // This list is loaded only once, here, before any links are written. Rows inserted
                // later in the loop are not added to it.
                var dipositivosModuloDB = db.DispositivoModulo.Where(x => listaIcaDispositivosModulo.Contains(x.dispositivo_modulo.Value)).ToList();

                // Upserts the visitor: it is inserted when no row has its server id, and updated
                // otherwise.
                if (visitanteDb == null)
                {
                    // The initializer runs before the assignment to visitanteDb takes place, so
                    // visitanteDb is still null inside it. As a result dt_insert and dt_update get
                    // DateTime.Now, sincronizado gets true and pessoa gets null. The condominio_id
                    // field reads cond.Value, so a response with no condominium throws
                    // InvalidOperationException here.
                    db.Visitante.Add(visitanteDb = new Visitante
                    {
                        visitante = visitanteRecebido.visitante,
                        condominio_id = visitanteRecebido.cond.Value,
                        nome = visitanteRecebido.nome,
                        nome_busca = Integrador.Utility.Util.RemoverAcentos(visitanteRecebido.nome),
                        foto = visitanteRecebido.foto,
                        documento = visitanteRecebido.documento,
                        documento_tipo = visitanteRecebido.documento_tipo,
                        documento_uf_id = visitanteRecebido.documento_uf,
                        pais_id = visitanteRecebido.documento_pais,
                        ultima_visita_unidade_id = visitanteRecebido.ultima_unidade_visitada,
                        empresa = visitanteRecebido.empresa,
                        telefone1 = visitanteRecebido.telefone1,
                        telefone2 = visitanteRecebido.telefone2,
                        visitante_tipo_id = visitanteRecebido.tipo,
                        email = visitanteRecebido.email,
                        obs_morador = visitanteRecebido.obs_morador,
                        obs_portaria = visitanteRecebido.obs_portaria,
                        ativo = visitanteRecebido.ativo,
                        autoriza_veiculo = visitanteRecebido.autorizaVeiculo,
                        dentro_condominio = visitanteRecebido.dentroCondominio,
                        dt_insert = visitanteDb != null ? visitanteDb.dt_insert : DateTime.Now,
                        dt_update = visitanteDb != null ? visitanteDb.dt_update : DateTime.Now,      
                        sincronizado = visitanteDb != null ? visitanteDb.sincronizado : true,
                        veiculo_marca_modelo = visitanteRecebido.ultimo_veiculo_marcamodelo,
                        veiculo_cor = visitanteRecebido.ultimo_veiculo_cor,
                        veiculo_placa = visitanteRecebido.ultimo_veiculo_placa,
                        pessoa = visitanteDb == null ? (int?)null : visitanteDb.pessoa,
                        ult_visita_dt_ini = visitanteRecebido.ult_visita_dt_ini,
                        ult_visita_dt_fim = visitanteRecebido.ult_visita_dt_fim,
                        ult_visita_finalizada = visitanteRecebido.ult_visita_finalizada,
                        ultima_visita_condominio_id = visitanteRecebido.ult_visita_cond,
                        interfonar = visitanteRecebido.interfonar,
                        dt_nascimento = visitanteRecebido.dt_nascimento,
                        endereco = visitanteRecebido.endereco,
                        endereco_numero = visitanteRecebido.end_numero,
                        endereco_bairro = visitanteRecebido.end_bairro,
                        endereco_cep = visitanteRecebido.end_cep,
                        endereco_estado = visitanteRecebido.end_estado,
                        endereco_cidade = visitanteRecebido.end_cidade,
                        endereco_observacao1 = visitanteRecebido.end_obs1,
                        endereco_observacao2 = visitanteRecebido.end_obs2,
                        endereco_complemento = visitanteRecebido.end_complemento
                    });
                    // Saving here gives the new visitor its id_local. Later steps need that value.
                    db.SaveChanges();
                }
                else
                {
                    // Overwrites the stored visitor with the server's values. The condominium is
                    // not among the fields assigned.
                    visitanteDb.visitante = visitanteRecebido.visitante;
                    visitanteDb.nome = visitanteRecebido.nome;
                    visitanteDb.nome_busca = Integrador.Utility.Util.RemoverAcentos(visitanteRecebido.nome);
                    visitanteDb.foto = visitanteRecebido.foto;
                    visitanteDb.documento = visitanteRecebido.documento;
                    visitanteDb.documento_tipo = visitanteRecebido.documento_tipo;
                    visitanteDb.documento_uf_id = visitanteRecebido.documento_uf;
                    visitanteDb.pais_id = visitanteRecebido.documento_pais;
                    visitanteDb.ultima_visita_unidade_id = visitanteRecebido.ultima_unidade_visitada;
                    visitanteDb.empresa = visitanteRecebido.empresa;
                    visitanteDb.telefone1 = visitanteRecebido.telefone1;
                    visitanteDb.telefone2 = visitanteRecebido.telefone2;
                    visitanteDb.visitante_tipo_id = visitanteRecebido.tipo;
                    visitanteDb.email = visitanteRecebido.email;
                    visitanteDb.obs_morador = visitanteRecebido.obs_morador;
                    visitanteDb.obs_portaria = visitanteRecebido.obs_portaria;
                    visitanteDb.ativo = visitanteRecebido.ativo;
                    visitanteDb.autoriza_veiculo = visitanteRecebido.autorizaVeiculo;
                    visitanteDb.dentro_condominio = visitanteRecebido.dentroCondominio;
                    // visitanteDb is non-null in this branch, so these three ternaries always keep
                    // the stored dt_insert, dt_update and sincronizado. An update from the server
                    // leaves the timestamps and the sync flag as they were.
                    visitanteDb.dt_insert = visitanteDb != null ? visitanteDb.dt_insert : DateTime.Now;
                    visitanteDb.dt_update = visitanteDb != null ? visitanteDb.dt_update : DateTime.Now;
                    visitanteDb.sincronizado = visitanteDb != null ? visitanteDb.sincronizado : true;
                    visitanteDb.veiculo_marca_modelo = visitanteRecebido.ultimo_veiculo_marcamodelo;
                    visitanteDb.veiculo_cor = visitanteRecebido.ultimo_veiculo_cor;
                    visitanteDb.veiculo_placa = visitanteRecebido.ultimo_veiculo_placa;
                    // This likewise keeps the stored pessoa unchanged.
                    visitanteDb.pessoa = visitanteDb == null ? (int?)null : visitanteDb.pessoa;
                    visitanteDb.ult_visita_dt_ini = visitanteRecebido.ult_visita_dt_ini;
                    visitanteDb.ult_visita_dt_fim = visitanteRecebido.ult_visita_dt_fim;
                    visitanteDb.ult_visita_finalizada = visitanteRecebido.ult_visita_finalizada;
                    visitanteDb.ultima_visita_condominio_id = visitanteRecebido.ult_visita_cond;
                    visitanteDb.interfonar = visitanteRecebido.interfonar;
                    visitanteDb.dt_nascimento = visitanteRecebido.dt_nascimento;
                    visitanteDb.endereco = visitanteRecebido.endereco;
                    visitanteDb.endereco_numero = visitanteRecebido.end_numero;
                    visitanteDb.endereco_bairro = visitanteRecebido.end_bairro;
                    visitanteDb.endereco_cep = visitanteRecebido.end_cep;
                    visitanteDb.endereco_estado = visitanteRecebido.end_estado;
                    visitanteDb.endereco_cidade = visitanteRecebido.end_cidade;
                    visitanteDb.endereco_observacao1 = visitanteRecebido.end_obs1;
                    visitanteDb.endereco_observacao2 = visitanteRecebido.end_obs2;
                    visitanteDb.endereco_complemento = visitanteRecebido.end_complemento;

                    // The save comes before the log call, so the logger sees the dates and
                    // id_local as they are stored.
                    db.SaveChanges();

                    // Passes the stored last-visit start and end, the local and server ids and
                    // this method's name to Util.LogVisitanteIfDataIgual.
                    Util.LogVisitanteIfDataIgual(visitanteDb.ult_visita_dt_ini, visitanteDb.ult_visita_dt_fim, visitanteDb.id_local, visitanteDb.visitante, "EscreverDispositivoWeb");
                }
                

                // Reads the visitor again by server id. On both the insert path and the update
                // path, the later device, resident-module and occurrence rows then take their
                // visitante_id_local from the stored row.
                visitanteDb = db.Visitante.FirstOrDefault(x => x.visitante == visitanteRecebido.visitante);

                // Upserts the device. The lookup behind dispositivoDb is described in the comment
                // above that lookup.
                if (dispositivoDb == null)
                {
                    // A pre-registered flag coming from the server is cleared before the insert.
                    // Combined with the ?? false below, every device inserted here has
                    // pre_cadastrado false, whether the server sent true, false or null.
                    if (dispositivoRecebido.pre_cadastrado == true)
                    {
                        dispositivoRecebido.pre_cadastrado = false;
                    }
                    // dispositivoDb is null on this path, so the ternaries in the initializer give
                    // dentro_condominio false, the current time for both dates, sincronizado true
                    // and pessoa null. Fingerprints are decoded from Base64, and null or empty
                    // strings become null. Invalid Base64 throws FormatException. A non-numeric
                    // id_digital makes int.Parse throw FormatException.
                    db.Dispositivo.Add(new MiveMex.DB.Model.Dispositivo
                    {
                        dispositivo = dispositivoRecebido.dispositivo,
                        condominio_id = dispositivoRecebido.cond.Value,
                        morador_id_local = moradorDb?.id_local,
                        morador_id = dispositivoRecebido.morador,
                        unidade_id = dispositivoRecebido.unidade,
                        visitante_id = dispositivoRecebido.visitante,
                        visitante_id_local = visitanteDb?.id_local,
                        autorizacao_acesso_id_local = autorizacaoAcessoDb?.id_local,
                        autorizacao_acesso_id = dispositivoRecebido.autorizacao_acesso,
                        device_id = dispositivoRecebido.device_id,
                        dt_inicio = dispositivoRecebido.dt_ini,
                        dt_fim = dispositivoRecebido.dt_fim,
                        tipo_id = dispositivoRecebido.tipo,
                        serial = dispositivoRecebido.serial,
                        contador = dispositivoRecebido.contador,
                        fingerprint1 = !string.IsNullOrEmpty(dispositivoRecebido.fingerprint1) ? Convert.FromBase64String(dispositivoRecebido.fingerprint1) : null,
                        fingerprint2 = !string.IsNullOrEmpty(dispositivoRecebido.fingerprint2) ? Convert.FromBase64String(dispositivoRecebido.fingerprint2) : null,
                        qualidade_fingerprint1 = dispositivoRecebido.qualidade_fingerprint1,
                        qualidade_fingerprint2 = dispositivoRecebido.qualidade_fingerprint2,
                        fingerprint_id = dispositivoRecebido.id_digital == null ? (int?)null :  int.Parse(dispositivoRecebido.id_digital),
                        cartao_numero = dispositivoRecebido.card_number,
                        senha = dispositivoRecebido.senha,
                        identificador = dispositivoRecebido.identificador,
                        modulo_tipo_id = dispositivoRecebido.modulo_tipo,
                        grupo_id = dispositivoRecebido.ica_grupo,
                        serial_exibicao = dispositivoRecebido.serial_exibicao,
                        serial_wiegand = dispositivoRecebido.serial_wiegand,
                        dt_ultimo_acesso = dispositivoRecebido.dt_ultimo_acesso,
                        dentro_condominio = dispositivoDb != null ? dispositivoDb.dentro_condominio : false,
                        ativo = dispositivoRecebido.ativo,
                        dt_insert = dispositivoDb != null ? dispositivoDb.dt_insert : DateTime.Now,
                        dt_update = dispositivoDb != null ? dispositivoDb.dt_update : DateTime.Now,
                        sincronizado = dispositivoDb != null ? dispositivoDb.sincronizado : true,
                        pessoa = dispositivoDb == null ? (int?)null : dispositivoDb.pessoa,
                        pessoa_exclusao = dispositivoRecebido.usuario_delecao,
                        atalho = dispositivoRecebido.atalho ?? false,
                        atalho_nome = dispositivoRecebido.atalho_nome,
                        pre_cadastrado = dispositivoRecebido.pre_cadastrado ?? false
                    });
                    db.SaveChanges();
                }
                else
                {
                    // Overwrites the stored device with the server values. The local link ids come
                    // from the rows resolved above, so a missing resident, visitor or
                    // authorization clears the matching *_id_local.
                    dispositivoDb.dispositivo = dispositivoRecebido.dispositivo;
                    // As with the insert, a null cond in the response throws here.
                    dispositivoDb.condominio_id = dispositivoRecebido.cond.Value;
                    dispositivoDb.morador_id_local = moradorDb?.id_local;
                    dispositivoDb.morador_id = dispositivoRecebido.morador;
                    dispositivoDb.unidade_id = dispositivoRecebido.unidade;
                    dispositivoDb.visitante_id = dispositivoRecebido.visitante;
                    dispositivoDb.visitante_id_local = visitanteDb?.id_local;
                    dispositivoDb.autorizacao_acesso_id_local = autorizacaoAcessoDb?.id_local;
                    dispositivoDb.autorizacao_acesso_id = dispositivoRecebido.autorizacao_acesso;
                    dispositivoDb.device_id = dispositivoRecebido.device_id;
                    dispositivoDb.dt_inicio = dispositivoRecebido.dt_ini;
                    dispositivoDb.dt_fim = dispositivoRecebido.dt_fim;
                    dispositivoDb.tipo_id = dispositivoRecebido.tipo;
                    dispositivoDb.serial = dispositivoRecebido.serial;
                    dispositivoDb.contador = dispositivoRecebido.contador;
                    // Fingerprint templates are replaced on every update. If the server sends an
                    // empty or null string, the stored template is cleared to null.
                    dispositivoDb.fingerprint1 = !string.IsNullOrEmpty(dispositivoRecebido.fingerprint1) ? Convert.FromBase64String(dispositivoRecebido.fingerprint1) : null;
                    dispositivoDb.fingerprint2 = !string.IsNullOrEmpty(dispositivoRecebido.fingerprint2) ? Convert.FromBase64String(dispositivoRecebido.fingerprint2) : null;
                    dispositivoDb.qualidade_fingerprint1 = dispositivoRecebido.qualidade_fingerprint1;
                    dispositivoDb.qualidade_fingerprint2 = dispositivoRecebido.qualidade_fingerprint2;
                    // A null id_digital clears fingerprint_id. Any other value must parse as an
                    // int.
                    dispositivoDb.fingerprint_id = dispositivoRecebido.id_digital == null ? (int?)null : int.Parse(dispositivoRecebido.id_digital);
                    dispositivoDb.cartao_numero = dispositivoRecebido.card_number;
                    dispositivoDb.senha = dispositivoRecebido.senha;
                    dispositivoDb.identificador = dispositivoRecebido.identificador;
                    dispositivoDb.modulo_tipo_id = dispositivoRecebido.modulo_tipo;
                    dispositivoDb.grupo_id = dispositivoRecebido.ica_grupo;
                    dispositivoDb.serial_exibicao = dispositivoRecebido.serial_exibicao;
                    dispositivoDb.serial_wiegand = dispositivoRecebido.serial_wiegand;
                    dispositivoDb.dt_ultimo_acesso = dispositivoRecebido.dt_ultimo_acesso;
                    // dispositivoDb is non-null in this branch, so dentro_condominio, dt_insert,
                    // dt_update, sincronizado and pessoa keep their stored values.
                    dispositivoDb.dentro_condominio = dispositivoDb != null ? dispositivoDb.dentro_condominio : false;
                    dispositivoDb.ativo = dispositivoRecebido.ativo;
                    dispositivoDb.dt_insert = dispositivoDb != null ? dispositivoDb.dt_insert : DateTime.Now;
                    dispositivoDb.dt_update = dispositivoDb != null ? dispositivoDb.dt_update : DateTime.Now;
                    dispositivoDb.sincronizado = dispositivoDb != null ? dispositivoDb.sincronizado : true;
                    dispositivoDb.pessoa = dispositivoDb == null ? (int?)null : dispositivoDb.pessoa;
                    dispositivoDb.pessoa_exclusao = dispositivoRecebido.usuario_delecao;
                    dispositivoDb.atalho = dispositivoRecebido.atalho ?? false;
                    dispositivoDb.atalho_nome = dispositivoRecebido.atalho_nome;
                    // A stored pre-registered device is turned into a normal one when it is
                    // written from the server. The flag is cleared and dt_update is stamped.
                    // sincronizado is set to false, unlike every other change in this branch, so
                    // this state change is marked as pending sync.
                    if (dispositivoDb.pre_cadastrado == true)
                    {
                        dispositivoDb.pre_cadastrado = false;
                        dispositivoDb.dt_update = DateTime.Now;
                        dispositivoDb.sincronizado = false;
                    }

                    // After this save the device row is read again by id, and its id_local becomes
                    // the device link for the device-module rows and the occurrence.
                    db.SaveChanges();
                }

                // This reload uses only the device id, like the first lookup. With duplicate rows
                // it may return a different row than the one
                // just written.
                dispositivoDb = db.Dispositivo.FirstOrDefault(x => x.dispositivo == dispositivoRecebido.dispositivo);

                // Upserts each downloaded device-module link, matching it against the stored rows
                // preloaded by server id.
                foreach (var dispModBaixado in result.ListDispositivoModulo)
                {
                    // The match uses the preloaded list, not a new query. If the response holds
                    // two links with the same server id and no stored row, the second one also
                    // reaches the insert path.
                    var dispModBD = dipositivosModuloDB.FirstOrDefault(x => x.dispositivo_modulo == dispModBaixado.ica_dispositivos_modulo);

                    // A new link can only be written when its module exists locally, because
                    // modulo_id_local must be set. If no local module has the server module id,
                    // the link is skipped without any message.
                    if (dispModBD == null)
                    {
                        var modId = db.Modulo.FirstOrDefault(y => y.modulo == dispModBaixado.ica_modulo)?.id_local;
                        if (modId != null)
                        {
                            // New links start with salvo_modulo false and sincronizado true. A
                            // null numero_tentativas is stored as 0. Both dates are set to the
                            // current time, and dt_salvo_modulo takes the server's dt_atz_modulo.
                            var moduloAdicionado = new DispositivoModulo
                            (
                                dispositivo_modulo: dispModBaixado.ica_dispositivos_modulo,
                                dispositivo_id: dispModBaixado.ica_dispositivo,
                                dispositivo_id_local: dispositivoDb.id_local,
                                modulo_id: dispModBaixado.ica_modulo,
                                modulo_id_local: modId.Value,
                                equipamento_dispositivo_id: dispModBaixado.equipamento_dispositivo_id,
                                salvo_modulo: false,
                                numero_tentativas: dispModBaixado.numero_tentativas ?? 0,
                                status: dispModBaixado.int_status,
                                ultima_operacao: dispModBaixado.int_operacao,
                                dt_salvo_modulo: dispModBaixado.dt_atz_modulo,
                                dt_insert: DateTime.Now,
                                dt_update: DateTime.Now,
                                sincronizado: true,
                                pessoa: null,
                                erro_id: dispModBaixado.erro_id,
                                erro_mensagem: dispModBaixado.erro_msg,
                                extra: false
                            );
                            db.DispositivoModulo.Add(moduloAdicionado);
                            db.SaveChanges();
                        }
                    }
                    else
                    {
                        // Updates the stored link from the server. Here dispositivo_id_local is
                        // pointed at the device row just read again. The module's local id is not
                        // reassigned.
                        dispModBD.dispositivo_modulo = dispModBaixado.ica_dispositivos_modulo;
                        dispModBD.dispositivo_id = dispModBaixado.ica_dispositivo;
                        dispModBD.dispositivo_id_local = dispositivoDb.id_local;
                        dispModBD.modulo_id = dispModBaixado.ica_modulo;
                        dispModBD.equipamento_dispositivo_id = dispModBaixado.equipamento_dispositivo_id;
                        // Every link present in the response is reset to salvo_modulo false,
                        // including one already marked true.
                        dispModBD.salvo_modulo = false;
                        dispModBD.numero_tentativas = dispModBaixado.numero_tentativas ?? 0;
                        dispModBD.status = dispModBaixado.int_status;
                        dispModBD.ultima_operacao = dispModBaixado.int_operacao;
                        // This line must run before sincronizado is set to true below. If the
                        // stored row is unsynced, its own dt_salvo_modulo is kept; otherwise the
                        // server's dt_atz_modulo replaces it. For example, a row with sincronizado
                        // false and a local save date keeps that date even when the server sends
                        // another one.
                        dispModBD.dt_salvo_modulo = dispModBD != null && !dispModBD.sincronizado ? dispModBD.dt_salvo_modulo : dispModBaixado.dt_atz_modulo;
                        dispModBD.dt_insert = dispModBD != null ? dispModBD.dt_insert : DateTime.Now;
                        dispModBD.dt_update = dispModBD != null ? dispModBD.dt_update : DateTime.Now;
                        // After this, the row counts as synced regardless of its previous state.
                        // The stored dt_insert, dt_update and pessoa are left unchanged.
                        dispModBD.sincronizado = true;
                        dispModBD.pessoa = dispModBD.pessoa;
                        dispModBD.erro_id = dispModBaixado.erro_id;
                        dispModBD.erro_mensagem = dispModBaixado.erro_msg;

                        db.SaveChanges();
                    }
                }

                // Upserts the resident-module row. moradorModuloDb is null when no owner was found
                // or when the owner had no row for this module.
                if (moradorModuloDb == null)
                {
                    Modulo modId = null;
                    // A server module id can match more than one local module row, so all of them
                    // are listed.
                    var listModulos = db.Modulo.Where(x => x.modulo == moradorModuloRecebido.modulo_id).ToList();
                    // Picks the first local module that also appears in a device-module link
                    // loaded before the link loop. Links inserted in that loop are not considered.
                    // If none match, modulo_id_local is stored as null.
                    modId = listModulos.FirstOrDefault(y => dipositivosModuloDB.Any(x => x.modulo_id_local == y.id_local));
                    
                    // moradorModuloDb is null here, so the ternaries give the current time for
                    // both dates, sincronizado true and pessoa null. The server's morador_modulo
                    // id goes into the dispositivo_controlid parameter, and
                    // autorizacao_acesso_id_local is always null.
                    db.MoradorModulo.Add(new MoradorModulo
                    (
                        dispositivo_controlid: moradorModuloRecebido.morador_modulo,
                        condominio_id: moradorModuloRecebido.cond,
                        morador_id: moradorModuloRecebido.morador,
                        morador_id_local: moradorDb?.id_local,
                        visitante_id: moradorModuloRecebido.visitante,
                        visitante_id_local: visitanteDb?.id_local,
                        userid_controlid: moradorModuloRecebido.user_id,
                        dt_insert: moradorModuloDb != null ? moradorModuloDb.dt_insert : DateTime.Now,
                        dt_update: moradorModuloDb != null ? moradorModuloDb.dt_update : DateTime.Now,
                        sincronizado: moradorModuloDb != null ? moradorModuloDb.sincronizado : true,
                        pessoa: moradorModuloDb?.pessoa,
                        modulo_id: moradorModuloRecebido.modulo_id,
                        modulo_id_local: modId?.id_local,
                        autorizacao_acesso_id: moradorModuloRecebido.autorizacao_acesso,
                        autorizacao_acesso_id_local: null
                    ));
                    db.SaveChanges();
                }
                else
                {
                    // Only the server ids, userid, the visitor's local id and the module id are
                    // replaced. condominio, morador_id_local and the module's local id keep their
                    // stored values.
                    moradorModuloDb.morador_modulo = moradorModuloRecebido.morador_modulo;
                    moradorModuloDb.morador_id = moradorModuloRecebido.morador;
                    moradorModuloDb.visitante_id = moradorModuloRecebido.visitante;
                    // visitanteDb here is the row read again after the visitor upsert, so its
                    // id_local is the stored one.
                    moradorModuloDb.visitante_id_local = visitanteDb.id_local;
                    moradorModuloDb.userid = moradorModuloRecebido.user_id;
                    // The row is marked synced after the update. dt_update is not changed.
                    moradorModuloDb.sincronizado = true;
                    moradorModuloDb.pessoa = moradorModuloDb.pessoa ?? null;
                    moradorModuloDb.modulo_id = moradorModuloRecebido.modulo_id;

                    db.SaveChanges();
                }

                // Upserts the occurrence by its server id.
                if (ocorrenciaDb == null)
                {
                    // A new occurrence is stored as synced with current timestamps. A null
                    // finalizada or notificar becomes false. The local visitor, resident and
                    // device ids come from the rows resolved above, each null when its row is
                    // missing.
                    db.Ocorrencia.Add(new Ocorrencia
                    (
                        ocorrencia: ocorrenciaRecebida.ocorrencia,
                        visitante_id: ocorrenciaRecebida.visitante,
                        visitante_id_local: visitanteDb?.id_local,
                        unidade_id: ocorrenciaRecebida.unidade,
                        morador_id: ocorrenciaRecebida.morador,
                        morador_id_local: moradorDb?.id_local,
                        condominio_id: ocorrenciaRecebida.condominio,
                        dispositivo_id: ocorrenciaRecebida.dispositivo,
                        dispositivo_id_local: dispositivoDb?.id_local,
                        area_id: ocorrenciaRecebida.area,
                        dt_chegada: ocorrenciaRecebida.dt_chegada,
                        dt_saida: ocorrenciaRecebida.dt_saida,
                        finalizada: ocorrenciaRecebida.finalizada ?? false,
                        dt_insert: DateTime.Now,
                        dt_update: DateTime.Now,
                        sincronizado: true,
                        pessoa: ocorrenciaRecebida.pessoa,
                        pessoa_finalizacao: ocorrenciaRecebida.pessoa_registro_retirada,
                        identificador: ocorrenciaRecebida.cracha,
                        autorizado_por: ocorrenciaRecebida.autorizado_por,
                        notificar: ocorrenciaRecebida.notificar ?? false,
                        condominio_origem: ocorrenciaRecebida.condominio_origem
                    ));
                    db.SaveChanges();
                }
                else
                {
                    // Overwrites the stored occurrence with the server values. notificar is not
                    // reassigned on this path.
                    ocorrenciaDb.ocorrencia = ocorrenciaRecebida.ocorrencia;
                    ocorrenciaDb.visitante_id = ocorrenciaRecebida.visitante;
                    ocorrenciaDb.visitante_id_local = visitanteDb?.id_local;
                    ocorrenciaDb.unidade_id = ocorrenciaRecebida.unidade;
                    ocorrenciaDb.morador_id = ocorrenciaRecebida.morador;
                    ocorrenciaDb.morador_id_local = moradorDb?.id_local;
                    ocorrenciaDb.condominio_id = ocorrenciaRecebida.condominio;
                    ocorrenciaDb.dispositivo_id = ocorrenciaRecebida.dispositivo;
                    // When the device row could not be read again, the stored local device link is
                    // kept instead of being cleared.
                    ocorrenciaDb.dispositivo_id_local = dispositivoDb != null ? dispositivoDb.id_local : ocorrenciaDb.dispositivo_id_local;
                    ocorrenciaDb.area_id = ocorrenciaRecebida.area;
                    ocorrenciaDb.dt_chegada = ocorrenciaRecebida.dt_chegada;
                    ocorrenciaDb.dt_saida = ocorrenciaRecebida.dt_saida;
                    ocorrenciaDb.finalizada = ocorrenciaRecebida.finalizada ?? false;
                    // ocorrenciaDb is non-null in this branch, so dt_insert, dt_update and
                    // sincronizado keep their stored values.
                    ocorrenciaDb.dt_insert = ocorrenciaDb != null ? ocorrenciaDb.dt_insert : DateTime.Now;
                    ocorrenciaDb.dt_update = ocorrenciaDb != null ? ocorrenciaDb.dt_update : DateTime.Now;
                    ocorrenciaDb.sincronizado = ocorrenciaDb != null ? ocorrenciaDb.sincronizado : true;
                    ocorrenciaDb.pessoa = ocorrenciaRecebida.pessoa;
                    ocorrenciaDb.pessoa_finalizacao = ocorrenciaRecebida.pessoa_registro_retirada;
                    ocorrenciaDb.identificador = ocorrenciaRecebida.cracha;
                    ocorrenciaDb.autorizado_por = ocorrenciaRecebida.autorizado_por;
                    ocorrenciaDb.condominio_origem = ocorrenciaRecebida.condominio_origem;
                    db.SaveChanges();
                }

                // Reads the occurrence again by server id, so the visitor update below uses the
                // stored unit, condominium, dates and finished flag.
                ocorrenciaDb = db.Ocorrencia.FirstOrDefault(x => x.ocorrencia == ocorrenciaRecebida.ocorrencia);

                // Copies the stored occurrence onto the visitor's last-visit fields. The visitor
                // read again after its upsert is normally present here.
                if(visitanteDb != null)
                {
                    if (ocorrenciaDb.unidade_id.HasValue)
                    {
                        visitanteDb.ultima_visita_unidade_id = ocorrenciaDb.unidade_id.Value;
                        visitanteDb.ultima_visita_condominio_id = null;
                    }
                    // This check runs after the unit check, so the condominium wins when both are
                    // set. For example, unidade_id 5 with condominio_id 2 leaves
                    // ultima_visita_condominio_id 2 and ultima_visita_unidade_id null. When
                    // neither is set, both fields keep the values written from the server earlier
                    // in this method.
                    if (ocorrenciaDb.condominio_id.HasValue)
                    {
                        visitanteDb.ultima_visita_condominio_id = ocorrenciaDb.condominio_id.Value;
                        visitanteDb.ultima_visita_unidade_id = null;
                    }
                    // Copies the visit's start, end and finished state to the visitor. The sync
                    // flag is cleared so this state is sent back to the server.
                    visitanteDb.ult_visita_dt_ini = ocorrenciaDb.dt_chegada;
                    visitanteDb.ult_visita_dt_fim = ocorrenciaDb.dt_saida;
                    // A null finalizada on the occurrence counts as not finished.
                    visitanteDb.ult_visita_finalizada = ocorrenciaDb.finalizada == true;
                    // This differs from the visitor upsert above, which kept the stored flag.
                    visitanteDb.sincronizado = false;
                    visitanteDb.dt_update = DateTime.Now;
                    db.SaveChanges();
                }

                // The task is started without being awaited or observed. The method goes on at
                // once, and an exception inside the hub call is not seen here.
                Task.Factory.StartNew(() =>
                {
                    Connectivity.SignalR.Hub.IntegradorHub.CarregarStatusVisitantes(null, null);
                });

                // The log message reads visitanteDb.nome, so it relies on the visitor row read
                // again earlier.
                MiveMex.Support.LogManager.Add(null, MiveMex.Enumeration.LogTipo.Information, "Escrevendo dispositivo web - Dados sincronizados, iniciando cadastro de dispositivo no modulos para visitante: " + visitanteDb.nome);
                // Queries the device by server id once more and passes its id_local, with true, to
                // EscreverDispositivos. This starts the next stage after every upsert above has
                // been saved.
                DispositivoController.EscreverDispositivos(new int?(db.Dispositivo.FirstOrDefault(x => x.dispositivo == dispositivoRecebido.dispositivo).id_local), true);
            }
        }


    }


}
