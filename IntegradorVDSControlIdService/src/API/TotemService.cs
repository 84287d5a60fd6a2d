/*
 * Serves a kiosk web API over the local database. Each read method opens its own
 * IntegradorDbContext, maps rows to transport objects, and on any exception logs the error and
 * returns null. PostVisita is the main write path: it checks the visitor type against a block
 * value, saves the visitor through VisitanteController, builds the destination and access records,
 * and sends EscreverDispositivo messages through PipeClient. When the unit's release mode is
 * APLICATIVO, it also starts a background sync and asks the pipe to refresh the TV list.
 * HandlePreflight only answers CORS preflight requests.
 */
using Integrador.Controller;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using Integrador.View;
using IntegradorVDSControlIdService.NamedPipes;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using static MiveMex.Configuracoes;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using static MiveMex.GlobalVariables;
using Integrador;

namespace IntegradorVDSControlIdService.API
{
	public class TotemService : ITotemService
	{
		/// <summary>
		/// PostVisita passes this visitor type id for ordinary visitors. For authorized visits it
		/// is replaced by that visit's own Tipo.
		/// </summary>
		private const int VISITANTE_TIPO = 49;
		/// <summary>
		/// Builds the condominium from the first Condominio row, with no ordering. The logo file is
		/// read and Base64-encoded inside the same try block, so a failure while loading the image
		/// makes the whole result null instead of a condominium without a photo.
		/// </summary>
		public Condominio GetCondominio()
		{
			try
			{
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					var condominio = dbContext.Condominio
						.FirstOrDefault();

					// Retornar null se não encontrar condomínio
					if (condominio == null)
						return null;

					return new Condominio
					{
						Id = condominio.condominio,
						Nome = condominio.nome,
						NomeCurto = condominio.nome_curto,
						Foto = Convert.ToBase64String(ImageUtils.GetImage(FOTO_PATH_CONDOMINIO + "\\logo.jpg")),
						Cor = condominio.cor_app
					};
				}
			}
			catch (Exception ex)
			{
				LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao buscar condomínio: " + ex.Message + " ----- " + ex.StackTrace);
				return null;
			}
		}

		public List<Bloco> GetBloco()
		{
			try
			{
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					// The inner join keeps only blocks whose condominio_id appears in
					// CondominioRelacionado, and it yields a block once per matching row. ToList
					// runs before OrderBy because Entity Framework cannot translate an IComparer
					// instance such as NaturalComparer to SQL, so sorting happens in memory.
					return dbContext.Bloco
					   .Join(dbContext.CondominioRelacionado, bloco => bloco.condominio_id, cond => cond.condominio, (bloco, cond) => new { bloco, cond })
					   .Where(x => x.bloco.ativo && x.bloco.tipo < 4)
					   .Select(x => new Bloco
					   {
						   Id = x.bloco.bloco,
						   Nome = x.bloco.nome
					   })
					   .ToList()
					   .OrderBy(x => x.Nome, new NaturalComparer())
					   .ToList();

				}
			}
			catch (Exception ex)
			{
				LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao buscar blocos: " + ex.Message + " ----- " + ex.StackTrace);
				return null;
			}
		}

		public List<Unidade> GetUnidade(string blocoId)
		{
			try
			{
				// A null or non-numeric blocoId throws here. The catch block then returns null.
				int bloco = int.Parse(blocoId);
				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					// A unit with no totem_liberacao_modo is reported with ModoLiberacao 0.
					return dbContext.Unidade
						.Where(x => x.ativo && x.bloco_id == bloco)
						.Select(x => new Unidade
						{
							Id = x.unidade,
							Nome = x.nome,
							BlocoId = x.bloco_id,
							ModoLiberacao = x.totem_liberacao_modo ?? 0
						})
						.ToList()
						.OrderBy(x => x.Nome, new NaturalComparer())
						.ToList();
				}
			}
			catch (Exception ex)
			{
				LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao buscar unidades do bloco " + blocoId + ": " + ex.Message + " ----- " + ex.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Looks up a person by document. A matching visitor record takes precedence over an
		/// authorized visit. TipoRegistro is "v" or "a" to tell the caller which of the two
		/// matched.
		/// </summary>
		public Visitante GetVisitante(VisitanteBusca visitanteBusca)
		{
			try
			{
				// Validar e definir tipo do documento padrão
				if (string.IsNullOrWhiteSpace(visitanteBusca.DocumentoTipo))
				{
					// Any caller that omits the document type is searched as "cpf".
					visitanteBusca.DocumentoTipo = "cpf"; // Valor padrão
				}

				using (new IntegradorDbContext())
				{
					var (visitante, visitaAutorizada) = VisitanteHelper.CompletarDadosDocumento(visitanteBusca.DocumentoTipo, visitanteBusca.Documento, null, null);
					
					if (visitante != null)
					{
						// When the gallery has no image, Foto stays null instead of an empty
						// Base64 string.
						var fotoVisitante = GaleriaRepository.GetImageBytes(null, visitante.id_local, null);
						return new Visitante
						{
							Id = visitante.id_local,
							Nome = visitante.nome,
							Documento = visitante.documento,
							Telefone = visitante.telefone1,
							Foto = fotoVisitante != null ? Convert.ToBase64String(fotoVisitante) : null,
							Tipo = visitante.visitante_tipo_id,
							TipoRegistro = "v"
						};
					}
					
					if (visitaAutorizada != null)
					{
						var fotoVisitaAutorizada = GaleriaRepository.GetImageBytes(null, null, visitaAutorizada.id_local);
						return new Visitante
						{
							Id = visitaAutorizada.id_local,
							Nome = visitaAutorizada.nome,
							Documento = visitaAutorizada.documento,
							Foto = fotoVisitaAutorizada != null ? Convert.ToBase64String(fotoVisitaAutorizada) : null,
							Tipo = visitaAutorizada.visitante_tipo_id,
							TipoRegistro = "a"
						};
					}
					
					return null;
				}
			}
			catch (Exception ex)
			{
				// The null-conditional keeps this log line from throwing again when visitanteBusca
				// itself was null.
				LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao buscar visitante com documento " + visitanteBusca?.Documento + ": " + ex.Message + " ----- " + ex.StackTrace);
				return null;
			}
		}

		public List<Destino> GetDestino(string busca)
		{
			try
			{
				// Copies helper results one to one, except that a null ModoLiberacao becomes 0.
				return VisitanteHelper.BuscarDestino(null, busca)
					.Select(x => new Destino
					{
						Id = x.Id,
						Tipo = x.Tipo,
						AreaNome = x.AreaNome,
						CondominioNome = x.CondominioNome,
						BlocoNome = x.BlocoNome,
						UnidadeNome = x.UnidadeNome,
						PessoaNome = x.PessoaNome,
						ModoLiberacao = x.ModoLiberacao ?? 0
					})
					.ToList();
			}
			catch (Exception ex)
			{
				LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao buscar destino com o termo " + busca + ": " + ex.Message + " ----- " + ex.StackTrace);	
				return null;
			}
		}

		/// <summary>
		/// Registers a kiosk visit and returns true once the records exist. Any exception,
		/// including a null Visitante or Destino, or the block check in ValidarTipoVisitante, ends
		/// in the catch block and returns false.
		/// </summary>
		public bool PostVisita(Visita visita)
		{
			try
			{
				// The destination label is the first non-null of person, unit, block or area name.
				LogManager.Add(ModuloTipo.Hikvision, Util.GetIPMachine(), LogTipo.Informacao, "Registro de salvar visitante - Totem salvou o visitante " + visita.Visitante.Nome + " com documento " + visita.Visitante.Documento + " e com unidade de destino " + (visita.Destino.PessoaNome ?? visita.Destino.UnidadeNome ?? visita.Destino.BlocoNome ?? visita.Destino.AreaNome));
		
				// visitanteId stays null when a visitor is new, and visitanteAutorizadoId is set
				// only for authorized visits.
				int? visitanteId = null,
					visitanteAutorizadoId = null;
				// The same device type, 11, is used both to find an existing device and in
				// RegistrarAcesso, so the two must stay equal.
				int DISPOSITIVO_TIPO = 11,
					visitanteTipo = VISITANTE_TIPO;

				DateTime? dthrSaida = null;
				Dispositivo dispositivoExistente = null;

				using (IntegradorDbContext dbContext = new IntegradorDbContext())
				{
					if (visita.Visitante.IsVisitante())
					{
						if (!visita.Visitante.NovoRegistro())
							visitanteId = visita.Visitante.Id;

						// Runs before anything is saved, so a visitor whose type is blocked leaves
						// no records behind.
						ValidarTipoVisitante(visita.Visitante, dbContext);
					}
					else
					{
						visitanteAutorizadoId = visita.Visitante.Id;
						// Tipo.Value throws when an authorized visit arrives without a type. The
						// catch block then returns false.
						visitanteTipo = visita.Visitante.Tipo.Value;
					}

					// The arguments are positional. The trailing 22 is the same value passed to
					// RegistrarSaida, GerarVisitanteDestino and RegistrarAcesso below.
					var visitante = VisitanteController.SalvarRegistroVisitante(
						visitanteId,
						visitanteTipo,
						"cpf",
						visita.Visitante.Documento,
						null,
						null,
						visita.Visitante.Nome,
						null,
						null,
						visita.Visitante.Telefone,
						null,
						null,
						null,
						null,
						null,
						null,
						null,
						null,
						null,
						null,
						null,
						null,
						visita.Visitante.Foto,
						null,
						null,
						null,
						new Integrador.View.VisitanteHelper.BuscaDestinoItem
						{
							Id = visita.Destino.Id,
							Nome = null,
							Tipo = visita.Destino.Tipo,
							AreaNome = visita.Destino.AreaNome,
							BlocoNome = visita.Destino.BlocoNome,
							UnidadeNome = visita.Destino.UnidadeNome,
							PessoaNome = visita.Destino.PessoaNome
						},
						visitanteAutorizadoId,
						22
					);

					// Finds the active type-11 device linked to the incoming Id, either as a
					// visitor or as an authorization. The result is also passed to
					// RegistrarAcesso.
					if (visita.Visitante.IsVisitante())
						dispositivoExistente = dbContext.Dispositivo
							.Where(x => x.ativo && x.tipo_id == DISPOSITIVO_TIPO && x.visitante_id_local == visita.Visitante.Id)
							.FirstOrDefault();
					else
						dispositivoExistente = dbContext.Dispositivo
							.Where(x => x.ativo && x.tipo_id == DISPOSITIVO_TIPO && x.autorizacao_acesso_id_local == visita.Visitante.Id)
							.FirstOrDefault();

					// Called for the saved visitor before the new destination and access records
					// are created.
					if (visitante != null)
						VisitanteController.RegistrarSaida(visitante.id_local, 22);

					// For existing visitors and for authorized visits, the device already found is
					// sent to the pipe right away. The Task is not awaited, so its errors never
					// reach this method.
					if (!visita.Visitante.NovoRegistro() || !visita.Visitante.IsVisitante())
					{
						if (dispositivoExistente != null)
						{
							Task.Factory.StartNew((Action)(() => PipeClient.Start(".", Newtonsoft.Json.JsonConvert.SerializeObject(new Mensagem()
							{
								tipo = "EscreverDispositivo",
								parametro = new EscreverDispositivo
								{
									DispositivoIdLocal = dispositivoExistente.id_local
								}
							}))));
						}
					}

					// This check comes after the pipe message above, so a device message may
					// already have been sent when false is returned here.
					if (visitante == null)
					{
						LogManager.Add(ModuloTipo.Hikvision, Util.GetIPMachine(), LogTipo.Informacao, "Registro de salvar visitante - Totem tentou salvar o visitante " + visita.Visitante.Nome + " com documento " + visita.Visitante.Documento + " e com unidade de destino " + (visita.Destino.PessoaNome ?? visita.Destino.UnidadeNome ?? visita.Destino.BlocoNome ?? visita.Destino.AreaNome) + ", porém ocorreu algum problema e o visitante está nulo");
						return false;
					}

					// Area, block and person destinations keep condominio 0 and modoLiberacao
					// null. A unit takes its row's cond (0 when null) and its release mode. A
					// condominium destination uses its own Id.
					var condominio = 0;
					int? modoLiberacao = null;

					if (visita.Destino.Tipo == Integrador.View.VisitanteHelper.BuscaTipo.UNIDADE)
					{
						var infoUnidade = dbContext.Unidade.Where(x => x.unidade == visita.Destino.Id)
							.Select(x => new { x.cond, x.totem_liberacao_modo })
							.FirstOrDefault();
						if (infoUnidade != null)
						{
							condominio = infoUnidade.cond.GetValueOrDefault();
							modoLiberacao = infoUnidade.totem_liberacao_modo;
						}
					}
					else if (visita.Destino.Tipo == Integrador.View.VisitanteHelper.BuscaTipo.CONDOMINIO)
					{
						condominio = visita.Destino.Id;
					}

					// GerarVisitanteDestino receives the mode as 0 when it is null, while
					// RegistrarAcesso below receives the nullable value. dthrSaida is always null
					// here.
					var visitanteDestino = VisitanteController.GerarVisitanteDestino(
						visita.Destino.Tipo, 
						visita.Destino.Id, 
						null, 
						visitanteTipo, 
						DateTime.Now, 
						dthrSaida, 
						visitante.id_local, 
						visitante.visitante, 
						null, 
						22,
						condominio,
						modoLiberacao.GetValueOrDefault(),
						null,
						null
					);
				
					// The unit id and condominium id are each filled only for the matching
					// destination type, and null otherwise.
					var (ocorrencia, dispositivoNovo) = VisitanteHelper.RegistrarAcesso(
						visitante,
						dispositivoExistente,
						dthrSaida,
						DISPOSITIVO_TIPO,
						"",
						"",
						"",
						"",
						null,
						false,
						null,
						(visita.Destino.Tipo == Integrador.View.VisitanteHelper.BuscaTipo.UNIDADE ? (int?)visita.Destino.Id : null),
						(visita.Destino.Tipo == Integrador.View.VisitanteHelper.BuscaTipo.CONDOMINIO ? (int?)visita.Destino.Id : null),
						null,
						22,
						condominio,
						modoLiberacao
					);

					if (dispositivoNovo != null)
					{
						
						Task.Factory.StartNew((Action)(() => PipeClient.Start(".", Newtonsoft.Json.JsonConvert.SerializeObject(new Mensagem()
						{
							tipo = "EscreverDispositivo",
							parametro = new EscreverDispositivo
							{
								DispositivoIdLocal = dispositivoNovo.id_local
							}
						}))));
					}

					// A null modoLiberacao never equals the enum value, so only unit destinations
					// whose stored mode is APLICATIVO reach this branch.
					if (modoLiberacao == (int)TotemLiberacaoModo.APLICATIVO)
					{
						// Sincronizar o visitante com os dados do destino preenchidos
						SincronizarVisitante(visitante, visitanteDestino);
						// Atualizar lista na TV
						Task.Factory.StartNew((Action)(() => PipeClient.Start(".", Newtonsoft.Json.JsonConvert.SerializeObject(new Mensagem()
						{
							tipo = "TotemTvAtualizar"
						}))));
					}

					// True is returned while the sync and pipe tasks may still be running.
					return true;
				}
			}
			catch (Exception ex)
			{
				LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao registrar visita do visitante " + visita?.Visitante?.Nome + " com documento " + visita?.Visitante?.Documento + ": " + ex.Message + " ----- " + ex.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Parameters arrive as strings. Empty values mean 100 records, any status and any visitor.
		/// A value that fails to parse makes the method return null.
		/// </summary>
		public List<VisitaFila> GetVisitaFila(string status, string numRegistros, string visitanteIdLocal)
		{
			try
			{
				int numRegistrosInt = 100;
				int? statusInt = null;
				int? visitanteIdLocalInt = null;

				if (!string.IsNullOrEmpty(numRegistros)) numRegistrosInt = int.Parse(numRegistros);
				if (!string.IsNullOrEmpty(status)) statusInt = int.Parse(status);
				if (!string.IsNullOrEmpty(visitanteIdLocal)) visitanteIdLocalInt = int.Parse(visitanteIdLocal);

				// Zero records returns an empty list without a query.
				if (numRegistrosInt == 0)
					return new List<VisitaFila>();

				// Data.Value throws for any row without a date, which turns the whole result into
				// null. Both times keep only HH:mm, so the date is dropped.
				var result = VisitanteController.GetVisitaFila(
					visitanteIdLocalInt,
					statusInt,
					numRegistrosInt,
					false).Item1
					.Select(x => new VisitaFila
					{
						VisitanteDestinoId = x.VisitanteDestinoIdLocal,
						VisitanteId = x.VisitanteIdLocal,
						Nome = x.Nome,
						Foto = x.Foto,
						Status = x.Status,
						StatusNome = x.StatusNome,
						Destino = x.Destino,
						DtHora = x.Data.Value.ToString("HH:mm"),
						LiberacaoData = x.LiberacaoData?.ToString("HH:mm")
					})
					.ToList();

				return result;
			}
			catch (Exception ex)
			{
				LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao buscar a fila de visitas (status " + status + ", num_registros " + numRegistros + ", visitante " + visitanteIdLocal + "): " + ex.Message + " ----- " + ex.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Throws when the stored visitor type is 214. A visitor id with no row yields the default
		/// value from FirstOrDefault, which passes the check.
		/// </summary>
		private void ValidarTipoVisitante(Visitante registro, IntegradorDbContext dbContext)
		{
			if (registro.IsVisitante())
			{
				int VISITANTE_TIPO_ID_LISTA_NEGRA = 214;
				var tipo = dbContext.Visitante.Where(x => x.id_local == registro.Id).Select(x => x.visitante_tipo_id).FirstOrDefault();
				if (tipo == VISITANTE_TIPO_ID_LISTA_NEGRA)
				{
					throw new Exception("Visitante na lista negra");
				}
			}
		}

		/// <summary>
		/// Fire-and-forget: the caller never sees the outcome, and failures are only logged. The
		/// task uses its own context and re-reads both rows by id_local before each sync call.
		/// </summary>
		private void SincronizarVisitante(MiveMex.DB.Model.Visitante visitante, MiveMex.DB.Model.VisitanteDestino visitanteDestino)
		{
			Task.Factory.StartNew(() =>
			{
				try
				{
					using (var dbContext = new IntegradorDbContext())
					{
						// Busca token
						var tokenIntegracao = SincronizacaoDados.getToken();
						// The configuration file is read again on every sync. Its Token goes into
						// the request, while the value from getToken is passed separately.
						var config = Util.ReadFromJsonFile<MiveMex.Configuracoes.Config>(CONFIG_PATH);
						var request = new Integrador.Sincronismo.Models.Request()
						{
							token = config.Token,
							versao = Integrador.GlobalVariables.VERSAO,
							data = DateTime.Now.ToString("s"),
							usuario = Integrador.GlobalVariables.PessoaLogada?.pessoa,
							modulo = new IcaModulo()
							{
								cond = Integrador.GlobalVariables.ID_CONDOMINIO,
								modulo = 0
							}
						};

						// Reassigns the captured parameter, so the sync uses the row loaded by
						// this context.
						visitante = dbContext.Visitante
							.Where(x => x.id_local == visitante.id_local)
							.FirstOrDefault();
						SincronizacaoDados.SincronizarVisitante(dbContext, request, visitante, tokenIntegracao);

						visitanteDestino = dbContext.VisitanteDestino
							.Where(x => x.id_local == visitanteDestino.id_local)
							.FirstOrDefault();
						SincronizacaoDados.SincronizarVisitanteDestino(dbContext, request, visitanteDestino, tokenIntegracao);
					}
				}
				catch (Exception ex)
				{
					LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao sicronizar visitante: " + ex.Message + " ----- " + ex.StackTrace);
					try
					{
						// The exact type comparison does not match subclasses of WebException.
						// When the exception carries no Response, the resulting
						// NullReferenceException is logged by the inner catch.
						if (ex.GetType() == typeof(WebException))
						{
							var response = (System.Net.HttpWebResponse)((WebException)ex).Response;
							using (var stream = new System.IO.StreamReader(response.GetResponseStream()))
							{
								var resposta = stream.ReadToEnd();
								LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao sicronizar visitante: - Resposta do servidor: " + resposta);
							}
						}
					}
					catch (Exception innerEx)
					{
						LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao sicronizar visitante: - Erro ao decodificar resposta do servidor: " + innerEx.Message + " ----- " + innerEx.StackTrace);
					}
				}
			});
		}

		/// <summary>
		/// Does nothing outside a WCF web request, when Current is null. Errors are logged and not
		/// rethrown, so the caller cannot tell whether the headers were set.
		/// </summary>
		public void HandlePreflight()
		{
			try
			{
				if (WebOperationContext.Current != null)
				{
					// Configurar headers para CORS
					WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
					// These headers allow any origin, together with the listed methods and
					// headers, and the response status is set to 200.
					WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
					WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Authorization");
					// Retornar status 200 para OPTIONS
					WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
				}
			}
			catch (Exception ex)
			{
				LogManager.Add(null, LogTipo.Erro, "Totem - Erro ao responder preflight: " + ex.Message + " ----- " + ex.StackTrace);
			}
		}
	}
}
