using Integrador.Connectivity.SignalR.Client;
using Integrador.Connectivity.SignalR.Hub;
using MiveMex.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using static MiveMex.DB.Utility.Predicate;
using Integrador.Utility;
using Integrador.Utility.Extension;
using Newtonsoft.Json.Linq;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Windows;
using static Integrador.View.VisitanteHelper;
using System.Net.NetworkInformation;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using IntegradorException = Integrador.Utility.IntegradorException;

namespace Integrador.Controller
{
    public static partial class VisitanteController
    {
        /// <summary>
        /// Resolves a raw passage event (credential type plus the serial the module read) to a
        /// stored Dispositivo of this condominium and passes its id_local to the overload below.
        /// When nothing matches, a warning is logged and nothing else happens: no entry or exit is
        /// marked.
        /// </summary>
        public static void TratarPassagem(IModulo modulo, int receptorSaidaId, int tipo, string serial, bool excluirDispositivo)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // Base query: devices of the reported type for the current condominium and its
                // parent, through WhereCondominioId. Each branch below narrows it further before
                // FirstOrDefault runs it.
                var dispTipo = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.tipo_id == tipo);
                //quando acontece a passstagem por senha para verificar se â um dispositivo de um morador precisa saber a qual visitante tĂŠ se refere, e isso só ĂŠ possĂ­vel localizando o dispositivo de tipo morador com o mesmo id do MoradorModulo
                if (tipo == (int)DispTipo.SENHA_NUMERICA)
                {
                    // For numeric passwords the serial is compared with the text of
                    // MoradorModulo.userid. Only the serial side is lowercased. The matching row
                    // tells which resident or visitor the event belongs to.
                    var morMod = dbContext.MoradorModulo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.userid.ToString() == serial.ToLower());

                    if (morMod == null)
                    {
                        // With no MoradorModulo row, the always-false filter empties the query, so
                        // the "not identified" warning below is logged.
                        dispTipo = dispTipo.Where(x => false);
                    }
                    else
                    {
                        // Keeps devices owned by the same resident or the same visitor as the
                        // MoradorModulo row. Each side is checked for null first, so a null id on
                        // the row never matches devices that also have a null id.
                        dispTipo = dispTipo.Where(x => (morMod.morador_id_local != null && morMod.morador_id_local == x.morador_id_local) || (morMod.visitante_id_local != null && morMod.visitante_id_local == x.visitante_id_local));
                    }
                }
                else if (tipo == (int)DispTipo.CARTAO)
                {
                    Dispositivo dispositivoCartao = null;

                    // Cards are resolved the same way as passwords, through the MoradorModulo row
                    // whose userid text equals the lowercased serial.
                    var morMod = dbContext.MoradorModulo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.userid.ToString() == serial.ToLower());

                    if (morMod == null)
                    {
                        dispTipo = dispTipo.Where(x => false);
                    }
                    else
                    {
                        // A resident owner takes precedence over a visitor owner, and only active
                        // cards of that owner remain. If the row has neither id, the query stays
                        // filtered by type only.
                        if (morMod.morador_id_local != null)
                        {
                            dispTipo = dispTipo.Where(x => x.tipo_id == tipo && x.morador_id_local == morMod.morador_id_local && x.ativo == true);
                        }
                        else if (morMod.visitante_id_local != null)
                        {
                            dispTipo = dispTipo.Where(x => x.tipo_id == tipo && x.visitante_id_local == morMod.visitante_id_local && x.ativo == true);
                        }

                        if (dispositivoCartao != null)
                        {
                            dispTipo = dispTipo.Where(x => (morMod.morador_id_local != null && morMod.morador_id_local == x.morador_id_local && x.serial == dispositivoCartao.serial) || (morMod.visitante_id_local != null && morMod.visitante_id_local == x.visitante_id_local && x.serial == dispositivoCartao.serial));
                        }
                    }
                }
                else
                {
                    // Other types match the stored serial directly, ignoring case. A stored serial
                    // with a dash that starts with the reported serial plus "-" also counts as
                    // equal. For example, stored "1234-2" matches a reported "1234", while a
                    // stored "1234" matches only "1234".
                    dispTipo = dispTipo.Where(x => ((x.serial.Contains("-") && x.serial.StartsWith(serial + "-")) ? serial : x.serial).ToLower() == serial.ToLower());
                }

                // When several devices qualify, only the first one returned is processed.
                var dispositivo = dispTipo.FirstOrDefault();

                if (dispositivo == null)
                {
                    LogManager.Add(modulo, LogTipo.AVISO, $"Não foi possível identificar o dispositivo no sistema: Tipo {tipo} e serial {serial}");
                    return;
                }

                TratarPassagem(modulo, receptorSaidaId, dispositivo.id_local, excluirDispositivo);
            }
        }


        /// <summary>
        /// Applies one passage to a device. It marks the device inside or outside the condominium
        /// by the reader's direction. On an exit through a cofre reader, or when no reader is
        /// known, it may also close the visitor's occurrence and end the visit credentials. It
        /// returns null for pre-registered devices, the device serial when visit credentials were
        /// ended, and "" in every other case.
        /// </summary>
        public static String TratarPassagem(IModulo modulo, int? receptorSaidaId, int dispositivoIdLocal, bool excluirDispositivo, bool escreveDispositivo = true, int? pessoaOrigemPassagem = null, bool? origemChamadaServico = false)
        {
            LogManager.Add(modulo, LogTipo.LOG, $"Processando evento de passagem");

            ReceptorSaida receptorSaida = null;
            Dispositivo dispositivo = null;

            using (var dbContext = new IntegradorDbContext())
            {
                if (receptorSaidaId != null)
                {
                    // A null receptorSaidaId leaves receptorSaida null, and the branches below
                    // treat that as an exit.
                    receptorSaida = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaidaId);
                }

                dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);

                // Pre-registered devices are skipped entirely: nothing is marked, and the caller
                // gets null instead of "".
                if (dispositivo != null && dispositivo.pre_cadastrado == true)
                    return null;

                if (dispositivo.visitante_id_local == null && dispositivo.autorizacao_acesso_id_local != null)
                {
                    // For a credential that belongs only to an access authorization (no visitor
                    // linked yet), the hub is asked to open that authorization's access before the
                    // entry or exit mark runs.
                    IntegradorHub.AbrirAcessoAutorizacao(dispositivo.autorizacao_acesso_id_local, null);
                }

                // Direction "E" always marks entry. "A" alternates: it marks entry only when the
                // device is not already inside. For example, "A" with dentro_condominio null or
                // false gives entry, while true falls through to the exit branch.
                if (receptorSaida != null && ((receptorSaida.direcao == "E") || (receptorSaida.direcao == "A" && dispositivo.dentro_condominio != true)))
                {
                    LogManager.Add(modulo, LogTipo.LOG, $"Processando evento de passagem: Marcando entrada");
                    dispositivo.dentro_condominio = true;
                    dispositivo.dt_ultima_entrada = DateTime.Now;
                    dispositivo.dt_update = DateTime.Now;
                    dispositivo.sincronizado = false;
                    dbContext.SaveChanges();
                }
                else if (receptorSaida == null || receptorSaida.direcao == "S" || (receptorSaida.direcao == "A" && dispositivo.dentro_condominio == true))
                {
                    LogManager.Add(modulo, LogTipo.LOG, $"Processando evento de passagem: Marcando saída");
                    dispositivo.dentro_condominio = false;
                    dispositivo.dt_ultima_saida = DateTime.Now;
                    dispositivo.dt_update = DateTime.Now;
                    dispositivo.sincronizado = false;
                    // The exit is saved before the visit is closed, so the exit time is stored
                    // even if the steps below throw.
                    dbContext.SaveChanges();

                    // Only visitor or authorization credentials go on to close a visit. Devices
                    // linked to neither stop after the exit mark.
                    if (dispositivo.autorizacao_acesso_id_local != null || dispositivo.visitante_id_local != null)
                    {
                        //Se a receptor de saída foi informada e o campo cofre = true então finaliza a ocorrência
                        //caso a saída estiver configurada somente como senha ou somente como cartão nada ĂŠ feito
                        if (receptorSaida == null || receptorSaida.cofre == true)
                        {
                            //baixa cofre
                            if (dbContext.Grupo.FirstOrDefault(x => x.grupo == dispositivo.grupo_id).baixa_cofre == false)
                            {
                                //quando os parâmetros estiverem configurados para não fazer baixa automática com cofre a saída não registra passagem e mantém os dispositivos do visitante ativos
                                return "";
                            }
                            else
                            {
                                //Finaliza qualquer Ocorrência de visitante que ainda esteja aberta
                                var ocorrenciaVisitante = OcorrenciaController.GetOcorrenciaAbertaVisitante(dispositivo.visitante_id_local.GetValueOrDefault());

                                if (ocorrenciaVisitante != null)
                                {
                                    // The person who caused the passage is recorded as the
                                    // finisher when given; otherwise the automatic-registration
                                    // person is used.
                                    if (pessoaOrigemPassagem != null)
                                    {
                                        OcorrenciaController.FinalizarOcorrencia(ocorrenciaVisitante.id_local, pessoaOrigemPassagem, DateTime.Now, true, true);
                                    }
                                    else
                                    {
                                        OcorrenciaController.FinalizarOcorrencia(ocorrenciaVisitante.id_local, GlobalVariables.PESSOA_REGISTRO_AUTOMATICO, DateTime.Now, true, true);
                                    }
                                }

                                if ((dispositivo.visitante_id_local != null || dispositivo.autorizacao_acesso_id_local != null))
                                {
                                    LogManager.Add(null, LogTipo.LOG, $"Finalizado acesso do dispositivo do tipo {dispositivo.tipo_id} e serial {dispositivo.serial}");

                                    // Ends every active credential of the visitor and of the
                                    // authorization, and deactivates them when excluirDispositivo
                                    // is set. A null origemChamadaServico counts as false.
                                    BaixarCredencialDeVisita(excluirDispositivo, origemChamadaServico ?? false, vis_id_local: dispositivo.visitante_id_local, aut_id_local: dispositivo.autorizacao_acesso_id_local);

                                    // Returning the serial tells the caller which credential
                                    // triggered the closing of the visit.
                                    return dispositivo.serial;
                                }
                                else
                                {
                                    //Só atualiza a tela de visitantes
                                    Task.Run(() =>
                                    {
                                        IntegradorHub.CarregarStatusVisitantes(null, null);
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return "";
        }


        /// <summary>
        /// Creates or updates a Visitante from form values and returns the saved entity. When
        /// visitanteIdLocal is given, the row is loaded by id and the optional contact, address and
        /// vehicle fields are overwritten, blanks included. Without it, an existing visitor with
        /// the same document is reused, and blank optional inputs keep the values already stored on
        /// that visitor.
        /// </summary>
        public static Visitante SalvarRegistroVisitante(int? visitanteIdLocal, int visitanteTipo,
            string documentoTipo, string documento, string documentoEstado, string documentoPais, string nome, string empresa, string email,
            string telefone, string obsMorador, string obsPortaria, string endereco, string enderecoNumero, string enderecoBairro, string enderecoCep,
            string enderecoEstado, string enderecoCidade, string enderecoComplemento, string obsComplementar1, string obsComplementar2, DateTime? dtNascimento, string foto,
            string veiculoPlaca, string veiculoMarcaModelo, string veiculoCor, Integrador.View.VisitanteHelper.BuscaDestinoItem destinoSelecionado,
            int? autorizacaoIdLocal, int? pessoaCadastro)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                Visitante visitante = null;

                try
                {
                    if (visitanteIdLocal != null)
                    {
                        visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);
                    }
                    else
                    {
                        // The document lookup runs only when the document has at least two
                        // distinct characters. So "" or a single repeated digit such as "0000000"
                        // always creates a new visitor instead of reusing another one.
                        if (documento.Length > 0 && documento.Distinct().Count() > 1)
                        {
                            var documentoAlphanumeric = Util.GetAlphanumeric(documento);
                            // A match needs the same type and the same alphanumeric document; for
                            // "rg", the issuing state or the country must match as well. Among
                            // matches, an active visitor comes first, then the most recently
                            // inserted.
                            visitante = dbContext.Visitante.Where(x => (x.documento_tipo == documentoTipo && x.documento == documentoAlphanumeric) && ((documentoTipo != "rg") || (documentoTipo == "rg" && ((documentoEstado != null && x.documento_uf_id == documentoEstado) || (documentoPais != null && x.pais_id == documentoPais))))).WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).OrderByDescending(x => x.ativo == true).ThenByDescending(x => x.dt_insert).FirstOrDefault(); //buscar todos os visitantes com o documento e ordernar por ativo true
                        }

                        if (visitante == null)
                        {
                            visitante = new Visitante();
                        }
                    }


                    // nome_busca is the accent-stripped copy of the capitalized name, and
                    // GetVisitaFila searches on it.
                    visitante.nome = nome.Trim().PrimeiraEmMaiusculo();
                    visitante.nome_busca = visitante.nome.RemoverAcentos();

                    // A blacklisted visitor keeps LISTA_NEGRA whatever type the form sends, and
                    // RegistrarAcesso then refuses to start a visit for it.
                    if (visitante.visitante_tipo_id != (int)VisitanteTipoCustomizado.LISTA_NEGRA)
                    {
                        visitante.visitante_tipo_id = visitanteTipo;
                    }
                    visitante.documento_tipo = documentoTipo.ToLower();
                    // Only letters and digits are stored. This is the same normalized form used by
                    // the lookup above and by GetAutorizacaoAcessoFromVisitante.
                    visitante.documento = Util.GetAlphanumeric(documento);
                    visitante.documento_uf_id = !string.IsNullOrEmpty(documentoEstado) ? documentoEstado : null;
                    visitante.pais_id = !string.IsNullOrEmpty(documentoPais) ? documentoPais : null; ;
                    // obs_morador is replaced on every save, even for a visitor reused by
                    // document.
                    visitante.obs_morador = obsMorador?.Trim();

                    // Pattern for the optional fields below: a non-blank value is always written,
                    // and a blank one is written only when editing by id.
                    if (!string.IsNullOrWhiteSpace(empresa?.Trim()) || visitanteIdLocal != null)
                        visitante.empresa = empresa?.Trim();
                    if (!string.IsNullOrWhiteSpace(email?.Trim()) || visitanteIdLocal != null)
                        visitante.email = email?.Trim();
                    // The phone is normalized by Util.arrumaTelefone both for the blank check and
                    // for the stored value.
                    if (!string.IsNullOrWhiteSpace(Util.arrumaTelefone(telefone)) || visitanteIdLocal != null)
                        visitante.telefone1 = Util.arrumaTelefone(telefone);


                    if (!string.IsNullOrWhiteSpace(obsPortaria?.Trim()) || visitanteIdLocal != null)
                        visitante.obs_portaria = obsPortaria?.Trim();

                    if (dtNascimento != null)
                    {
                        // Dates before 1 January 1900 throw ValidationException. The catch below
                        // logs it with the visitor and rethrows it.
                        if (dtNascimento < new DateTime(1900, 1, 1))
                        {
                            throw new ValidationException("Data de nascimento inválida.");
                        }
                        visitante.dt_nascimento = dtNascimento;
                    }

                    if (!string.IsNullOrWhiteSpace(endereco) || visitanteIdLocal != null)
                        visitante.endereco = endereco;
                    if (!string.IsNullOrWhiteSpace(enderecoNumero) || visitanteIdLocal != null)
                        visitante.endereco_numero = enderecoNumero;
                    if (!string.IsNullOrWhiteSpace(enderecoBairro) || visitanteIdLocal != null)
                        visitante.endereco_bairro = enderecoBairro;
                    if (!string.IsNullOrWhiteSpace(enderecoCep) || visitanteIdLocal != null)
                        visitante.endereco_cep = enderecoCep;
                    if (!string.IsNullOrWhiteSpace(enderecoEstado) || visitanteIdLocal != null)
                        visitante.endereco_estado = enderecoEstado;
                    if (!string.IsNullOrWhiteSpace(enderecoCidade) || visitanteIdLocal != null)
                        visitante.endereco_cidade = enderecoCidade;
                    if (!string.IsNullOrWhiteSpace(obsComplementar1) || visitanteIdLocal != null)
                        visitante.endereco_observacao1 = obsComplementar1;
                    if (!string.IsNullOrWhiteSpace(obsComplementar2) || visitanteIdLocal != null)
                        visitante.endereco_observacao2 = obsComplementar2;
                    if (!string.IsNullOrWhiteSpace(enderecoComplemento) || visitanteIdLocal != null)
                        visitante.endereco_complemento = enderecoComplemento;

                    // A null foto keeps the stored photo. A non-null value may be a file path or
                    // base64 text; both are handled after the save.
                    if (foto != null)
                        visitante.foto = foto;

                    // The plate is stored without dashes or spaces and in upper case, so "abc-1
                    // 234" becomes "ABC1234".
                    if (!string.IsNullOrWhiteSpace(veiculoPlaca?.Replace("-", "")?.Replace(" ", "").ToUpper()) || visitanteIdLocal != null)
                        visitante.veiculo_placa = veiculoPlaca?.Replace("-", "")?.Replace(" ", "").ToUpper();
                    if (!string.IsNullOrWhiteSpace(veiculoMarcaModelo) || visitanteIdLocal != null)
                        visitante.veiculo_marca_modelo = veiculoMarcaModelo;
                    if (!string.IsNullOrWhiteSpace(veiculoCor) || visitanteIdLocal != null)
                        visitante.veiculo_cor = veiculoCor;

                    if (autorizacaoIdLocal != null)
                    {
                        // interfonar is copied from the authorization the visitor is being
                        // registered from.
                        visitante.interfonar = dbContext.AutorizacaoAcesso.Where(x => x.id_local == autorizacaoIdLocal).Select(x => x.interfonar).FirstOrDefault();
                    }

                    // The last destination is only tracked while the last visit is not finalized.
                    // When none is stored yet, the selected condominium or unit is recorded. When
                    // a different destination is selected, the current visit is closed first
                    // through RegistrarSaida, but only when pessoaCadastro is 22.
                    if (destinoSelecionado != null && visitante.ult_visita_finalizada != true)
                    {
                        if (visitante.ultima_visita_condominio_id == null && visitante.ultima_visita_unidade_id == null)
                        {
                            if (destinoSelecionado.Tipo == BuscaTipo.CONDOMINIO)
                                visitante.ultima_visita_condominio_id = destinoSelecionado.Id;
                            else
                                visitante.ultima_visita_unidade_id = destinoSelecionado.Unidade;
                        }
                        else if ((destinoSelecionado.Tipo == BuscaTipo.CONDOMINIO && visitante.ultima_visita_condominio_id != destinoSelecionado.Id) || (visitante.ultima_visita_unidade_id != destinoSelecionado.Unidade))
                        {
                            if (pessoaCadastro == 22)
                            {
                                RegistrarSaida(visitante.id_local, pessoaCadastro);
                            }
                        }
                    }

                    // Saving always reactivates the visitor, including one reused by document.
                    visitante.ativo = true;


                    visitante.sincronizado = false;
                    // An id_local of 0 means the entity has not been stored yet. Only then are the
                    // insert date, the creator and the condominium set.
                    if (visitante.id_local == 0)
                    {
                        visitante.dt_insert = DateTime.Now;
                        visitante.pessoa = pessoaCadastro;
                        visitante.condominio_id = GlobalVariables.ID_CONDOMINIO;
                        dbContext.Visitante.Add(visitante);
                    }
                    else
                    {
                        visitante.dt_update = DateTime.Now;
                    }

                    // The save assigns id_local to a new visitor. The gallery and the
                    // authorization links below need that id.
                    dbContext.SaveChanges();

                    if (foto != null)
                    {
                        // An existing file path is read as bytes. Anything else is decoded as
                        // base64, so a string that is neither throws FormatException after the
                        // visitor row is already saved.
                        if (File.Exists(foto))
                        {
                            GaleriaRepository.AddOrUpdate(null, visitante.id_local, null, File.ReadAllBytes(foto));
                        }
                        else
                        {
                            var imagemBytes = Convert.FromBase64String(foto);
                            GaleriaRepository.AddOrUpdate(null, visitante.id_local, null, imagemBytes);
                        }
                    }

                    // On the first registration from an authorization, the authorization is linked
                    // to the new visitor by local and server id. The photo is then copied in
                    // whichever direction it is missing.
                    if (autorizacaoIdLocal != null && visitanteIdLocal == null)
                    {
                        var autDb = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autorizacaoIdLocal);

                        if (autDb != null)
                        {
                            autDb.visitante_id_local = visitante.id_local;
                            autDb.visitante_id = visitante.visitante;
                            autDb.dt_update = DateTime.Now;
                            autDb.sincronizado = false;
                            //Mandar a foto que chegou por parâmetro para o servidor ao salvar o visitante a foto é sincronizada normalmente. Quando o visitante é criado a primeira vez pela redefe e depois atualizado com a foto vira o parametro mais não iria para a tabela da autorizacao.
                            //Se o parametro foto for nulo porem na tabela autorizacao estiver preenchido e o parametro não é null (pois ĂŠ a primeira vez ĂŠ criado) copia a foto da autorizacao e salva no visitante para ir lĂĄ para o servidor normalmente.
                            if (!string.IsNullOrEmpty(visitante.foto))
                            {
                                autDb.foto = visitante.foto;
                            }
                            else if (!string.IsNullOrEmpty(autDb.foto))
                            {
                                // This copy reaches the database through the SaveChanges below,
                                // because both entities are tracked by this context.
                                visitante.foto = autDb.foto;
                            }
                            dbContext.SaveChanges();
                            // The authorization's active time zones are copied to the visitor only
                            // after the link has been saved.
                            CopiarZonaTempoAutorizacao(visitante.id_local, visitante.visitante, autorizacaoIdLocal.Value, pessoaCadastro);
                        }
                    }
                    else if (autorizacaoIdLocal != null && visitanteIdLocal != null && !string.IsNullOrEmpty(visitante.foto))
                    {
                        var autDb = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autorizacaoIdLocal);
                        if (autDb != null)
                        {
                            autDb.dt_update = DateTime.Now;
                            autDb.sincronizado = false;
                            //a foto do visitante sobrescreve a foto da autorizacao
                            if (!string.IsNullOrEmpty(visitante.foto))
                            { 
                                autDb.foto = visitante.foto;
                            }
                            dbContext.SaveChanges();
                            
                        }
                    }

                    return visitante;
                }
                catch (Exception ex) when (ex.GetType() != typeof(IntegradorException.VisitanteDestinoException))
                {
                    LogManager.AddLogExcecao(null, "Erro ao salvar visitante", ex, DateTime.Now, false, visitante);
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts and returns a new open VisitanteDestino for a visitor. destinoTipo chooses which
        /// destination column receives destinoId. areaId and unidadeId are written afterwards and
        /// override it. For example, AREA with destinoId 7 and unidadeId 12 stores area 7 and unit
        /// 12.
        /// </summary>
        public static VisitanteDestino GerarVisitanteDestino(Integrador.View.VisitanteHelper.BuscaTipo destinoTipo, int destinoId, string autorizadoPor, int visitanteTipoId,
            DateTime? dtIni, DateTime? dtFim, int visitanteIdLocal, int? visitanteId, int? reservaId, int? pessoaCadastro, int? condominioOrigem, int totemLiberacaoModo, int? areaId = null, int? unidadeId = null)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                VisitanteDestino vis = new VisitanteDestino();
                switch (destinoTipo)
                {
                    case Integrador.View.VisitanteHelper.BuscaTipo.MORADOR:
                        vis.destino_morador_id_local = destinoId;
                        break;
                    case Integrador.View.VisitanteHelper.BuscaTipo.UNIDADE:
                        vis.destino_unidade_id = destinoId;
                        break;
                    case Integrador.View.VisitanteHelper.BuscaTipo.CONDOMINIO:
                        vis.destino_condominio_id = destinoId;
                        break;
                    case Integrador.View.VisitanteHelper.BuscaTipo.AREA:
                        vis.destino_area_id = destinoId;
                        break;
                }
                if (areaId != null)
                    vis.destino_area_id = areaId;
                if (unidadeId != null)
                    vis.destino_unidade_id = unidadeId;

                // destino_tipo_id keeps the enum value as an int, and RegistrarSaidaComDestino
                // switches on it later.
                vis.destino_tipo_id = (int)destinoTipo;
                vis.autorizado_por = autorizadoPor;
                vis.tipo_id = visitanteTipoId;
                vis.dt_insert = DateTime.Now;

                vis.finalizada = false;
                vis.sincronizado = false;

                // Without a start, the visit starts now, so rows inserted here never have a null
                // dt_ini. ObterPeriodoVisitanteDestinoAberto reads dt_ini with .Value.
                if (dtIni == null)
                    dtIni = DateTime.Now;

                vis.dt_ini = dtIni;
                vis.dt_fim = dtFim;

                vis.pessoa_insert = pessoaCadastro;
                vis.visitante_id_local = visitanteIdLocal;
                vis.visitante_id = visitanteId;
                vis.reserva_id = reservaId;
                vis.condominio_origem = condominioOrigem;

                // Totem mode 2 puts the visit in the release queue as AGUARDANDO. Other modes
                // leave liberacao_status null, and GetVisitaFila lists only rows that have a
                // status.
                if (totemLiberacaoModo == 2)
                {
                    vis.liberacao_status = (int)LiberacaoStatus.AGUARDANDO;
                }

                dbContext.VisitanteDestino.Add(vis);

                dbContext.SaveChanges();
                return vis;
            }
        }

        /// <summary>
        /// Closes one destination row, recording who ended it; an unknown id changes nothing.
        /// </summary>
        private static void BaixarVisitanteDestino(int id_local, int? pessoa_id)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var dest = dbContext.VisitanteDestino.FirstOrDefault(x => x.id_local == id_local);
                if (dest != null)
                {
                    dest.dt_update = DateTime.Now;
                    dest.pessoa_finalizacao = pessoa_id;
                    dest.finalizada = true;
                    dest.sincronizado = false;
                    dbContext.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Same as BaixarVisitanteDestino, but it also clears destino_area_id to drop the
        /// common-area link.
        /// </summary>
        private static void BaixarConviteAreaComum(int visitante_destino_id_local, int? pessoa_id)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var dest = dbContext.VisitanteDestino.FirstOrDefault(x => x.id_local == visitante_destino_id_local);
                if (dest != null)
                {
                    dest.dt_update = DateTime.Now;
                    dest.pessoa_finalizacao = pessoa_id;
                    dest.finalizada = true;
                    dest.sincronizado = false;
                    dest.destino_area_id = null; //remove a área

                    dbContext.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Summarizes the visitor's unfinalized destinations, or returns null when there are none.
        /// For example, open visits from 08:00 to 12:00 and from 10:00 to 18:00 give start 08:00,
        /// end 18:00, count 2 and PossuiDestinoSemDataFim false.
        /// </summary>
        public static PeriodoVisitanteDestino ObterPeriodoVisitanteDestinoAberto(int visitanteIdLocal)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var destinosAbertos = dbContext.VisitanteDestino.Where(x => x.visitante_id_local == visitanteIdLocal && x.finalizada == false);

                if (!destinosAbertos.Any())
                    return null;

                // Each aggregate runs as its own query. Max over dt_fim only sees non-null ends
                // and is null when all ends are null, so PossuiDestinoSemDataFim is what reports
                // an open-ended visit.
                return new PeriodoVisitanteDestino
                {
                    DtInicioMaisAntiga = destinosAbertos.Min(x => x.dt_ini).Value,
                    DtFimMaisLonga = destinosAbertos.Max(x => x.dt_fim),
                    QuantidadeDestinosAbertos = destinosAbertos.Count(),
                    PossuiDestinoSemDataFim = destinosAbertos.Any(x => x.dt_fim == null)
                };
            }
        }

        /// <summary>
        /// Finds the VisitanteDestino matching a searched destination, or null for a null
        /// destination. A visitanteIdLocal of 0 or less searches the destinations of every visitor.
        /// </summary>
        public static VisitanteDestino GetVisitanteDestinoFromBusca(int visitanteIdLocal, BuscaDestinoItem destino)
        {
            if (destino == null)
                return null;

            using (var dbContext = new IntegradorDbContext())
            {
                var visitanteDestinoAbertos = dbContext.VisitanteDestino.AsQueryable();
                if (visitanteIdLocal > 0)
                {
                    visitanteDestinoAbertos = visitanteDestinoAbertos.Where(x => x.visitante_id_local == visitanteIdLocal);
                }
                switch (destino.Tipo)
                {
                    case BuscaTipo.MORADOR:
                        // Residents match either by local id or by server id against the same
                        // destino.Id.
                        visitanteDestinoAbertos = visitanteDestinoAbertos.Where(x => (x.destino_morador_id_local.HasValue && x.destino_morador_id_local == destino.Id)
                            || (x.destino_morador_id.HasValue && x.destino_morador_id == destino.Id));
                        break;
                    case BuscaTipo.UNIDADE:
                        visitanteDestinoAbertos = visitanteDestinoAbertos.Where(x => x.destino_unidade_id == destino.Id);
                        break;
                    case BuscaTipo.CONDOMINIO:
                        visitanteDestinoAbertos = visitanteDestinoAbertos.Where(x => x.destino_condominio_id == destino.Id);
                        break;
                    case BuscaTipo.AREA:
                        visitanteDestinoAbertos = visitanteDestinoAbertos.Where(x => x.destino_area_id == destino.Id);
                        break;
                }
                
                // First choice: an unfinalized row, or a finalized one whose dt_ini to dt_fim
                // window contains now. The newest one wins, ordered by dt_ini or, when that is
                // null, by dt_insert.
                var hoje = DateTime.Now;
                var destinoDentroDoPeriodo = visitanteDestinoAbertos
                .Where(d => d.finalizada == false || (d.dt_ini.HasValue && d.dt_fim.HasValue && d.dt_ini <= hoje && d.dt_fim >= hoje))
                .OrderByDescending(d => d.dt_ini ?? d.dt_insert)
                .FirstOrDefault();

                if (destinoDentroDoPeriodo != null)
                {
                    return destinoDentroDoPeriodo;
                }

                // Fallback: the newest matching row in any state, or null when nothing matches at
                // all.
                var destinoMaisRecente = visitanteDestinoAbertos
                .OrderByDescending(d => d.dt_ini ?? d.dt_insert)
                .FirstOrDefault();

                return destinoMaisRecente;                

            }
        }

        /// <summary>
        /// Updates the destination found by GetVisitanteDestinoFromBusca. That method uses its own
        /// context, so the row is reloaded here to be tracked. Returns false only when no
        /// destination matches, and true even when nothing needed changing.
        /// </summary>
        public static bool EditVisitanteDestinoFromBusca(int visitanteIdLocal, BuscaDestinoItem destino, DateTime dt_fim_visita)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var visitanteDestino = GetVisitanteDestinoFromBusca(visitanteIdLocal, destino);

                if (visitanteDestino == null)
                    return false;

                
                var visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);                

                // A change in either the visitor's current type or the end date rewrites both
                // fields on the row.
                if (visitante.visitante_tipo_id != visitanteDestino.tipo_id || dt_fim_visita != visitanteDestino.dt_fim)
                {
                    var vd = dbContext.VisitanteDestino.FirstOrDefault(x => x.id_local == visitanteDestino.id_local);
                    vd.tipo_id = visitante.visitante_tipo_id;
                    vd.dt_update = DateTime.Now;
                    vd.sincronizado = false;
                    vd.dt_fim = dt_fim_visita;
                    dbContext.SaveChanges();
                }

                return true;
            }
        }



        /// <summary>
        /// Filters the given list in memory. A row with a null liberacao_data fails the date
        /// comparison and is left out.
        /// </summary>
        public static List<VisitanteDestino> VerificarVisitaTotem(List<VisitanteDestino> listVisitanteDestino)
        {
            // Obter a data e hora atual menos 30 minutos
            DateTime dataLimiteAviso = DateTime.Now.AddMinutes(-30);

            // Filtrar as visitas com status "LIBERADO", ainda não finalizadas
            // e liberadas nos últimos 30 minutos
            var visitasLiberadas = listVisitanteDestino.Where(x => x.liberacao_status.HasValue
                                                          && x.liberacao_status == (int)LiberacaoStatus.LIBERADO
                                                          && (!x.finalizada && x.liberacao_data > dataLimiteAviso)
                                                          ).ToList();

            // Retornar a lista de visitas que estão com status "LIBERADO"
            return visitasLiberadas;
        }


        /// <summary>
        /// Releases each visit in list order; an exception from one stops the rest.
        /// </summary>
        public static void LiberarVisitasTotem(List<VisitanteDestino> listVisitanteDestino)
        {
            foreach (var ld in listVisitanteDestino)
            {
                LiberarVisitaTotem(ld);
            }
        }

        /// <summary>
        /// Publishes a released queue visit. It notifies the totem TV of the queue change and calls
        /// VisitanteHelper.EncerrarDispAutVisitante for the visitor. It then pushes the visitor's
        /// active numeric password to the modules and, in the background, to the equipment.
        /// </summary>
        public static void LiberarVisitaTotem(VisitanteDestino visitanteDestino)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                TotemTVHub.VisitaFilaAtualizada(visitanteDestino.visitante_id_local.Value); //#TOTEM_NOVO# N usar o mĂŠtodo atualizar status visita fila assim pq o HubClientController vai tentar notificar totems que nĂŁo sĂŁo o de origem
                Integrador.View.VisitanteHelper.EncerrarDispAutVisitante(visitanteDestino.visitante_id_local.Value);

                // Selecting id_local with FirstOrDefault yields 0 when the visitor has no active
                // numeric password, so 0 means not found.
                var dispositivoIdLocal = dbContext.Dispositivo.Where(x => x.ativo && x.tipo_id == (int)DispTipo.SENHA_NUMERICA && x.visitante_id_local == visitanteDestino.visitante_id_local).Select(x => x.id_local).FirstOrDefault();
                if (dispositivoIdLocal == 0)
                {
                    LogManager.Add(ModuloTipo.ADMIN, Util.GetIPMachine(), LogTipo.ERRO, $"SignalR Web - erro ao liberar visita: {visitanteDestino.id_local}, liberação status: {visitanteDestino.liberacao_status} - Dispositivo não encontrado.");
                    return;
                }

                // Runs synchronously, before the background equipment write is started below.
                DispositivoController.GerenciarDispositivoModulo(dispositivoIdLocal, false);

                Task.Factory.StartNew((dispositivoIdLocalTask) =>
                {
                    //Encaminho para DispositivoController.EscreverDispositivos o valor de dispositivoIdLocal para que a função GerenciarDispositivoModulo em modulo não seja executada de novo
                    DispositivoController.EscreverDispositivos((int)dispositivoIdLocalTask, false);
                }, dispositivoIdLocal);

            }
        }

        /// <summary>
        /// Closes a visitor's whole visit. It does nothing when the last visit is already
        /// finalized, so repeated calls stop at that check. Otherwise it closes, in order: all open
        /// destinations, the open occurrence, any other unclosed occurrences, the last-visit
        /// fields, the parking space, the credentials and the exit event.
        /// </summary>
        public static void RegistrarSaida(int visitanteIdLocal, int? pessoaCadastro)
        {
            // The automatic-registration person stands in when no operator is given.
            var responsavelBaixa = pessoaCadastro ?? GlobalVariables.PESSOA_REGISTRO_AUTOMATICO;

            try
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    var visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);
                    if (visitante.ult_visita_finalizada == true)
                    {
                        return;
                    }

                    if (GlobalVariables.PessoaLogada != null)
                    {
                        LogManager.Add(ModuloTipo.ADMIN, Util.GetIPMachine(), LogTipo.LOG, $"Registro de saida de visitante - {GlobalVariables.PessoaLogada?.nome}({pessoaCadastro}) registrou a saída do visitante {visitante.nome} com documento {visitante.documento}");
                    }


                    // ToList runs the query first. Each destination is then closed through
                    // BaixarVisitanteDestino, which uses its own context.
                    dbContext.VisitanteDestino.Where(x => x.visitante_id_local == visitanteIdLocal && x.finalizada == false).ToList().ForEach(x => BaixarVisitanteDestino(x.id_local, responsavelBaixa));

                    var ocorrenciaVisitante = OcorrenciaController.GetOcorrenciaAbertaVisitante(visitanteIdLocal);

                    if (ocorrenciaVisitante != null)
                    {
                        // This call passes (true, true); the loop below finalizes the remaining
                        // occurrences with (false, true).
                        OcorrenciaController.FinalizarOcorrencia(ocorrenciaVisitante.id_local, responsavelBaixa, DateTime.Now, true, true);
                    }

                    // Covers occurrences of the visitor still without dt_saida and not finalized,
                    // beyond the one found above.
                    dbContext.Ocorrencia.Where(x => x.visitante_id_local == visitanteIdLocal && x.dt_saida == null && x.finalizada == false).ToList().ForEach(x =>
                    {
                        OcorrenciaController.FinalizarOcorrencia(x.id_local, responsavelBaixa, DateTime.Now, false, true);
                    });

                    // The visitor row is marked finalized here only when no open occurrence was
                    // found; when one was found, this method leaves those fields as they are.
                    if (ocorrenciaVisitante == null)
                    {
                        visitante.ult_visita_finalizada = true;
                        visitante.obs_morador = null;
                        visitante.ult_visita_dt_fim = DateTime.Now;
                        visitante.sincronizado = false;
                        visitante.dt_update = DateTime.Now;
                        dbContext.SaveChanges();

                        Util.LogVisitanteIfDataIgual(visitante.ult_visita_dt_ini, visitante.ult_visita_dt_fim, visitante.id_local, visitante.visitante, "RegistrarSaida");

                        LogManager.Add(null, LogTipo.LOG, $"Finalizada visita de visitante {visitante.nome}, id_local {visitante.id_local}, dt_saida = {visitante.ult_visita_dt_fim}, c:3");
                    }

                    // The parking space and the credentials are released whether or not the
                    // visitor row was updated above.
                    DesocuparVaga(visitanteIdLocal, visitante.visitante);
                    // The credentials get dt_fim set to now but stay active.
                    BaixarCredencialVisitante(visitanteIdLocal);

                    // The exit event is skipped for condominium 303.
                    if (GlobalVariables.ID_CONDOMINIO != 303)
                    {
                        EventoController.RegistrarEventoAcesso(EventoTipoGeral.VISITANTE_SAIDA, responsavelBaixa, ocorrenciaVisitante?.id_local, visitanteIdLocal);
                    }
                }
            }
            catch (Exception aex)
            {
                // Logs and rethrows with throw;, so callers see the original stack.
                LogManager.AddLogExcecao(null, "Erro ao registrar saída de visitante", aex, DateTime.Now, false);
                throw;
            }
        }

        /// <summary>
        /// Ends a single destination of a visit. The destination's type picks the resident, unit or
        /// condominium used to find its occurrence; area destinations set none of them. When
        /// another occurrence stays open, the credentials are recomputed for the remaining
        /// destinations; otherwise the whole visit is closed with RegistrarSaida.
        /// </summary>
        public static void RegistrarSaidaComDestino(int visitanteIdLocal, int visitante_destino_id_local, int? pessoaCadastro)
        {
            try
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    var destino = dbContext.VisitanteDestino.FirstOrDefault(x => x.id_local == visitante_destino_id_local);

                    // An unknown destination id returns without any change.
                    if (destino == null)
                    {
                        return;
                    }

                    int? unidadeId = null;
                    int? moradorIdLocal = null;
                    int? condoId = null;

                    switch (destino.destino_tipo_id)
                    {
                        case (int)BuscaTipo.MORADOR:
                            moradorIdLocal = destino.destino_morador_id_local;
                            break;
                        case (int)BuscaTipo.UNIDADE:
                            unidadeId = destino.destino_unidade_id;
                            break;
                        case (int)BuscaTipo.CONDOMINIO:
                            condoId = destino.destino_condominio_id;
                            break;
                    }


                    var visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);

                    if (GlobalVariables.PessoaLogada != null)
                    {
                        LogManager.Add(ModuloTipo.ADMIN, Util.GetIPMachine(), LogTipo.LOG, $"Registro de saida de visitante - {GlobalVariables.PessoaLogada?.nome}({pessoaCadastro}) registrou a saída do visitante {visitante.nome} com documento {visitante.documento}");
                    }

                    // With all three ids null, as for area destinations, the lookup gets only the
                    // visitor id.
                    var ocorrenciaVisitante = OcorrenciaController.GetOcorrenciaFromDestino(visitanteIdLocal, unidadeId, condoId, moradorIdLocal);

                    if (ocorrenciaVisitante != null)
                    {
                        OcorrenciaController.FinalizarOcorrencia(ocorrenciaVisitante.id_local, pessoaCadastro, DateTime.Now, true, false);
                    }

                    // Area destinations go through BaixarConviteAreaComum, which also clears the
                    // area link.
                    if (destino != null && destino.destino_area_id == null)
                    {
                        BaixarVisitanteDestino(destino.id_local, pessoaCadastro);
                    }
                    else if (destino != null && destino.destino_area_id != null)
                    {
                        BaixarConviteAreaComum(destino.id_local, pessoaCadastro);
                    }

                    // This runs after this destination's occurrence was finalized, so a non-null
                    // result means another visit is still running.
                    var numeroOcorrenciaAberta = OcorrenciaController.GetOcorrenciaAbertaVisitante(visitanteIdLocal);
                    
                    if (numeroOcorrenciaAberta != null)
                    {
                        // AtzCredencialVisitante narrows the credential window to the destinations
                        // that remain open.
                        AtzCredencialVisitante(visitanteIdLocal);
                    } else
                    {
                        //finaliza caso não tenha mais nenhuma ocorrencia aberta para ele
                        RegistrarSaida(visitanteIdLocal, pessoaCadastro);
                    }
                }
            }
            catch (Exception aex)
            {
                LogManager.AddLogExcecao(null, "Erro ao registrar saída de visitante", aex, DateTime.Now, false);
                throw;
            }
        }

        /// <summary>
        /// Starts a visit for a stored visitor. Missing or blacklisted visitors throw
        /// ArgumentException, which is logged and rethrown. It works out the destination's
        /// condominium, creates a VisitanteDestino and an occurrence, refreshes the credentials,
        /// records the entry event and ends credentials held only by authorizations. It returns the
        /// occurrence and the first active credential, or null for the credential when there is
        /// none.
        /// </summary>
        public static (Ocorrencia ocorrencia, Dispositivo dispositivo) RegistrarAcesso(int visitanteIdLocal, int visitante_tipo_id, BuscaDestinoItem destino, string autorizadoPor, DateTime? dtIni, DateTime? dtFim, int? reservaId, int? pessoaCadastro, int? areaId = null, int? unidadeId = null, List<int> listModulosIdsExtras = null)
        {
            try
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    int? unidadeDestino = null;
                    int? condoDestino = null;

                    var visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);
                    if (visitante == null)
                        throw new ArgumentException("Visitante não encontrado");

                    if (visitante.visitante_tipo_id == (int)VisitanteTipoCustomizado.LISTA_NEGRA)
                        throw new ArgumentException("Não é possível registrar acesso para um visitante na lista negra");

                    // idCondo stays 0 when the destination's unit or resident is not found.
                    int idCondo = 0;
                    switch (destino.Tipo)
                    {
                        case BuscaTipo.UNIDADE:
                            unidadeDestino = destino.Id;
                            // Unit destinations take the condominium from Unidade.cond.
                            idCondo = dbContext.Unidade.Where(x => x.unidade == destino.Id).Select(x => x.cond).FirstOrDefault().GetValueOrDefault();
                            break;
                        case BuscaTipo.CONDOMINIO:
                            condoDestino = destino.Id;
                            idCondo = condoDestino.GetValueOrDefault();
                            break;
                        case BuscaTipo.MORADOR:
                            // Resident destinations use the resident's unit, so the occurrence is
                            // opened for that unit and condoDestino stays null.
                            var morador = dbContext.Morador.FirstOrDefault(x => x.id_local == destino.Id);

                            if (morador != null)
                            {
                                unidadeDestino = morador.unidade_id;
                                idCondo = dbContext.Unidade.Where(x => x.unidade == unidadeDestino).Select(x => x.cond).FirstOrDefault().GetValueOrDefault();
                            }

                            break;
                        //Caso 1 ou 2, recebe unidadeId do autorizacao_acesso, caso 3 recebe o destino_unidade_id direto do objeto destino
                        case BuscaTipo.AREA:
                            // Area destinations take the unit from the unidadeId argument, not
                            // from the area; the area row only has to exist.
                            var area = dbContext.Area.FirstOrDefault(x => x.area == destino.Id);
                            if (area != null)
                            {
                                unidadeDestino = unidadeId;
                                idCondo = dbContext.Unidade.Where(x => x.unidade == unidadeDestino).Select(x => x.cond).FirstOrDefault().GetValueOrDefault();
                            }
                            break;
                    }

                    //Salva o novo registro de visitante destino para o acesso
                    GerarVisitanteDestino(destino.Tipo, destino.Id, autorizadoPor, visitante_tipo_id, dtIni, dtFim, visitante.id_local, visitante.visitante, reservaId, pessoaCadastro, idCondo, 0, areaId, unidadeId);

                    //Abrir ocorrencia para o visitante
                    var ocorrencia = OcorrenciaController.CriarOcorrenciaVisitante(visitante.id_local, unidadeDestino, condoDestino, null, null, null, autorizadoPor, idCondo, dtIni);

                    //Gerar credenciais
                    var disps = AtzCredencialVisitante(visitanteIdLocal, listModulosIdsExtras);

                    if (GlobalVariables.ID_CONDOMINIO != 303)
                    {
                        // The acting person is the logged operator, else pessoaCadastro, else the
                        // automatic-registration person.
                        EventoController.RegistrarEventoAcesso(EventoTipoGeral.VISITANTE_ENTRADA, GlobalVariables.PessoaLogada?.id_local ?? pessoaCadastro ?? GlobalVariables.PESSOA_REGISTRO_AUTOMATICO, ocorrencia?.id_local, visitante.id_local);
                    }

                    // Runs last, after the visitor's own credentials are in place.
                    BaixarCredencialAutVisitante(visitante.id_local);

                    return (ocorrencia, disps);
                }
            }
            catch (Exception aex)
            {
                LogManager.AddLogExcecao(null, "Erro ao registrar acesso de visitante", aex, DateTime.Now, false);
                throw aex;
            }
        }

        /// <summary>
        /// Ends each active credential of the visitor by setting dt_fim to now; the credentials
        /// stay active. It then updates the modules and starts the equipment or hub write on a
        /// background task.
        /// </summary>
        private static void BaixarCredencialVisitante(int visitanteIdLocal)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var credenciais = GetCredenciaisVisitante(dbContext, visitanteIdLocal);

                if (!credenciais.Any())
                    return;

                credenciais.ForEach(dispositivo =>
                {
                    dispositivo.dt_fim = DateTime.Now;

                    dispositivo.dt_update = DateTime.Now;
                    dispositivo.sincronizado = false;
                    dbContext.SaveChanges();

                    DispositivoController.GerenciarDispositivoModulo(dispositivo.id_local, true);

                    // Pre-registered visitor passwords without an authorization go to the
                    // pre-registration writer without waiting. The return only leaves this lambda,
                    // so ForEach continues with the next credential.
                    if (GlobalVariables.PRE_CADASTRA_VISITANTE && dispositivo != null && dispositivo.tipo_id == (int)DispTipo.SENHA_NUMERICA && dispositivo.visitante_id_local != null && dispositivo.autorizacao_acesso_id_local == null)
                    {
                        AuditoriaController.GerenciarEscritaPreCadastro(null, dispositivo.id_local, false).DoNotAwait();
                        return;
                    }


                    if (GlobalVariables.Conectar_equipamentos)
                    {
                        // The write runs on a pool thread, and this method does not wait for it.
                        System.Threading.Tasks.Task.Factory.StartNew(async () =>
                        {
                            DispositivoController.EscreverDispositivos(dispositivo.id_local, false);
                        });
                    }
                    else
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // A fresh context is opened because the outer one is disposed when
                            // this method returns, possibly before the task runs.
                            using (var novoDbContext = new IntegradorDbContext())
                            {
                                HubClientController.CadastrarDispositivo(novoDbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo.id_local));
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Aligns every active credential of the visitor with its open destinations and pushes each
        /// one to the modules. Returns the first credential, or null when there is none.
        /// </summary>
        public static Dispositivo AtzCredencialVisitante(int visitanteIdLocal, List<int> listModulosIdsExtras = null, DateTime? dtFim = null)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var _vis = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);
                var periodo = ObterPeriodoVisitanteDestinoAberto(visitanteIdLocal);

                // With no open destination, a given dtFim creates a window from now until dtFim.
                // With neither, the dates are left alone and only the group and the
                // pre-registration flag are aligned.
                if (periodo == null && dtFim != null)
                {
                    periodo = new PeriodoVisitanteDestino
                    {
                        DtFimMaisLonga = dtFim,
                        DtInicioMaisAntiga = DateTime.Now
                    };
                }

                var credenciais = GetCredenciaisVisitante(dbContext, visitanteIdLocal);

                // The credential group comes from the visitor type configured for the current
                // condominium.
                var visitanteTipo = dbContext.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == _vis.visitante_tipo_id && x.condominio_id == GlobalVariables.ID_CONDOMINIO);

                credenciais.ForEach(x =>
                {
                    if (x.grupo_id != visitanteTipo.grupo)
                    {
                        x.grupo_id = visitanteTipo.grupo;
                        x.sincronizado = false;
                        x.dt_update = DateTime.Now;
                    }
                    // Dates change when the end differs from the latest open end, or when the
                    // start is later than the earliest open start. The new start is one hour
                    // before the earliest start, so destinations from 14:00 give dt_inicio 13:00.
                    // If no open destination has an end, dt_fim becomes null.
                    if (periodo != null && (x.dt_fim != periodo.DtFimMaisLonga || (x.dt_inicio != null && x.dt_inicio > periodo.DtInicioMaisAntiga)))
                    {
                        x.dt_fim = periodo.DtFimMaisLonga;
                        x.dt_inicio = periodo.DtInicioMaisAntiga.AddHours(-1);
                        x.sincronizado = false;
                        x.dt_update = DateTime.Now;
                    }

                    // A pre-registered password becomes a regular one once the visitor has a
                    // visit.
                    if (x.tipo_id == (int)DispTipo.SENHA_NUMERICA && x.pre_cadastrado == true)
                    {
                        x.pre_cadastrado = false;
                        x.sincronizado = false;
                        x.dt_update = DateTime.Now;
                    }

                    // Each credential is saved before its module call and its background write.
                    dbContext.SaveChanges();

                    DispositivoController.GerenciarDispositivoModulo(x.id_local, false, listModulosIdsIntegracao: listModulosIdsExtras);

                    // Every iteration starts its own task with its own x, so each task writes its
                    // own credential.
                    Task.Factory.StartNew(async () =>
                    {
                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            DispositivoController.EscreverDispositivos(x.id_local, false);
                        }
                        else
                        {
                            using (var novoDbContext = new IntegradorDbContext())
                            {
                                HubClientController.CadastrarDispositivo(novoDbContext.Dispositivo.FirstOrDefault(disp => disp.id_local == x.id_local));
                            }
                        }
                    });
                });

                return credenciais.Any() ? credenciais.FirstOrDefault() : null;
            }
        }

        /// <summary>
        /// Ends every active credential of a visitor, of an authorization, or both. dt_fim is set
        /// to now, and the credential is also deactivated when excluir_dispositivo is true. QR
        /// codes are only updated in the database; other types are pushed to the modules and
        /// written to the equipment or the hub. Passing neither id matches nothing.
        /// </summary>
        public static void BaixarCredencialDeVisita(bool excluir_dispositivo, bool origem_chamada_service, int? vis_id_local = null, int? aut_id_local = null)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // && binds tighter than ||, so the condition reads as a visitor match or an
                // authorization match, and the credential must also be active.
                foreach (var disp in dbContext.Dispositivo.Where(x => (vis_id_local != null && x.visitante_id_local == vis_id_local || (aut_id_local != null && x.autorizacao_acesso_id_local == aut_id_local)) && x.ativo == true).ToList())
                {
                    if (excluir_dispositivo == true)
                    {
                        disp.ativo = false;
                        disp.pessoa_exclusao = GlobalVariables.PESSOA_REGISTRO_AUTOMATICO;
                    }
                    disp.dt_fim = DateTime.Now;
                    disp.dt_update = DateTime.Now;
                    disp.sincronizado = false;
                    dbContext.SaveChanges();

                    if (disp.tipo_id != (int)DispTipo.QRCODE)
                    {


                        DispositivoController.GerenciarDispositivoModulo(disp.id_local, true);

                        // Passwords with pre_cadastrado false that belong to a visitor and to no
                        // authorization go to the pre-registration writer. When called from the
                        // service, this blocks until it finishes; otherwise it runs without
                        // waiting.
                        if (GlobalVariables.PRE_CADASTRA_VISITANTE && disp.tipo_id == (int)DispTipo.SENHA_NUMERICA && disp.pre_cadastrado == false)
                        {
                            if (disp != null && disp.tipo_id == (int)DispTipo.SENHA_NUMERICA && disp.visitante_id_local != null && disp.autorizacao_acesso_id_local == null)
                            {
                                if (origem_chamada_service)
                                {
                                    AuditoriaController.GerenciarEscritaPreCadastro(null, disp.id_local, origem_chamada_service).GetAwaiter().GetResult();
                                }
                                else
                                {
                                    AuditoriaController.GerenciarEscritaPreCadastro(null, disp.id_local, false).DoNotAwait();
                                }
                            }
                        }

                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            // The id is passed as task state, so each task writes its own device
                            // even as the loop variable moves on.
                            System.Threading.Tasks.Task.Factory.StartNew(async (disp_id_local) =>
                            {
                                DispositivoController.EscreverDispositivos((int)disp_id_local, false);
                            }, disp.id_local);
                        }
                        else
                        {
                            Task.Factory.StartNew((disp_id_local) =>
                            {
                                using (var novoDbContext = new IntegradorDbContext())
                                {
                                    HubClientController.CadastrarDispositivo(novoDbContext.Dispositivo.FirstOrDefault(x => x.id_local == (int)disp_id_local));
                                }
                            }, disp.id_local);
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Takes the caller's context, so the returned entities are tracked and the caller's
        /// SaveChanges stores any edits made to them. Only active credentials owned by the visitor
        /// are included; credentials held only by authorizations are not.
        /// </summary>
        public static List<Dispositivo> GetCredenciaisVisitante(IntegradorDbContext dbContext, int visitanteIdLocal)
        {
            return dbContext.Dispositivo.Where(disp => disp.visitante_id_local != null 
            && (disp.visitante_id_local == visitanteIdLocal) 
            && disp.ativo).ToList();
        }

        /// <summary>
        /// Counts active access-control entries for the current condominium through
        /// QueryControleAcesso, including people who are not inside.
        /// </summary>
        public static int GetVisitanteAtivos()
        {
            using (var dbContext = new IntegradorDbContext())
            {
                if (GlobalVariables.ID_CONDOMINIO == 1160)
                {
                    // For condominium 1160, the count is the number of distinct residents with a
                    // person and an active device marked inside, plus QueryControleAcesso's count
                    // with moradorDsbOrfao set.
                    var numeroVisitantesMoradorDsbOrfao = dbContext.QueryControleAcesso(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, GlobalVariables.CONDOMINIO_SELECIONADO, mostrarSomenteAtivos: true, retornarSomenteDentroCondominio: false, moradorDsbOrfao: true).Count();
                    return dbContext.Dispositivo.Where(dispositivo => dispositivo.morador.pessoa_id_local != null && dispositivo.dentro_condominio == true && dispositivo.ativo).GroupBy(dispositivo => dispositivo.morador).Select(groupDisp => new { morador = groupDisp.Key }).Count()
                        + numeroVisitantesMoradorDsbOrfao;
                }
                else
                {
                    return dbContext.QueryControleAcesso(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, GlobalVariables.CONDOMINIO_SELECIONADO, mostrarSomenteAtivos: true, retornarSomenteDentroCondominio: false).Count();
                }
            }
        }

        /// <summary>
        /// Desocupa a vaga do visitante por integração com a baixa de credencial do visitante
        /// </summary>
        /// <param name="visitanteIdLocal">Id local do visitante</param>
        /// <param name="visitanteId">Id do visitante</param>
        public static void DesocuparVaga(int visitanteIdLocal, int? visitanteId)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // Only the first occupancy row found for the visitor is released; with none, there
                // is nothing to do.
                var uo = dbContext.UnidadeOcupante.FirstOrDefault(x => x.ocupante_visitante_id_local == visitanteIdLocal);

                if (uo == null)
                    return;

                // The occupant is saved with null values through the MANUAL action, before the log
                // entry below.
                VagasController.SalvarOcupante(dbContext, uo, null, null, null, null, ControleVagaAcao.MANUAL);

                {
                    var msgLog = "";
                    if (GlobalVariables.PessoaLogada != null)
                    {
                        Morador operador = dbContext.Morador.Where(x => x.pessoa_id_local == GlobalVariables.PessoaLogada.id_local).FirstOrDefault();
                        msgLog = $"Vaga {uo.unidade.nome}({uo.unidade_id}) desocupada na baixa manual de visitante por operador {GlobalVariables.PessoaLogada.nome}({GlobalVariables.PessoaLogada.id_local})";
                    }
                    else
                        msgLog = $"Vaga {uo.unidade.nome}({uo.unidade_id}) desocupada na baixa manual de visitante";
                    // The log is filed under unidade_pai, or under unidade_locadora when there is
                    // no parent, with the visitor ids and the message built above.
                    VagasController.AddAcessoVagaLog((uo.unidade.unidade_pai ?? uo.unidade.unidade_locadora).Value, uo.unidade_id, null, null, visitanteIdLocal, visitanteId, null, null, ControleVagaAcao.MANUAL, true, 0, msgLog, null, null, null, null, DateTime.Now);
                    
                }
            }
        }

        /// <summary>
        /// Copies every active time zone of the authorization to the visitor as new rows with the
        /// same days, hours, dates and group, created now by pessoaCadastro. The source rows are
        /// left unchanged.
        /// </summary>
        private static void CopiarZonaTempoAutorizacao(int visitanteIdLocal, int? visitanteId, int autorizacaoIdLocal, int? pessoaCadastro)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                foreach (var z in dbContext.ZonaTempo.Where(x => x.autorizacao_acesso_id_local == autorizacaoIdLocal && x.ativo).ToList())
                {
                    var novoRegistroZona = new ZonaTempo();
                    novoRegistroZona.visitante_id_local = visitanteIdLocal;
                    novoRegistroZona.visitante_id = visitanteId;
                    novoRegistroZona.dt_ini = z.dt_ini;
                    novoRegistroZona.dt_fim = z.dt_fim;
                    novoRegistroZona.inicio = z.inicio;
                    novoRegistroZona.fim = z.fim;
                    novoRegistroZona.grupo_id = z.grupo_id;
                    novoRegistroZona.domingo = z.domingo;
                    novoRegistroZona.segunda = z.segunda;
                    novoRegistroZona.terca = z.terca;
                    novoRegistroZona.quarta = z.quarta;
                    novoRegistroZona.quinta = z.quinta;
                    novoRegistroZona.sexta = z.sexta;
                    novoRegistroZona.sabado = z.sabado;
                    novoRegistroZona.feriado = z.feriado;
                    novoRegistroZona.ativo = true;
                    novoRegistroZona.dt_insert = DateTime.Now;
                    novoRegistroZona.sincronizado = false;
                    novoRegistroZona.pessoa = pessoaCadastro;
                    novoRegistroZona.condominio_id = GlobalVariables.ID_CONDOMINIO;
                    dbContext.ZonaTempo.Add(novoRegistroZona);
                    // Each copied row is saved as soon as it is added.
                    dbContext.SaveChanges();
                }
            }
        }


        /// <summary>
        /// Lists the active access authorizations for the same document as the visitor, except
        /// those for the destination being ignored. Returns null when the visitor does not exist.
        /// </summary>
        public static List<AutorizacaoAcesso> GetAutorizacaoAcessoFromVisitante(int visitanteIdLocal, BuscaDestinoItem ignorar_destino)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);

                if (visitante == null)
                {
                    return null;
                }

                bool buscaCond = ignorar_destino.Tipo == BuscaTipo.CONDOMINIO;
                bool buscaUnidade = ignorar_destino.Tipo == BuscaTipo.UNIDADE;
                bool buscaMorador = ignorar_destino.Tipo == BuscaTipo.MORADOR;

                // Uses the same alphanumeric normalization that SalvarRegistroVisitante applies to
                // stored documents.
                string documentoAlphanumeric = Util.GetAlphanumeric(visitante.documento);

                var time = DateTime.Now;
                var date = DateTime.Now.Date;

                //verifica se a autorizaćŁo tem id 1 e 2 que sĂŁo aplicados default como condomĂ­nio e unidade, isso fica overiden por pessoa se for usada, por isso na verificaĂ§ĂŁo do destino Ă© necessĂĄrio diferenciar se ĂŠ pessoa ou nĂŁo antes de verificar o id de pessoa

                var autorizacoesFound = (from aut in dbContext.AutorizacaoAcesso
                                         from mor in dbContext.Morador.Where(x => x.pessoa_id == aut.pessoa).DefaultIfEmpty()
                                         where aut.documento_tipo.ToLower() == visitante.documento_tipo.ToLower()
                                         && aut.documento == documentoAlphanumeric && aut.ativo == true && ((aut.dt_inicio <= time && aut.dt_fim >= time) || (DbFunctions.TruncateTime(aut.dt_inicio) == date || DbFunctions.TruncateTime(aut.dt_fim) == date))
                                         && (buscaCond ? aut.condominio_id != ignorar_destino.Id : true)
                                         && (buscaUnidade ? aut.unidade_id != ignorar_destino.Id : true)
                                         && (buscaMorador && aut.pessoa != null ? mor.id_local != ignorar_destino.Id : true)
                                         select aut).ToList();

                return autorizacoesFound;
            }
        }

        /// <summary>
        /// Starts one visit per selected authorization through RegistrarAcesso. Unknown ids are
        /// skipped, and the result is true when no call throws.
        /// </summary>
        public static bool RegistrarAutorizacoesSelecionadas(int visitanteIdLocal, List<int> selectedIds)
        {
            try
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    foreach (var item in selectedIds)
                    {
                        var autDb = dbContext.AutorizacaoAcesso.Where(x => x.id_local == item).FirstOrDefault();
                        Morador mor = null;

                        if (autDb != null)
                        {
                            if (autDb.pessoa != null)
                            {
                                mor = dbContext.Morador.Where(x => x.pessoa_id == autDb.pessoa).FirstOrDefault();
                            }

                            // A unit on the authorization is used first, then the resident of the
                            // authorization's person; otherwise the default BuscaDestinoItem is
                            // passed on.
                            var destino = new Integrador.View.VisitanteHelper.BuscaDestinoItem();
                            if (autDb.unidade_id != null)
                            {
                                destino = new Integrador.View.VisitanteHelper.BuscaDestinoItem() { Id = autDb.unidade_id.Value, Tipo = BuscaTipo.UNIDADE };
                            }
                            else if (mor != null)
                            {
                                destino = new Integrador.View.VisitanteHelper.BuscaDestinoItem() { Id = mor.id_local, Tipo = BuscaTipo.MORADOR };

                            }
                            // Uses the authorization's visitor type and time window. autorizadoPor
                            // is the resident's name, null when there is no resident, and the
                            // logged operator becomes the creator.
                            RegistrarAcesso(visitanteIdLocal, autDb.visitante_tipo_id.Value, destino, mor?.pessoa?.nome, autDb.dt_inicio, autDb.dt_fim, null, GlobalVariables.PessoaLogada?.id_local);

                        }
                    }
                    return true;
                }
            }
            catch (Exception aex)
            {
                LogManager.AddLogExcecao(null, "Erro ao registrar acesso de visitante para autorizações selecionadas", aex, DateTime.Now, false);
                throw aex;
            }
        }

        /// <summary>
        /// Pages the totem queue: visitor destinations that have a liberacao_status, newest first.
        /// Returns the page and, when retornarTotal is set, the total before paging; otherwise the
        /// total is 0.
        /// </summary>
        public static (List<VisitaFila>, int) GetVisitaFila(int? visitanteIdLocal, int? status, int numRegistros, bool retornarTotal, int numRegistrosPular = 0, string nome = null, int? blocoId = null, int? unidadeId = null, int? areaId = null, int? condominioId = null, bool historico = false, DateTime? dataInicio = null, DateTime? dataFim = null)
        {
            int totalRegistros = 0;
            // Asking for 0 rows gives a page of 100.
            if (numRegistros == 0)
            {
                numRegistros = 100;
            }

            using (var dbContext = new IntegradorDbContext())
            {
                var visitantes = from vis in dbContext.Visitante.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                                 join visDest in dbContext.VisitanteDestino on (int?)vis.id_local equals visDest.visitante_id_local
                                 where visDest.liberacao_status != null && ((visitanteIdLocal == null && vis.ativo == true) || (vis.id_local == visitanteIdLocal))
                                 orderby new DateTime?[] { visDest.dt_insert, visDest.dt_fim }.Max() descending
                                 select new
                                 {
                                     visitanteDestinoIdLocal = visDest.id_local,
                                     visitanteIdLocal = vis.id_local,
                                     dtIni = visDest.dt_ini,
                                     nome = vis.nome,
                                     nomeBusca = vis.nome_busca,
                                     foto = vis.foto,
                                     status = visDest.liberacao_status,
                                     condominioId = visDest.destino_condominio_id,
                                     blocoId = visDest.destino_unidade.bloco_id,
                                     unidadeId = visDest.destino_unidade_id,
                                     areaId = visDest.destino_area_id,
                                     blocoNome = visDest.destino_unidade.bloco.nome,
                                     unidadeNome = visDest.destino_unidade.nome,
                                     visitaFinalizada = visDest.finalizada,
                                     liberacaoData = visDest.liberacao_data
                                 };

                // By default cancelled rows are hidden. History without a status shows every
                // status, and an explicit status shows only that one.
                if (status == null && !historico)
                {
                    visitantes = visitantes.Where(x => x.status != (int)LiberacaoStatus.CANCELADO);
                }
                else if (status != null)
                {
                    visitantes = visitantes.Where(x => x.status == status);
                }

                if (!String.IsNullOrWhiteSpace(nome))
                {
                    // Matches on nome_busca, the accent-stripped name written by
                    // SalvarRegistroVisitante.
                    visitantes = visitantes.Where(x => x.nomeBusca.Contains(nome));
                }

                if (blocoId != null)
                {
                    visitantes = visitantes.Where(x => x.blocoId == blocoId);
                }

                if (unidadeId != null)
                {
                    visitantes = visitantes.Where(x => x.unidadeId == unidadeId);
                }

                if (areaId != null)
                {
                    visitantes = visitantes.Where(x => x.areaId == areaId);
                }

                if (condominioId != null)
                {
                    visitantes = visitantes.Where(x => x.condominioId == condominioId);
                }

                if (dataInicio != null)
                {
                    var inicio = dataInicio.Value.Date;
                    // The start bound is midnight of the given day, so any time on that day
                    // includes the whole day.
                    visitantes = visitantes.Where(x => x.dtIni >= inicio);
                }

                if (dataFim != null)
                {
                    // The end date is inclusive: any dataFim on a day becomes midnight of the next
                    // day, compared with <.
                    var fim = dataFim.Value.Date.AddDays(1);
                    visitantes = visitantes.Where(x => x.dtIni < fim);
                }

                if (!historico)
                {
                    // Outside history, only unfinalized visits are listed whose visitor has no
                    // active device marked inside.
                    visitantes = visitantes.Where(x => !x.visitaFinalizada && !dbContext.Dispositivo.Any(disp => disp.visitante_id_local == x.visitanteIdLocal && disp.ativo && disp.dentro_condominio == true));
                }

                if (retornarTotal)
                {
                    // Counted after all filters, before Skip and Take.
                    totalRegistros = visitantes.Count();
                }

                // ToList runs the page query, and the photos and destination names are then loaded
                // row by row. The photo comes from the gallery's original image; the foto column
                // only decides whether one is loaded.
                var listVisitaFila = visitantes.Skip(numRegistrosPular).Take(numRegistros).ToList().Select(x => new VisitaFila
                {
                    VisitanteDestinoIdLocal = x.visitanteDestinoIdLocal,
                    VisitanteIdLocal = x.visitanteIdLocal,
                    Nome = x.nome,
                    Data = x.dtIni,
                    Foto = x.foto != null ? Convert.ToBase64String(GaleriaRepository.GetImageBytes(null, x.visitanteIdLocal, null, imagemOriginal: true)) : null,
                    Status = (int)x.status,
                    Finalizada = x.visitaFinalizada == true,
                    StatusNome = GetLiberacaoStatusNome((int)x.status, x.visitaFinalizada),
                    Destino = FormatarDestino(x.condominioId, x.blocoNome, x.unidadeNome),
                    LiberacaoData = x.liberacaoData
                }).ToList();

                return (listVisitaFila, totalRegistros);
            }
        }

        /// <summary>
        /// A condominium destination shows the related condominium's name, or null when it is not
        /// found. A unit destination shows "Bloco - Unidade", for example "A - 101". Anything else
        /// gives "".
        /// </summary>
        private static string FormatarDestino(int? condominioId, string blocoNome, string unidadeNome)
        {
            if (condominioId != null)
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    return dbContext.CondominioRelacionado.Where(x => x.condominio == condominioId).Select(x => x.nome).FirstOrDefault();
                }
            }

            if (!String.IsNullOrEmpty(blocoNome) && !String.IsNullOrEmpty(unidadeNome))
            {
                return blocoNome + " - " + unidadeNome;
            }

            return "";
        }

        /// <summary>
        /// Finalized takes precedence over the stored status.
        /// </summary>
        private static string GetLiberacaoStatusNome(int status, bool finalizada)
        {
            if (finalizada == true)
            {
                return "Finalizada";
            }
            return GetLiberacaoStatusNome(status);
        }

        /// <summary>
        /// An unknown status value gives "".
        /// </summary>
        private static string GetLiberacaoStatusNome(int status)
        {
            switch (status)
            {
                case (int)LiberacaoStatus.AGUARDANDO:
                    return "Aguardando";
                case (int)LiberacaoStatus.LIBERADO:
                    return "Liberado";
                case (int)LiberacaoStatus.RECUSADO:
                    return "Recusado";
                case (int)LiberacaoStatus.CANCELADO:
                    return "Cancelado";
            }

            return "";
        }

        /// <summary>
        /// Sets the queue status together with the time and the person, saves, then passes the row
        /// to LiberarVisitaTotem whatever the new status is.
        /// </summary>
        public static void AlterarStatusVisitaFila(int visitanteDestinoIdLocal, LiberacaoStatus liberacaoStatus, int pessoaId)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var visitanteDestino = dbContext.VisitanteDestino.FirstOrDefault(x => x.id_local == visitanteDestinoIdLocal);
                visitanteDestino.liberacao_status = (int)liberacaoStatus;
                visitanteDestino.liberacao_data = DateTime.Now;
                visitanteDestino.liberacao_pessoa = pessoaId;
                dbContext.SaveChanges();
                LiberarVisitaTotem(visitanteDestino);
            }
        }


        /// <summary>
        /// Once the visitor is registered with a credential of its own, the credentials that its access
        /// authorizations held alone (no visitor on them) are ended: deactivated, closed now and queued for
        /// deletion on the modules that hold them.
        /// </summary>
        private static void BaixarCredencialAutVisitante(int visitanteIdLocal)
        {
            List<int> credenciaisBaixadas;
            using (var dbContext = new IntegradorDbContext())
            {
                // Ids of the authorizations linked to the visitor; Contains below becomes an IN
                // list in the query.
                var autorizacoes = dbContext.AutorizacaoAcesso.Where(x => x.visitante_id_local == visitanteIdLocal).Select(x => x.id_local).ToList();
                // Only active credentials held by an authorization alone are ended.
                var credenciais = dbContext.Dispositivo.Where(x => x.ativo && x.visitante_id_local == null && x.autorizacao_acesso_id_local != null
                    && autorizacoes.Contains(x.autorizacao_acesso_id_local.Value)).ToList();
                foreach (var credencial in credenciais)
                {
                    credencial.ativo = false;
                    credencial.dt_fim = DateTime.Now;
                    credencial.dt_update = DateTime.Now;
                    credencial.sincronizado = false;
                }
                // A single save covers all credentials.
                dbContext.SaveChanges();
                credenciaisBaixadas = credenciais.Select(x => x.id_local).ToList();
            }
            // The module updates run after the context is disposed, using the id list kept above.
            credenciaisBaixadas.ForEach(id => DispositivoController.GerenciarDispositivoModulo(id, true));
        }
    }
}
