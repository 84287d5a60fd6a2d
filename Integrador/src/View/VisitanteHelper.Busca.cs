using Integrador.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integrador.View
{
    public static partial class VisitanteHelper
    {
        /// <summary>
        /// Destinations whose name holds the typed text: condominiums, then up to 50 active units
        /// (the text matches the unit name, as in "apto 1", or two words the block and then the unit, as in "b 101"),
        /// up to 15 active residents and the active common areas. With buscaAreas only condominiums and
        /// areas are searched; a condominium id restricts units, residents and areas to it. Fewer than
        /// two typed characters find nothing.
        /// </summary>
        public static List<BuscaDestinoItem> BuscarDestino(int? condominioId, string texto, bool buscaAreas = false)
        {
            var lista = new List<BuscaDestinoItem>();
            texto = (texto ?? "").Trim().ToLower();
            if (texto.Length < 2)
                return lista;

            var palavras = texto.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            string destino1 = palavras[0];
            // o tamanho do vetor fica fora da consulta: o Entity Framework não traduz ArrayLength
            bool blocoEUnidade = palavras.Length == 2;
            string destino2 = blocoEUnidade ? palavras[1] : "";

            using (var dbContext = new IntegradorDbContext())
            {
                lista.AddRange(dbContext.Condominio.Where(x => x.nome.ToLower().Contains(texto)).ToList().Select(x => new BuscaDestinoItem
                {
                    Id = x.condominio,
                    Nome = x.nome,
                    Tipo = BuscaTipo.CONDOMINIO,
                    CondominioNome = x.nome,
                    Interfonar = x.interfonar
                }));

                if (!buscaAreas)
                {
                    lista.AddRange(dbContext.Unidade.Where(x => x.ativo && x.bloco_id != GlobalVariables.BLOCO_ADMINCA && (condominioId == null || x.cond == condominioId)
                        && ((blocoEUnidade && x.bloco.nome.ToLower().Contains(destino1) && x.nome.ToLower().Contains(destino2)) || x.nome.ToLower().Contains(texto)))
                        .Take(50).ToList().Select(x => new BuscaDestinoItem
                        {
                            Id = x.unidade,
                            Nome = x.bloco.nome + " - " + x.nome,
                            Tipo = BuscaTipo.UNIDADE,
                            Unidade = x.unidade,
                            UnidadeStatus = x.status,
                            UnidadeNome = x.nome,
                            BlocoNome = x.bloco.nome,
                            Interfonar = x.interfonar,
                            ModoLiberacao = x.totem_liberacao_modo
                        }));

                    lista.AddRange(dbContext.Morador.Where(x => x.ativo && x.pessoa.nome.ToLower().Contains(texto) && (condominioId == null || x.condominio_id == condominioId))
                        .Take(15).ToList().Select(x => new BuscaDestinoItem
                        {
                            Id = x.id_local,
                            Nome = x.pessoa.nome,
                            Tipo = BuscaTipo.MORADOR,
                            Unidade = x.unidade_id,
                            UnidadeStatus = x.unidade?.status,
                            PessoaNome = x.pessoa.nome,
                            UnidadeNome = x.unidade?.nome,
                            BlocoNome = x.unidade?.bloco?.nome,
                            Interfonar = x.unidade?.interfonar ?? false,
                            ModoLiberacao = x.unidade?.totem_liberacao_modo
                        }));
                }

                lista.AddRange(dbContext.Area.Where(x => x.ativo && x.nome.ToLower().Contains(texto) && (condominioId == null || x.cond == condominioId)).ToList().Select(x => new BuscaDestinoItem
                {
                    Id = x.area,
                    Nome = x.nome,
                    Tipo = BuscaTipo.AREA,
                    AreaNome = x.nome
                }));
            }

            return lista;
        }

        /// <summary>
        /// Guests of a common area for one visitor type: the visits addressed to the area (id_local is
        /// the visitor's, visitante_destino_id_local the visit's) and the active access authorizations
        /// for it (visitante_destino_id_local null). A unit id keeps only that unit's guests; the
        /// authorization being edited (autorizacaoIdLocal) is left out. A booking id keeps only the
        /// guests of that booking still inside: its open visits and its active authorizations.
        /// </summary>
        public static List<ConvidadoArea> GetConvidadosDentroDaArea(int areaId, int visitanteTipoId, int? autorizacaoIdLocal = null, int? unidade_id = null, int? reservaId = null)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var visitas = (from vd in dbContext.VisitanteDestino
                               join v in dbContext.Visitante on vd.visitante_id_local equals v.id_local
                               where vd.destino_area_id == areaId && v.visitante_tipo_id == visitanteTipoId
                                   && (unidade_id == null || vd.destino_unidade_id == unidade_id)
                                   && (reservaId == null || (vd.reserva_id == reservaId && !vd.finalizada))
                               select new { vd, v }).ToList();

                var autorizacoes = dbContext.AutorizacaoAcesso.Where(x => x.ativo && x.area_id == areaId && x.visitante_tipo_id == visitanteTipoId
                    && (unidade_id == null || x.unidade_id == unidade_id) && (reservaId == null || x.reserva_id == reservaId)
                    && (autorizacaoIdLocal == null || x.id_local != autorizacaoIdLocal)).ToList();

                var unidadeIds = visitas.Select(x => x.vd.destino_unidade_id).Concat(autorizacoes.Select(x => x.unidade_id)).Where(x => x.HasValue).Select(x => x.Value).Distinct().ToList();
                var unidades = dbContext.Unidade.Where(x => unidadeIds.Contains(x.unidade)).ToList()
                    .ToDictionary(x => x.unidade, x => x.bloco?.nome + " - " + x.nome);
                string NomeUnidade(int? unidade) => unidade.HasValue && unidades.ContainsKey(unidade.Value) ? unidades[unidade.Value] : null;

                return visitas.Select(x => new ConvidadoArea
                {
                    id_local = x.v.id_local,
                    visitante_destino_id_local = x.vd.id_local,
                    nome = x.v.nome,
                    autorizado_por = x.vd.autorizado_por,
                    bloco_unidade_autorizado_por = NomeUnidade(x.vd.destino_unidade_id),
                    dt_inicio = x.vd.dt_ini,
                    dt_fim = x.vd.dt_fim,
                    tipo_autorizado = "Visita",
                    documento = x.v.documento,
                    documento_tipo = x.v.documento_tipo
                }).Concat(autorizacoes.Select(x => new ConvidadoArea
                {
                    id_local = x.id_local,
                    visitante_destino_id_local = null,
                    nome = x.nome,
                    bloco_unidade_autorizado_por = NomeUnidade(x.unidade_id),
                    dt_inicio = x.dt_inicio,
                    dt_fim = x.dt_fim,
                    tipo_autorizado = "Autorização",
                    documento = x.documento,
                    documento_tipo = x.documento_tipo
                })).ToList();
            }
        }

        /// <summary>
        /// True when the guests of this type whose period covers the present moment (open visits and
        /// authorizations) already fill the area's simultaneous limit.
        /// </summary>
        public static bool LimiteSimultaneoConvidadosAtingido(int visitanteTipoId, Area area)
        {
            var agora = DateTime.Now;
            var presentes = GetConvidadosDentroDaArea(area.area, visitanteTipoId)
                .Count(x => (x.dt_inicio == null || x.dt_inicio <= agora) && (x.dt_fim == null || x.dt_fim >= agora));
            return presentes >= area.qtd_reserva_simultanea;
        }

        /// <summary>
        /// Ends the visitor's credentials that come from access authorizations: each active one is
        /// deactivated, marked for sync, queued for deletion on the modules that hold it and written off the devices.
        /// </summary>
        public static void EncerrarDispAutVisitante(int visitanteIdLocal)
        {
            List<int> encerrados;
            using (var dbContext = new IntegradorDbContext())
            {
                var dispositivos = dbContext.Dispositivo.Where(x => x.ativo && x.visitante_id_local == visitanteIdLocal && x.autorizacao_acesso_id_local != null).ToList();
                foreach (var dispositivo in dispositivos)
                {
                    dispositivo.ativo = false;
                    dispositivo.dt_fim = DateTime.Now;
                    dispositivo.dt_update = DateTime.Now;
                    dispositivo.sincronizado = false;
                }
                dbContext.SaveChanges();
                encerrados = dispositivos.Select(x => x.id_local).ToList();
            }

            foreach (var id in encerrados)
            {
                DispositivoController.GerenciarDispositivoModulo(id, true);
                DispositivoController.EscreverDispositivos(id, false);
            }
        }
    }
}
