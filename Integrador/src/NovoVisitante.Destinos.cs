/*
 * Loads the current visitor's destination records, joins them in memory with units, blocks,
 * condominiums, residents, visitor types and people, and binds one display row per record to
 * lvDestinos. The active/closed radio buttons filter the records by finalizada. TratarListaNegra
 * adapts the actions context menu and the window's color resources when the visitor's type equals
 * the blacklist type id. On window load, that adaptation runs before the form state is captured
 * into estadoOriginalFormulario. Control references are null-checked before use throughout.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MiveMex.DB.Model;
using MiveMex.Support;
using System.IO.Ports;
using System.Management;

using Clipboard = System.Windows.Clipboard;
using MiveMex;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Npgsql;
using System.Net.Http;
using AForge.Video.DirectShow;
using AForge.Video;
using System.Windows.Media.Animation;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;
using SkiaSharp;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.DirectoryServices.AccountManagement;
using System.Collections.Concurrent;
using System.Windows.Shell;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Integrador
{
    /// <summary>
    /// Interação lógica para NovoVisitante.xaml
    /// </summary>
    public partial class NovoVisitante : Window
    {
        /// <summary>
        /// Issues one query per related table, each using Contains over ids gathered from the
        /// fetched records, instead of one lookup per record. It then resolves a display name for
        /// the destination, the authorizing person and the closing person for each record.
        /// </summary>
        private void LoadDestinos()
        {
            try
            {
                // The return still runs the finally block, which only collapses the loading
                // indicator here.
                if (Visitante == null)
                {
                    if (lvDestinos != null)
                        lvDestinos.ItemsSource = null;
                    if (emptyStateDestinos != null)
                        emptyStateDestinos.Visibility = Visibility.Visible;
                    return;
                }

                if (gifAguardeDestinos != null)
                    gifAguardeDestinos.Visibility = Visibility.Visible;

                using (var ctx = new MiveMex.DB.IntegradorDbContext())
                {
                    var q = ctx.VisitanteDestino.Where(d => d.visitante_id_local == Visitante.id_local);

                    // If neither radio button is checked, no finalizada filter is applied and
                    // records of both states are listed.
                    if (rbDestAtivas != null && rbDestAtivas.IsChecked == true)
                    {
                        // ativos: não finalizados
                        q = q.Where(d => d.finalizada == false);
                    }
                    else if (rbDestEncerradas != null && rbDestEncerradas.IsChecked == true)
                    {
                        // encerrados: marcados como finalizados
                        q = q.Where(d => d.finalizada == true);
                    }

                    // Materialized newest first, so the mapping below keeps this order and works
                    // only on in-memory lookups.
                    var registros = q.OrderByDescending(d => d.dt_insert).ToList();

                    // coletar ids relacionados
                    var moradorIds = registros.Where(x => x.destino_morador_id_local.HasValue).Select(x => x.destino_morador_id_local.Value).Distinct().ToList();
                    var moradoresTodos = ctx.Morador.Where(x => moradorIds.Contains(x.id_local)).ToList();
                    // May hold repeated ids, which is harmless because it is only used inside
                    // Contains.
                    var unidadeIdsDeMoradores = moradoresTodos.Select(x => x.unidade_id).ToList();
                    var unidadeIds = registros.Where(d => d.destino_unidade_id.HasValue).Select(d => d.destino_unidade_id.Value).Distinct().ToList();
                    // Fetches units for direct unit destinations and for the units of destination
                    // residents, so the resident branch below can resolve a block and unit name.
                    var unidades = ctx.Unidade.Where(u => unidadeIds.Contains(u.unidade) || unidadeIdsDeMoradores.Contains(u.unidade)).ToList();
                    var blocoIds = unidades.Select(u => u.bloco_id).Distinct().ToList();
                    var blocos = ctx.Bloco.Where(b => blocoIds.Contains(b.bloco)).ToList();
                    var tiposId = registros.Where(d => d.tipo_id.HasValue).Select(d => d.tipo_id.Value).Distinct().ToList();
                    // Only active types are loaded, so a record whose type is inactive or missing
                    // shows "desconhecido".
                    var tipos = ctx.VisitanteTipo.Where(vt => vt.ativo && tiposId.Contains(vt.visitante_tipo)).Select(vt => new { vt.visitante_tipo, vt.nome }).Distinct().ToList();
                    var condIds = registros.Where(d => d.destino_condominio_id.HasValue).Select(d => d.destino_condominio_id.Value).Distinct().ToList();
                    var condominios = ctx.Condominio.Where(c => condIds.Contains(c.condominio)).ToList();

                    // lookups
                    var unidadeLookup = unidades.ToDictionary(u => u.unidade);
                    // ToDictionary throws on a repeated key; that exception is caught below,
                    // logged, and the list keeps its previous contents.
                    var blocoLookup = blocos.ToDictionary(b => b.bloco);
                    var condLookup = condominios.ToDictionary(c => c.condominio);
                    var tipoLookup = tipos.ToDictionary(t => t.visitante_tipo);
                    var moradorLookup = moradoresTodos.ToDictionary(t => t.id_local);

                    // buscar nomes de pessoas (autorizado / finalizado)
                    var pessoaIds = registros
                        .Where(d => d.pessoa_insert.HasValue)
                        .Select(d => d.pessoa_insert.Value)
                        .Concat(
                            registros.Where(d => d.pessoa_finalizacao.HasValue)
                                     .Select(d => d.pessoa_finalizacao.Value)
                        )
                        .Distinct()
                        .ToList();

                    // The Where here does not check pessoa for null; rows without a value are
                    // dropped before building the lookup.
                    var pessoas = ctx.Pessoa
                                     .Where(p => pessoaIds.Contains(p.pessoa.Value))
                                     .ToList();

                    var pessoaLookup = pessoas
                                       .Where(p => p.pessoa.HasValue)
                                       .ToDictionary(
                                           p => p.pessoa.Value,
                                           p => p.nome
                                       );

                    // mapear para exibição
                    var lista = registros.Select(d =>
                    {
                        // Starts from the stored destino_nome; the branches below replace it only
                        // when the related row is found.
                        string destinoNome = d.destino_nome ?? "";
                        string tipoNome = (d.tipo_id.HasValue && tipoLookup.ContainsKey(d.tipo_id.Value)) ? tipoLookup[d.tipo_id.Value].nome : "desconhecido";


                        // Precedence is unit id, then condominium id, then resident. A record with
                        // a unit id that is not found keeps destino_nome and does not fall through
                        // to the other branches. Example: block "A" and unit "101" give "A - 101";
                        // with no block name the result is just "101".
                        if (d.destino_unidade_id.HasValue)
                        {
                            if (unidadeLookup.TryGetValue(d.destino_unidade_id.Value, out var u))
                            {
                                string bloco = null;
                                if (blocoLookup.TryGetValue(u.bloco_id, out var b)) bloco = b.nome;
                                destinoNome = $"{(string.IsNullOrEmpty(bloco)?"":bloco+" - ")}{u.nome}";
                            }
                        }
                        else if (d.destino_condominio_id.HasValue)
                        {
                            // A condominium with a null name keeps the previous destination text.
                            if (condLookup.TryGetValue(d.destino_condominio_id.Value, out var c))
                                destinoNome = c.nome ?? destinoNome;
                        }
                        else if (d.destino_morador_id_local.HasValue && moradorLookup.TryGetValue(d.destino_morador_id_local.Value, out var mr) && unidadeLookup.TryGetValue(mr.unidade_id, out var unidadeMorador))
                        {
                            string bloco = null;
                            if (blocoLookup.TryGetValue(unidadeMorador.bloco_id, out var bloco2)) bloco = bloco2.nome;
                            destinoNome = $"{(string.IsNullOrEmpty(bloco)?"":bloco+" - ")}{unidadeMorador.nome}";
                        }

                        // determinar autorizado: prioriza pessoa_insert, senão autorizado_por
                        string autorizadoDisplay = d.autorizado_por;
                        // The name of pessoa_insert replaces autorizado_por only when that person
                        // was found; otherwise autorizado_por is shown as stored.
                        if (d.pessoa_insert.HasValue)
                        {
                            if (pessoaLookup.TryGetValue(d.pessoa_insert.Value, out var nomePessoa))
                                autorizadoDisplay = nomePessoa;
                        }
                        // Stays null when the record has no closing person or that person was not
                        // found.
                        string finalizadoDisplay = null;
                        if (d.pessoa_finalizacao.HasValue)
                        {
                            if (pessoaLookup.TryGetValue(d.pessoa_finalizacao.Value, out var nomeFechador))
                                finalizadoDisplay = nomeFechador;
                        }

                        var finalizado = d.finalizada;
                        // The member names of this anonymous object are the property names exposed
                        // on each ListView item, so renaming one changes what item bindings can
                        // reach.
                        return new
                        {
                            destinoNome,
                            d.dt_ini,
                            d.dt_fim,
                            autorizado = autorizadoDisplay,
                            finalizado,
                            finalizadoPor = finalizadoDisplay,
                            tipoNome,
                            d.id_local
                        };
                    }).ToList();

                    if (lvDestinos != null)
                        lvDestinos.ItemsSource = lista;

                    // Reflects the filtered result, so an empty "active" filter shows the empty
                    // state even if closed records exist.
                    if (emptyStateDestinos != null)
                        emptyStateDestinos.Visibility = lista.Any() ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // On failure the ListView keeps whatever ItemsSource it had before this call.
                LogManager.AddLogExcecao(null, "Erro ao carregar destinos", ex);
            }
            finally {
                // Runs on success, on error and on the early return, so the loading indicator
                // never stays visible.
                if (gifAguardeDestinos != null)
                    gifAguardeDestinos.Visibility = Visibility.Collapsed;
            } 
        }
        /// <summary>
        /// Menu items are located by their Name among the ContextMenu's direct MenuItem children.
        /// FindResource throws if the "cmAcoes" resource is missing, and this method has no handler
        /// for that.
        /// </summary>
        private void TratarListaNegra()
        {
            cmAcoes = (System.Windows.Controls.ContextMenu)this.FindResource("cmAcoes");
            var addItem = cmAcoes.Items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "BotaoAddListaNegra");
            var removerListaNegra = cmAcoes.Items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "BotaoExcluirListaNegra");

            if (addItem != null && Visitante != null)
            {
                // A blacklisted visitor cannot be added again, so the add item is hidden, and the
                // CorFundo and CorTexto window resources are replaced with fixed colors.
                if (Visitante.visitante_tipo_id == GlobalVariables.VISITANTE_TIPO_LISTA_NEGRA_ID)
                {
                    addItem.Visibility = Visibility.Collapsed;

                    Resources["CorFundo"] = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#232423"));
                    Resources["CorTexto"] = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EEEEEE"));
                }
            }
            // Mirror of the check above: the remove item stays visible only for blacklisted
            // visitors. Neither branch sets an item back to visible, so the result depends on the
            // items' starting visibility.
            if(Visitante != null && removerListaNegra != null)
            {
                if (Visitante.visitante_tipo_id != GlobalVariables.VISITANTE_TIPO_LISTA_NEGRA_ID)
                {
                    removerListaNegra.Visibility = Visibility.Collapsed;
                }
            }

        }

        private void NovoVisitante_Loaded(object sender, RoutedEventArgs e)
        {
            TratarListaNegra();
            
            // Captured after TratarListaNegra so that the menu and color changes made during load
            // are already in place when the original form state is recorded.
            estadoOriginalFormulario = CapturarEstadoFormulario();            
        }
    }
}
