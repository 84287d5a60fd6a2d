/*
 * Builds the event lists for the monitoring and event screens. The queries read event rows along
 * with the names of their linked resident, visitor, authorization, vehicle, module and receiver,
 * and then Completar fills each row's display text, icon and colors in memory.
 * GetEventosMonitoramento reads the newest rows of EventoExibicao, while GetEventos filters,
 * counts and pages the joined query built by EventosGravados. Both open their own
 * IntegradorDbContext and read the rows into a list before the using block disposes it. The get*
 * helpers choose a value through if-chains, so the order of their branches decides which name,
 * serial, label or color wins. Results travel back in EventoConsultaResult, whose EventoConsulta
 * rows also expose Visibility values and a lazily loaded photo for WPF bindings.
 */
using MiveMex.DB.Model;
using MiveMexLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MiveMex.DB.Repository
{
    /// <summary>
    /// Repository for events. The two query methods below create and dispose their own
    /// IntegradorDbContext on each call instead of reading through the context passed to the
    /// constructor.
    /// </summary>
    public class EventoRepository : BaseRepository<Model.Evento>, IDisposable
    {
        public EventoRepository(IntegradorDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Picks the name shown for the person or vehicle behind an event. The first check labels a
        /// row "Não Cadastrado" before any name is looked at. Otherwise the first non-empty value
        /// wins, in this order: resident name, visitor name, authorization name, a vehicle
        /// description, the fixed text "Botoeira" for button events, and finally an empty string.
        /// </summary>
        private string getNomeMorador
            (
                int idLocal,
                int? idDispositivo, 
                string pessoaNome, 
                string visitanteNome, 
                string autorizacaoNome, 
                string marcaNome, 
                string modeloNome, 
                string corNome, 
                string placa,
                string AcionamentoNome,
                int? tipoEvento
            )
        {
            // Runs first, so a row that has a resident name is still shown as "Não Cadastrado"
            // when it has no device, no key name and a type other than BOTOEIRA. A null tipoEvento
            // also counts as not BOTOEIRA.
            if (!idDispositivo.HasValue && string.IsNullOrEmpty(AcionamentoNome) && tipoEvento != (int)Enumeration.EventoTipoGeral.BOTOEIRA)
                return "Não Cadastrado";

            // The vehicle branch runs only when the brand is non-empty, and it joins four parts
            // with " - ". For example, brand "B", model "M", color "C" and plate "P1" give "B - M
            // - C - P1". A null model, color or plate concatenates as an empty string, which
            // leaves an empty slot between two separators.
            if (!string.IsNullOrEmpty(pessoaNome))
                return pessoaNome;
            else if (!string.IsNullOrEmpty(visitanteNome))
                return visitanteNome;
            else if (!string.IsNullOrEmpty(autorizacaoNome))
                return autorizacaoNome;
            else if (!string.IsNullOrEmpty(marcaNome))
                return marcaNome + " - " + modeloNome + " - " + corNome + " - " + placa;
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.BOTOEIRA)
                return "Botoeira";
            else
                return "";
        }

        /// <summary>
        /// Chooses one document to show, in this order: CPF, then RG, then the visitor's document,
        /// then the authorization's document, and last the vehicle plate. It returns an empty
        /// string when all of them are null or empty. A person with both CPF and RG always shows
        /// the CPF.
        /// </summary>
        private string getDocumento
            (
                string pessoaRG,
                string pessoaCPF,
                string visitanteDocumento,
                string autorizacaoDocumento,
                string veiculoPlaca
            )
        {
            if (!string.IsNullOrEmpty(pessoaCPF))
                return pessoaCPF;
            else if (!string.IsNullOrEmpty(pessoaRG))
                return pessoaRG;
            else if (!string.IsNullOrEmpty(visitanteDocumento))
                return visitanteDocumento;
            else if (!string.IsNullOrEmpty(autorizacaoDocumento))
                return autorizacaoDocumento;
            else if (!string.IsNullOrEmpty(veiculoPlaca))
                return veiculoPlaca;
            else
                return "";
        }

        /// <summary>
        /// Builds the unit label as "block - unit" from the first owner that has data, in the order
        /// resident, visitor, authorization. It then falls back to the condominium name and finally
        /// to "Sem unidade". When a block name is present, the unit name is joined even if it is
        /// null or empty, which gives a label such as "A - ".
        /// </summary>
        private string getUnidadeNome
            (
                string MoradorBlocoNome,
                string MoradorUnidadeNome,
                string VisitanteBlocoNome,
                string VisitanteUnidadeNome,
                string AutorizacaoBlocoNome,
                string AutorizacaoUnidadeNome,
                string CondominioNome,
                string CondominioModuloNome,
                bool? CondominioModuloOculto
            )
        {
            // A hidden condominium module overrides every other case and returns the module name
            // as is, even when that name is null.
            if (CondominioModuloOculto == true)
            {
                return CondominioModuloNome;
            }
            else if (!string.IsNullOrEmpty(MoradorBlocoNome) && MoradorUnidadeNome.Contains(" - "))
            {
                // If the resident's unit name already contains " - ", it is returned alone so the
                // block is not added a second time. Unit "A - 101" stays "A - 101", while unit
                // "101" in block "A" goes to the next branch and becomes "A - 101".
                return MoradorUnidadeNome;
            }
            else if (!string.IsNullOrEmpty(MoradorBlocoNome))
            {
                return MoradorBlocoNome + " - " + MoradorUnidadeNome;
            }
            else if (!string.IsNullOrEmpty(MoradorUnidadeNome))
            {
                // A resident unit without a block name is shown by itself.
                return MoradorUnidadeNome;
            }
            else if (!string.IsNullOrEmpty(VisitanteBlocoNome))
            {
                // The visitor label, and below it the authorization label, is always joined as
                // block + " - " + unit when a block name exists. The " - " test is applied only to
                // the resident.
                return VisitanteBlocoNome + " - " + VisitanteUnidadeNome;
            }
            else if (!string.IsNullOrEmpty(VisitanteUnidadeNome))
            {
                return VisitanteUnidadeNome;
            }
            else if (!string.IsNullOrEmpty(AutorizacaoBlocoNome))
            {
                return AutorizacaoBlocoNome + " - " + AutorizacaoUnidadeNome;
            }
            else if (!string.IsNullOrEmpty(AutorizacaoUnidadeNome))
            {
                return AutorizacaoUnidadeNome;
            }
            else if (!string.IsNullOrEmpty(CondominioNome))
            {
                // The condominium name is the last real fallback, used only when no owner has a
                // block or unit name.
                return CondominioNome;
            }
            else
            {
                return "Sem unidade";
            }
        }

        /// <summary>
        /// Combines the receiver and output names as "receiver - output"; for example, "Portaria"
        /// and "Saída 1" give "Portaria - Saída 1". An output name that already contains " - " is
        /// returned unchanged. Because of that, running Completar again over the same row does not
        /// prefix the receiver twice. A receiver with no output name yields an empty string.
        /// </summary>
        private string getReceptorSaidaNome(string receptorNome, string saidaNome)
        {
            if (!string.IsNullOrEmpty(receptorNome) && !string.IsNullOrEmpty(saidaNome) && !saidaNome.Contains(" - "))
                return receptorNome + " - " + saidaNome;
            else if (!string.IsNullOrEmpty(saidaNome))
                return saidaNome;
            else
                return "";
        }

        /// <summary>
        /// Replaces a null or empty module name with the fixed label "Sem modulo".
        /// </summary>
        private string getModuloNome(string moduloNome)
        {
            if (string.IsNullOrEmpty(moduloNome))
            {
                return "Sem modulo";
            }
            else
            {
                return moduloNome;
            }
        }

        /// <summary>
        /// Formats a credential serial for display, preferring the device serial over the one
        /// stored with the event. A null moduloTipo returns "Sem serial" before any serial is read.
        /// Length is tested before module type, so a 10-digit or numeric 11-digit serial takes
        /// those formats for any module type. Only other lengths reach the module-specific formats.
        /// </summary>
        private string getSerial(string serialDispositivo, string serialEvento, int? moduloTipo = null)
        {
            if (moduloTipo == null)
            {
                return "Sem serial";
            }

            var serial = "";

            if (!string.IsNullOrEmpty(serialDispositivo))
            {
                serial = serialDispositivo;
            }
            else if (!string.IsNullOrEmpty(serialEvento))
            {
                serial = serialEvento;
            }

            if (serial.Length == 10)
            {
                // A 10-character serial is parsed as a decimal number, written as upper-case hex,
                // and its first two hex digits are dropped. For example, "0012345678" parses to
                // 12345678, whose hex is "BC614E", and Substring(2) leaves "614E", so the result
                // is " H: 614E" with a leading space. The format "X2" only sets a minimum of two
                // digits.
                var sHex = long.Parse(serial).ToString("X2").Substring(2);
                serial = " H: " + sHex;
            }
            else if (serial.Length == 11 && long.TryParse(serial, out _))
            {
                // Eleven characters that parse as a long go through
                // IntegradorLib.ConverterParaWiegandControlId, and that value goes through
                // ConverterDeWiegand. Both results are shown as "W: <converted> H: <hex>". The
                // TryParse guard keeps non-numeric 11-character serials out of this branch, so
                // they fall through to the module-type checks.
                var serialc = IntegradorLib.ConverterParaWiegandControlId(serial);
                var sHex = IntegradorLib.ConverterDeWiegand(serialc.ToString());
                serial = "W: " + serialc + " H: " + sHex;
            }
            else if (moduloTipo == (int)Enumeration.ModuloTipo.CONTROLADORA_CONTROLID)
            {
                // For the CONTROLADORA_CONTROLID module type, any other length goes through the
                // same two IntegradorLib calls, composed directly, and is shown as "H:<hex>
                // S:<original serial>".
                var sHex = IntegradorLib.ConverterDeWiegand(IntegradorLib.ConverterParaWiegandControlId(serial));
                serial = "H:" + sHex + " S:" + serial;
            }
            else if (moduloTipo == (int)Enumeration.ModuloTipo.INTELBRAS_CT3000)
            {
                // For the INTELBRAS_CT3000 module type, the serial is read as base-16 text and
                // shown in decimal and in hex. For example, "1A" gives 26, so the result is "D:26
                // H:1A"; "a" gives 10, which "X2" pads to "0A", so the result is "D:10 H:0A".
                int number = Convert.ToInt32(serial, 16);
                string hex = number.ToString("X2");
                serial = "D:" + number + " H:" + hex;
            }

            // Other module types with a serial length other than 10 or 11 return the raw serial,
            // or "" when both inputs were empty.
            return serial;
        }

        /// <summary>
        /// Maps an event type to its display label: null gives "Evento NI" and any unlisted type
        /// gives "". The branches overlap, so their order decides the label. DISPOSITIVO_ACIONADO
        /// is "Acionamento" only while inadiplente is false, and both NAO_CADASTRADO labels are
        /// chosen before inadiplente is checked. After that point, a true inadiplente turns every
        /// remaining type into "Acesso negado". For example, NAO_CADASTRADO stays "Não cadastrado",
        /// while PORTA_ABERTA becomes "Acesso negado".
        /// </summary>
        private string getEventoNome(int? tipoEvento, bool? dispositivoStatus, bool inadiplente = false)
        {
            if (tipoEvento == null)
            {
                return "Evento NI";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.DISPOSITIVO_ACIONADO && !inadiplente)
            {
                return "Acionamento";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.NAO_CADASTRADO && dispositivoStatus == false)
            {
                // Only an explicit false device status gives "Credencial inativa". A null status,
                // which is what a missing device row produces, falls through to "Não cadastrado".
                return "Credencial inativa";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.NAO_CADASTRADO)
            {
                return "Não cadastrado";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.ACESSO_NEGADO || inadiplente)
            {
                return "Acesso negado";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.CONTROLE_VAGAS_RECUSADO)
            {
                return "Bloqueio controle de vagas";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.BOTOEIRA)
            {
                return "Botoeira";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.ANTIPASSBACK_RECUSADO)
            {
                return "Intervalo curto";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.ZONA_TEMPO_RECUSADO)
            {
                return "Horário invalido";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.INTERFONE_RECUSADO)
            {
                return "Interfonar";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.LISTA_NEGRA)
            {
                return "Lista negra";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.AGUARDANDO_LIBERACAO)
            {
                return "Aguardando liberação";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.ANTICLONAGEM)
            {
                return "Anticlonagem";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.NEGADO_ADMINISTRACAO)
            {
                // NEGADO_ADMINISTRACAO is labelled "Inadimplente" even when the inadiplente flag
                // is false. When the flag is true, this type never reaches this branch and reads
                // "Acesso negado" instead.
                return "Inadimplente";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.PORTA_ABERTA)
            {
                return "Porta aberta";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.PORTA_FECHADA)
            {
                return "Porta fechada";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.PORTA_ABERTA_TIME_OUT)
            {
                return "Porta aberta timeout";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.ENTRADA_REGISTRADA_PORTEIRO)
            {
                return "Entrada registrada";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.SAIDA_REGISTRADA_PORTEIRO)
            {
                return "Saída registrada";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.MARCO_SAIDA)
            {
                return "Marcou saída";
            }
            else if (tipoEvento == (int)Enumeration.EventoTipoGeral.PASSAGEM)
            {
                return "Confirmação de passagem";
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// Picks the icon name for the kind of subject, and BOTOEIRA events get none. A vehicle
        /// wins over a person, so a resident row with a linked vehicle shows the car icon. Visitor
        /// and authorization share one icon, a key name with no linked subject shows the person
        /// icon, and anything else gets "cancel". Completar passes ids that come from left joins,
        /// so a missing visitor or authorization row arrives here as null.
        /// </summary>
        private string getIcone(
            int? veiculo,
            int? pessoa,
            int? visitante,
            int? autorizacao,
            string acionamentoNome,
            int? tipoEvento
        )
        {
            if (tipoEvento == (int)Enumeration.EventoTipoGeral.BOTOEIRA)
                return "";

            if (veiculo != null)
                return "directions_car";
            else if (pessoa != null)
                return "account_circle";
            else if (visitante != null || autorizacao != null)
                return "perm_contact_calendar";
            else if (!string.IsNullOrEmpty(acionamentoNome)) // Acionamento por alguem.
                return "account_circle";
            else
                return "cancel";


        }

        /// <summary>
        /// Returns the label for the kind of subject and, like getIcone, returns nothing for
        /// BOTOEIRA events. When the event's resident id is set, the resident type name is returned
        /// even if that name is null. Completar passes the visitor type name as visitanteNome, so a
        /// visitor row shows the visitor's type rather than the visitor's name. An authorization is
        /// detected by its name alone, a bare key name means "Operador", and when none of these is
        /// present the result is "Desconhecido".
        /// </summary>
        private string getTipoPessoaNome(
            int? Morador,
            string MoradorTipoNome,
            int? visitante,
            string visitanteNome,
            string autorizacaoNome,
            string acionamentoNome,
            int? tipoEvento
        )
        {
            if (tipoEvento == (int)Enumeration.EventoTipoGeral.BOTOEIRA)
                return "";

            if (Morador != null)
                return MoradorTipoNome;
            else if (visitante != null)
                return visitanteNome;
            else if (!string.IsNullOrEmpty(autorizacaoNome))
                return "Autorização de Acesso";
            else if (!string.IsNullOrEmpty(acionamentoNome)) // Acionamento por alguem.
                return "Operador";
            else
                return "Desconhecido";
        }

        // Cor de Fundo do contorno.
        private string getCorFundo(
            int? EventoTipo,
            bool Inadiplente = false
        )
        {
            // A null type is tested first, so it stays "white" even when the inadiplente flag is
            // set. The flag is part of the first group, so for a unit with the flag set every
            // non-null type gets the first color. That includes INTERFONE_RECUSADO,
            // AGUARDANDO_LIBERACAO and LISTA_NEGRA, which otherwise take the later colors.
            if (EventoTipo == null)
                return "white";
            else if (EventoTipo == (int)Enumeration.EventoTipoGeral.ACESSO_NEGADO || EventoTipo == (int)Enumeration.EventoTipoGeral.NAO_CADASTRADO || EventoTipo == (int)Enumeration.EventoTipoGeral.CONTROLE_VAGAS_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.ZONA_TEMPO_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.ANTIPASSBACK_RECUSADO || // Configuraveis.
                Inadiplente || // Flag inadiplencia.
                EventoTipo == (int)Enumeration.EventoTipoGeral.ANTICLONAGEM || EventoTipo == (int)Enumeration.EventoTipoGeral.NEGADO_ADMINISTRACAO // Anticlonagem ou unidade inadiplente.
                )
                return "#FC6868";
            else if (EventoTipo == (int)Enumeration.EventoTipoGeral.INTERFONE_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.AGUARDANDO_LIBERACAO)
                return "#FE8B5B";
            else if (EventoTipo == (int)Enumeration.EventoTipoGeral.LISTA_NEGRA)
                return "#232423";
            else
                return "white";
        }

        // Cor de Fundo dos botões de label
        private string getCorFonte(
            int? EventoTipo,
            bool Inadiplente = false
        )
        {
            // For a non-null type, the tested set is the same as the set that gives getCorFundo a
            // non-white background: all three of its groups plus the flag. Rows with a colored
            // background therefore get "#EEEEEE", and all other rows get "#919191". A null type
            // skips the test and returns "#919191" even when the flag is true.
            if (EventoTipo != null)
            {
                if (EventoTipo == (int)Enumeration.EventoTipoGeral.ACESSO_NEGADO || EventoTipo == (int)Enumeration.EventoTipoGeral.NAO_CADASTRADO || EventoTipo == (int)Enumeration.EventoTipoGeral.CONTROLE_VAGAS_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.ZONA_TEMPO_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.ANTIPASSBACK_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.INTERFONE_RECUSADO || // Configuraveis
                    Inadiplente || // Flag de inadiplencia
                    EventoTipo == (int)Enumeration.EventoTipoGeral.LISTA_NEGRA || EventoTipo == (int)Enumeration.EventoTipoGeral.AGUARDANDO_LIBERACAO || EventoTipo == (int)Enumeration.EventoTipoGeral.ANTICLONAGEM || EventoTipo == (int)Enumeration.EventoTipoGeral.NEGADO_ADMINISTRACAO) // Listanegra ou painel ou Anticlonagem.
                {
                    return "#EEEEEE";
                }
            }

            return "#919191"; // Acesso liberado
        }

        private string getCorFonteForte(
            int? EventoTipo,
            bool Inadiplente = false
        )
        {
            // Uses the same test as getCorFonte and differs only in its fallback, "#666666". Both
            // lists must stay in step with each other and with getCorFundo; otherwise a colored
            // background can end up with the fallback text color.
            if (EventoTipo != null)
            {
                if (EventoTipo == (int)Enumeration.EventoTipoGeral.ACESSO_NEGADO || EventoTipo == (int)Enumeration.EventoTipoGeral.NAO_CADASTRADO || EventoTipo == (int)Enumeration.EventoTipoGeral.CONTROLE_VAGAS_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.ZONA_TEMPO_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.ANTIPASSBACK_RECUSADO || EventoTipo == (int)Enumeration.EventoTipoGeral.INTERFONE_RECUSADO || // Configuraveis
                    Inadiplente || // Flag de inadiplencia
                    EventoTipo == (int)Enumeration.EventoTipoGeral.LISTA_NEGRA || EventoTipo == (int)Enumeration.EventoTipoGeral.AGUARDANDO_LIBERACAO || EventoTipo == (int)Enumeration.EventoTipoGeral.ANTICLONAGEM || EventoTipo == (int)Enumeration.EventoTipoGeral.NEGADO_ADMINISTRACAO) // Listanegra ou painel ou Anticlonagem.
                {
                    return "#EEEEEE";
                }
            }

            return "#666666";
        }

        /// <summary>
        /// Loads the 15 newest rows of EventoExibicao, by highest IdLocal, for the monitor. An
        /// empty modulos list turns off the module filter; otherwise rows with a null Modulo pass,
        /// and other rows must have a module in the list. A condominioId of 0 turns off the
        /// condominium filter. filtroEventos lists types to hide; a null type is compared as -1, so
        /// it is hidden only when -1 is in that list.
        /// </summary>
        public EventoConsultaResult GetEventosMonitoramento(int[] modulos, int[] filtroEventos, int condominioId = 0)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var eventos = dbContext.EventoExibicao.Where(x => 
                    (!modulos.Any() || (x.Modulo == null || modulos.Contains(x.Modulo ?? 0))) &&
                    (condominioId == 0 || x.CondominioId == condominioId) &&
                    (!filtroEventos.Contains(x.EventoTipo ?? -1))
                ).OrderByDescending(x => x.IdLocal)
                .Take(15);

                // Consultar runs the query with ToList inside this using block, so the rows are
                // read before the context is disposed. The total passed to the result is always 0.
                return new EventoConsultaResult(Consultar(eventos), 0);
            }
        }

        /// <summary>
        /// Página de eventos da tela de eventos, do mais novo ao mais antigo. Os filtros null (e os
        /// itens em branco dos combos: id 0 de bloco, unidade, receptor, saída e módulo, tipo de
        /// dispositivo -1) não restringem; modulos vazio não filtra por
        /// módulo. paginar pula skip e toma take no banco; idEventoAntes e idEventoDepois limitam
        /// o IdLocal e maxRecords o número de linhas; visitanteIdLocal/autorizacaoIdLocal trazem os
        /// eventos de um visitante ou autorização e eventoIdLocal um só evento. O total conta as
        /// linhas filtradas.
        /// </summary>
        public EventoConsultaResult GetEventos(int skip, int take, string nomeDocumento, string numeroCartao, int? bloco, int? unidade,
            int? receptor, int? saida, int? modulo, int? dispositivoTipo, DateTime? dtInicio, DateTime? dtFim, int[] modulos,
            bool paginar, int? idEventoAntes, int? idEventoDepois, int? maxRecords, int? visitanteIdLocal = null, int? autorizacaoIdLocal = null, int? eventoIdLocal = null)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // Applies the same module rule as the monitor: an empty modulos list keeps every
                // row, and otherwise rows with no module are kept as well. Each Where added below
                // narrows the rows further; they are combined with AND.
                var eventos = EventosGravados(dbContext).Where(x => !modulos.Any() || x.Modulo == null || modulos.Contains(x.Modulo ?? 0));
                if (!string.IsNullOrWhiteSpace(nomeDocumento))
                    eventos = eventos.Where(x => x.PessoaNome.Contains(nomeDocumento) || x.VisitanteNome.Contains(nomeDocumento) || x.AutorizacaoNome.Contains(nomeDocumento)
                        || x.PessoaCPF.Contains(nomeDocumento) || x.PessoaRG.Contains(nomeDocumento) || x.VisitanteDocumento.Contains(nomeDocumento) || x.AutorizacaoDocumento.Contains(nomeDocumento));
                // The card number matches either the serial stored with the event or the serial of
                // the linked device.
                if (!string.IsNullOrWhiteSpace(numeroCartao))
                    eventos = eventos.Where(x => x.EventoSerial.Contains(numeroCartao) || x.DispositivoSerial.Contains(numeroCartao));
                // A block or unit matches either the resident's unit or the authorization's unit.
                // The visitor's unit is not part of this test.
                if (bloco != null && bloco != 0)
                    eventos = eventos.Where(x => x.BlocoId == bloco || x.AutorizacaoBlocoId == bloco);
                if (unidade != null && unidade != 0)
                    eventos = eventos.Where(x => x.UnidadeID == unidade || x.AutorizacaoUnidadeID == unidade);
                if (receptor != null && receptor != 0)
                    eventos = eventos.Where(x => x.Receptor == receptor);
                if (saida != null && saida != 0)
                    eventos = eventos.Where(x => x.Saida == saida);
                if (modulo != null && modulo != 0)
                    eventos = eventos.Where(x => x.Modulo == modulo);
                if (dispositivoTipo != null && dispositivoTipo != -1)
                    eventos = eventos.Where(x => x.DispositivoTipo == dispositivoTipo);
                // Both date bounds are inclusive.
                if (dtInicio != null)
                    eventos = eventos.Where(x => x.Data >= dtInicio);
                if (dtFim != null)
                    eventos = eventos.Where(x => x.Data <= dtFim);
                // idEventoAntes and idEventoDepois are exclusive bounds on IdLocal; for example,
                // idEventoAntes 100 keeps rows with IdLocal 99 and below.
                if (idEventoAntes != null)
                    eventos = eventos.Where(x => x.IdLocal < idEventoAntes);
                if (idEventoDepois != null)
                    eventos = eventos.Where(x => x.IdLocal > idEventoDepois);
                // When both ids are given, a row needs to match only one of them. Each side is
                // guarded by its own null test, so a missing id cannot match rows whose column is
                // null.
                if (visitanteIdLocal != null || autorizacaoIdLocal != null)
                    eventos = eventos.Where(x => (visitanteIdLocal != null && x.VisitanteIdLocal == visitanteIdLocal) || (autorizacaoIdLocal != null && x.AutorizacaoIdLocal == autorizacaoIdLocal));
                if (eventoIdLocal != null)
                    eventos = eventos.Where(x => x.IdLocal == eventoIdLocal);

                // Counted after all filters but before ordering, Skip/Take and maxRecords, so the
                // total is the number of matching rows, not the size of the page. The count runs
                // as a separate query from the one that reads the page.
                var total = eventos.Count();
                eventos = eventos.OrderByDescending(x => x.IdLocal);
                // Paging runs in the database on the IdLocal-descending order; for example, skip
                // 20 and take 10 return the 21st to 30th newest matches.
                if (paginar)
                    eventos = eventos.Skip(skip).Take(take);
                // maxRecords is applied after paging, so it can only shorten the page; take 10
                // with maxRecords 5 gives the first 5 of those 10 rows.
                if (maxRecords != null)
                    eventos = eventos.Take(maxRecords.Value);
                // ToList reads the rows while the context is still open, and Completar then fills
                // the display fields in memory.
                return new EventoConsultaResult(Completar(eventos.ToList()), total);
            }
        }

        /// <summary>
        /// Os eventos gravados (tabela Evento) com os nomes das tabelas ligadas: é deles que a tela
        /// de eventos pagina e que cada linha de EventoExibicao é montada. Visitante e autorização
        /// vêm do evento ou, sem eles, da credencial lida.
        /// </summary>
        private static IQueryable<EventoConsulta> EventosGravados(IntegradorDbContext db)
        {
            // Each from ... Where ... DefaultIfEmpty pair is a left join. An event is kept even
            // when its device, resident, module or another linked row is missing, and the fields
            // from that row come back null. The joins chain: person, unit and vehicle come through
            // the resident, the block through the unit, and the condominium through the module.
            // The visitor type must match both the type and the visitor's condominium.
            return from e in db.Evento
                   from d in db.Dispositivo.Where(x => x.id_local == e.dispositivo_id_local).DefaultIfEmpty()
                   from dt in db.DispositivoTipo.Where(x => x.dispositivo_tipo == e.dispositivo_tipo).DefaultIfEmpty()
                   from m in db.Morador.Where(x => x.id_local == e.morador_id_local).DefaultIfEmpty()
                   from p in db.Pessoa.Where(x => x.id_local == m.pessoa_id_local).DefaultIfEmpty()
                   from mt in db.MoradorTipo.Where(x => x.morador_tipo == m.morador_tipo_id).DefaultIfEmpty()
                   from u in db.Unidade.Where(x => x.unidade == m.unidade_id).DefaultIfEmpty()
                   from b in db.Bloco.Where(x => x.bloco == u.bloco_id).DefaultIfEmpty()
                   from ve in db.Veiculo.Where(x => x.id_local == m.veiculo_id_local).DefaultIfEmpty()
                   from vma in db.VeiculoMarca.Where(x => x.marca == ve.marca_id).DefaultIfEmpty()
                   from vmo in db.VeiculoModelo.Where(x => x.modelo == ve.modelo_id).DefaultIfEmpty()
                   from vc in db.VeiculoCor.Where(x => x.cor == ve.cor_id).DefaultIfEmpty()
                   from mo in db.Modulo.Where(x => x.modulo == e.modulo).DefaultIfEmpty()
                   from c in db.Condominio.Where(x => x.condominio == mo.condominio_id).DefaultIfEmpty()
                   from r in db.Receptor.Where(x => x.receptor == e.receptor_id).DefaultIfEmpty()
                   from s in db.ReceptorSaida.Where(x => x.receptor_saida == e.receptor_saida_id).DefaultIfEmpty()
                   from v in db.Visitante.Where(x => x.id_local == (e.visitante_id_local ?? d.visitante_id_local)).DefaultIfEmpty()
                   from vt in db.VisitanteTipo.Where(x => x.visitante_tipo == v.visitante_tipo_id && x.condominio_id == v.condominio_id).DefaultIfEmpty()
                   from vu in db.Unidade.Where(x => x.unidade == v.ultima_visita_unidade_id).DefaultIfEmpty()
                   from vb in db.Bloco.Where(x => x.bloco == vu.bloco_id).DefaultIfEmpty()
                   from a in db.AutorizacaoAcesso.Where(x => x.id_local == (e.autorizacao_acesso_id_local ?? d.autorizacao_acesso_id_local)).DefaultIfEmpty()
                   from au in db.Unidade.Where(x => x.unidade == a.unidade_id).DefaultIfEmpty()
                   from ab in db.Bloco.Where(x => x.bloco == au.bloco_id).DefaultIfEmpty()
                   from ma in db.Morador.Where(x => x.id_local == e.morador_acionador_id_local).DefaultIfEmpty()
                   from mp in db.Pessoa.Where(x => x.id_local == ma.pessoa_id_local).DefaultIfEmpty()
                   select new EventoConsulta
                   {
                       // Non-nullable columns from left-joined rows are cast to int? or bool?, so
                       // a missing row yields null instead of failing when the row is
                       // materialized. MoradorNome starts here as the person's name, and Completar
                       // later replaces it with the chosen display name.
                       IdLocal = e.id_local,
                       EventoTipo = e.tipo,
                       DipositivoID = e.dispositivo_id_local,
                       DispositivoTipoNome = dt.nome,
                       DispositivoTipo = e.dispositivo_tipo,
                       DispositivoSerial = d.serial,
                       DispositivoStatus = (bool?)d.ativo,
                       EventoSerial = e.serial,
                       MoradorIdLocal = e.morador_id_local,
                       Morador = e.morador_id,
                       MoradorTipoNome = mt.nome,
                       MoradorGrupo = mt.grupo,
                       BlocoId = (int?)u.bloco_id,
                       UnidadeID = (int?)u.unidade,
                       BlocoNome = b.nome,
                       UnidadeNome = u.nome,
                       ModuloNome = mo.nome,
                       Modulo = e.modulo,
                       ModuloTipo = mo.modulo_tipo_id,
                       ReceptorNome = r.nome,
                       Receptor = e.receptor_id,
                       SaidaNome = s.nome,
                       Saida = e.receptor_saida_id,
                       Data = e.data,
                       Pessoa = (int?)p.id_local,
                       Veiculo = (int?)ve.id_local,
                       VisitanteIdLocal = (int?)v.id_local,
                       Visitante = v.visitante,
                       VisitanteFoto = v.foto,
                       PessoaNome = p.nome,
                       VisitanteNome = v.nome,
                       VisitanteDocumento = v.documento,
                       VisitanteTipoNome = vt.nome,
                       VisitanteUnidadeNome = vu.nome,
                       VisitanteBlocoNome = vb.nome,
                       VeiculoMarcaNome = vma.nome,
                       VeiculoModeloNome = vmo.nome,
                       VeiculoCorNome = vc.nome,
                       VeiculoPlaca = ve.placa,
                       VeiculoFoto = ve.foto,
                       PessoaFoto = p.foto,
                       AutorizacaoIdLocal = (int?)a.id_local,
                       Autorizacao = (int?)a.autorizacao_acesso,
                       AutorizacaoNome = a.nome,
                       AutorizacaoDocumento = a.documento,
                       AutorizacaoFoto = a.foto,
                       AutorizacaoBlocoId = (int?)au.bloco_id,
                       AutorizacaoBlocoNome = ab.nome,
                       AutorizacaoUnidadeID = (int?)au.unidade,
                       AutorizacaoUnidadeNome = au.nome,
                       CorrespondenciaAtiva = (bool?)u.correspondencia_ativa,
                       MoradorNome = p.nome,
                       PessoaCPF = p.cpf,
                       PessoaRG = p.rg,
                       AcionamentoNome = e.chave,
                       UnidadeInadiplente = u.inadimplente,
                       CondominioId = (int?)mo.condominio_id,
                       CondominioNome = c.nome,
                       MoradorAcionadorIdLocal = e.morador_acionador_id_local,
                       MoradorAcionadorId = e.morador_acionador_id,
                       MoradorAcionadorNome = mp.nome
                   };
        }

        /// <summary>
        /// Lê os eventos pedidos e completa em memória os nomes, ícones e cores de exibição.
        /// </summary>
        private List<EventoConsulta> Consultar(IQueryable<EventoExibicao> eventos)
        {
            {
                // EventoExibicao already holds the display columns, so this query only copies them
                // into EventoConsulta, and ToList runs it in the database. Fields not copied here,
                // such as CondominioId and the acionador fields, keep their default values.
                return Completar(eventos.Select(x => new EventoConsulta
                {
                    IdLocal = x.IdLocal,
                    EventoTipo = x.EventoTipo,
                    DipositivoID = x.DipositivoID,
                    DispositivoTipoNome = x.DispositivoTipoNome,
                    DispositivoTipo = x.DispositivoTipo,
                    DispositivoSerial = x.DispositivoSerial,
                    DispositivoStatus = x.DispositivoStatus,
                    EventoSerial = x.EventoSerial,
                    MoradorIdLocal = x.MoradorIdLocal,
                    Morador = x.Morador,
                    MoradorTipoNome = x.MoradorTipoNome,
                    BlocoId = x.BlocoId,
                    UnidadeID = x.UnidadeID,
                    ModuloNome = x.ModuloNome,
                    Modulo = x.Modulo,
                    ModuloTipo = x.ModuloTipo,
                    ReceptorNome = x.ReceptorNome,
                    Receptor = x.Receptor,
                    SaidaNome = x.SaidaNome,
                    Saida = x.Saida,
                    Data = x.Data,
                    Pessoa = x.Pessoa,
                    Veiculo = x.Veiculo,
                    VisitanteIdLocal = x.VisitanteIdLocal,
                    Visitante = x.Visitante,
                    VisitanteFoto = x.VisitanteFoto,
                    PessoaNome = x.PessoaNome,
                    VisitanteNome = x.VisitanteNome,
                    VisitanteDocumento = x.VisitanteDocumento,
                    VisitanteTipoNome = x.VisitanteTipoNome,
                    VisitanteUnidadeNome = x.VisitanteUnidadeNome,
                    VisitanteBlocoNome = x.VisitanteBlocoNome,
                    VeiculoMarcaNome = x.VeiculoMarcaNome,
                    VeiculoModeloNome = x.VeiculoModeloNome,
                    VeiculoCorNome = x.VeiculoCorNome,
                    VeiculoPlaca = x.VeiculoPlaca,
                    VeiculoFoto = x.VeiculoFoto,
                    BlocoNome = x.BlocoNome,
                    UnidadeNome = x.UnidadeNome,
                    MoradorGrupo = x.MoradorGrupo,
                    PessoaFoto = x.PessoaFoto,
                    AutorizacaoIdLocal = x.AutorizacaoIdLocal,
                    Autorizacao = x.Autorizacao,
                    AutorizacaoNome = x.AutorizacaoNome,
                    AutorizacaoDocumento = x.AutorizacaoDocumento,
                    AutorizacaoFoto = x.AutorizacaoFoto,
                    AutorizacaoBlocoId = x.AutorizacaoBlocoID,
                    AutorizacaoBlocoNome = x.AutorizacaoBlocoNome,
                    AutorizacaoUnidadeID = x.AutorizacaoUnidadeID,
                    AutorizacaoUnidadeNome = x.AutorizacaoUnidadeNome,
                    CorrespondenciaAtiva = x.CorrespondenciaAtiva,
                    MoradorNome = x.MoradorNome,
                    PessoaCPF = x.PessoaCPF,
                    PessoaRG = x.PessoaRG,
                    AcionamentoNome = x.AcionamentoNome,
                    UnidadeInadiplente = x.UnidadeInadiplente,
                    CondominioNome = x.CondominioNome
                }).ToList());
            }
        }

        /// <summary>
        /// Fills each row in place and returns the same list, so callers holding either reference
        /// see the changes. Each input is read before its output overwrites it:
        /// getReceptorSaidaNome reads SaidaNome and writes it back, and getNomeMorador replaces
        /// MoradorNome. A null UnidadeInadiplente is treated as false for the label and for all
        /// three colors. An empty list is returned unchanged.
        /// </summary>
        private List<EventoConsulta> Completar(List<EventoConsulta> data)
        {
            {
                foreach (var result in data)
                {
                    result.MoradorNome = getNomeMorador(
                        result.IdLocal,
                        result.DipositivoID,
                        result.PessoaNome,
                        result.VisitanteNome,
                        result.AutorizacaoNome,
                        result.VeiculoMarcaNome,
                        result.VeiculoModeloNome,
                        result.VeiculoCorNome,
                        result.VeiculoPlaca,
                        result.AcionamentoNome,
                        result.EventoTipo
                    );

                    result.TipoPessoaIcone = getIcone(
                        result.Veiculo,
                        result.Pessoa,
                        result.VisitanteIdLocal,
                        result.Autorizacao,
                        result.AcionamentoNome,
                        result.EventoTipo
                    );

                    result.TipoPessoaNome = getTipoPessoaNome(
                        result.Morador,
                        result.MoradorTipoNome,
                        result.VisitanteIdLocal,
                        result.VisitanteTipoNome,
                        result.AutorizacaoNome,
                        result.AcionamentoNome,
                        result.EventoTipo
                    );

                    result.SaidaNome = getReceptorSaidaNome(result.ReceptorNome, result.SaidaNome);
                    result.EventoTipoNome = getEventoNome(result.EventoTipo, result.DispositivoStatus, result.UnidadeInadiplente ?? false);
                    result.EventoCorFundo = getCorFundo(result.EventoTipo, result.UnidadeInadiplente ?? false);
                    result.EventoCorFonte = getCorFonte(result.EventoTipo, result.UnidadeInadiplente ?? false);
                    result.EventoCorFonteForte = getCorFonteForte(result.EventoTipo, result.UnidadeInadiplente ?? false);
                }

                return data;
            }
        }

        /// <summary>
        /// Row handed to the event screens. The query fills the raw columns and Completar fills the
        /// display strings. The read-only Visibility properties are computed on every get from the
        /// ids and flags, so they follow later changes to those properties.
        /// </summary>
        public class EventoConsulta
        {
            public int IdLocal { get; set; }
            public int? DipositivoID { get; set; }
            public string DispositivoTipoNome { get; set; }
            public int? DispositivoTipo { get; set; }
            public string DispositivoSerial { get; set; }
            public bool? DispositivoStatus { get; set; }
            public string EventoSerial { get; set; }
            public int? EventoTipo { get; set; }
            public string EventoCorFundo { get; set; }
            public string EventoCorFonte { get; set; }
            public string EventoCorFonteForte { get; set; }
            public string EventoTipoNome { get; set; }
            public string MoradorNome { get; set; }
            public string MoradorTipoNome { get; set; }
            public string Documento { get; set; }
            public int? UnidadeID { get; set; }
            public int? BlocoId { get; set; }
            public int? VisitanteBlocoId { get; set; }
            public int? VisitanteUnidadeID { get; set; }
            public int? AutorizacaoBlocoId { get; set; }
            public int? AutorizacaoUnidadeID { get; set; }
            public string ModuloNome { get; set; }
            public int? Modulo { get; set; }
            public int? ModuloTipo { get; set; }
            public string ReceptorNome { get; set; }
            public int? Receptor { get; set; }
            public string SaidaNome { get; set; }
            public int? Saida { get; set; }
            public int TipoPessoa { get; set; }
            public string TipoPessoaIcone { get; set; }
            public string TipoPessoaNome { get; set; }
            public bool? CorrespondenciaAtiva { get; set; }
            public string AcionamentoNome { get; set; }
            public int? CondominioId { get; set; }
            /// <summary>
            /// Visible when any of the resident, visitor or authorization ids is set, or when the
            /// unit has correspondence enabled. A null CorrespondenciaAtiva counts as false.
            /// </summary>
            public Visibility? AlgumIconeAtivo
            {
                get
                {
                    return TratarAlgumIconeAtivo(CorrespondenciaAtiva ?? false, MoradorIdLocal, VisitanteIdLocal, AutorizacaoIdLocal);
                }
            }
            public Visibility? CorrespondenciaAtivaLabel
            {
                get
                {
                    return TratarCorrespondenciaAtiva(CorrespondenciaAtiva ?? false);
                }
            }
            /// <summary>
            /// Uses the same three ids as AlgumIconeAtivo but ignores correspondence, so it can be
            /// Collapsed while AlgumIconeAtivo is Visible.
            /// </summary>
            public Visibility? AbrirCadastroLabel
            {
                get
                {
                    return TratarAbrirCadastroAtivo(MoradorIdLocal, VisitanteIdLocal, AutorizacaoIdLocal);
                }

            }

            /// <summary>
            /// Visible only for CONTROLE_VAGAS_RECUSADO events.
            /// </summary>
            public Visibility? ControleVagasLabel
            {
                get
                {
                    return TratarControleVagas(EventoTipo);
                }

            }

            /// <summary>
            /// Cache behind Foto; null means the photo has not been loaded yet.
            /// </summary>
            private object foto;
            public object Foto
            {
                // On the first get, asks GaleriaRepository.GetImagePath for the resident, visitor
                // or authorization image, and GetFoto substitutes a default picture when there is
                // none. The result is stored, so later gets do not query the gallery again. The
                // setter replaces the cached value, and setting it to null makes the next get load
                // the photo again.
                get { return foto ?? (foto = GetFoto(MoradorGrupo, GaleriaRepository.GetImagePath(MoradorIdLocal, VisitanteIdLocal, AutorizacaoIdLocal, false))); }
                set { foto = value; }
            }
            public DateTime Data { get; set; }
            public int? Pessoa { get; set; }
            public int? Veiculo { get; set; }
            public int? VisitanteIdLocal { get; set; }
            public int? Visitante { get; set; }
            public int? AutorizacaoIdLocal { get; set; }
            public int? Autorizacao { get; set; }
            public string PessoaNome { get; set; }
            public string PessoaRG { get; set; }
            public string PessoaCPF { get; set; }
            public string VisitanteNome { get; set; }
            public string VisitanteTipoNome { get; set; }
            public string VisitanteDocumento { get; set; }
            public string VisitanteUnidadeNome { get; set; }
            public string VisitanteBlocoNome { get; set; }
            public string AutorizacaoNome { get; set; }
            public string AutorizacaoDocumento { get; set; }
            public string VeiculoMarcaNome { get; set; }
            public string VeiculoModeloNome { get; set; }
            public string VeiculoCorNome { get; set; }
            public string VeiculoPlaca { get; set; }
            public string VeiculoFoto { get; set; }
            public string BlocoNome { get; set; }
            public string UnidadeNome { get; set; }
            public string MoradorGrupo { get; set; }
            public string PessoaFoto { get; set; }
            public string VisitanteFoto { get; set; }
            public string AutorizacaoFoto { get; set; }
            public string AutorizacaoUnidadeNome { get; set; }
            public string AutorizacaoBlocoNome { get; set; }
            public int? MoradorIdLocal { get; set; }
            public int? Morador { get; set; }
            public int? MoradorAcionadorIdLocal { get; set; }
            public int? MoradorAcionadorId { get; set; }
            public string MoradorAcionadorTipo { get; set; }
            public string MoradorAcionadorNome { get; set; }
            public bool? UnidadeInadiplente { get; set; }
            public string AutorizadoPor { get; set; }
            public string CondominioNome { get; set; }
            public int? CondominioDispositivoId { get; set; }
            public string CondominioDispositivoNome { get; set; }
            public bool? CondominioDispositivoOculto { get; set; }

            /// <summary>
            /// Returns the given image path when it is not null; otherwise it picks a default by
            /// MoradorGrupo. "MOR" gives the resident default, "VEI" the vehicle default, and any
            /// other value, including null, the visitor default. An empty string counts as a path,
            /// not as missing.
            /// </summary>
            private string GetFoto(string moradorGrupo, string imagem)
            {

                if (moradorGrupo == "MOR")
                {
                    if (imagem != null)
                        return imagem;
                    else
                        return GlobalVariables.FOTO_PADRAO_MORADOR;
                }
                else if (moradorGrupo == "VEI")
                {
                    if (imagem != null)
                        return imagem;
                    else
                        return GlobalVariables.FOTO_PADRAO_VEICULO;
                }
                else
                {

                    if (imagem != null)
                        return imagem;
                    else
                        return GlobalVariables.FOTO_PADRAO_VISITANTE;

                }

            }

            /// <summary>
            /// Returns Collapsed rather than Hidden, so the label also gives up its layout space
            /// when it is not shown.
            /// </summary>
            public Visibility TratarCorrespondenciaAtiva(bool CorrespondenciaAtiva)
            {
                if (CorrespondenciaAtiva)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }

            /// <summary>
            /// Any one of the three ids being set is enough to show the action.
            /// </summary>
            public Visibility TratarAbrirCadastroAtivo(int? moradorId, int? visitanteId, int? autorizacaoAcessoId)
            {
                if (moradorId != null || visitanteId != null || autorizacaoAcessoId != null)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

            public Visibility TratarControleVagas(int? tipoEvento)
            {
                if (tipoEvento == (int)Enumeration.EventoTipoGeral.CONTROLE_VAGAS_RECUSADO)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

            /// <summary>
            /// Any single condition is enough for Visible; Collapsed requires correspondence to be
            /// off and all three ids to be null.
            /// </summary>
            public Visibility TratarAlgumIconeAtivo(
                bool CorrespondenciaAtiva,
                int? moradorId,
                int? visitanteId,
                int? autorizacaoAcessoIdLocal
            )
            {
                if (CorrespondenciaAtiva ||
                    moradorId != null ||
                    visitanteId != null ||
                    autorizacaoAcessoIdLocal != null
                )
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Pairs one list of rows with the count of matching rows; GetEventos counts before paging,
        /// and GetEventosMonitoramento always sends 0. The parameterless constructor leaves
        /// listaEventos null and totalRegistros at 0.
        /// </summary>
        public class EventoConsultaResult
        {
            public List<EventoConsulta> listaEventos;
            public int totalRegistros;

            public EventoConsultaResult()
            {
            }

            public EventoConsultaResult(List<EventoConsulta> listaEventos, int totalRegistros)
            {
                this.listaEventos = listaEventos;
                this.totalRegistros = totalRegistros;
            }
        }
    }
}
