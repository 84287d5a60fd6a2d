/*
 * Fills WPF ComboBox controls with id/name choices and reads the chosen value back out of
 * selection-change arguments. The database loaders each open a short-lived IntegradorDbContext and
 * select active rows, often limited to GlobalVariables.ID_CONDOMINIO. They project those rows into
 * ComboValues, ComboValuesTipo, Tuple or model objects, usually sort them by name, and then
 * prepend a blank entry so it stays first. Every loader sets SelectedValuePath and
 * DisplayMemberPath before ItemsSource, and many then select the lone real entry when the bound
 * list has exactly two items, clearing the selection otherwise. Other lists are fixed in code, and
 * the GetNewSelectedValue helpers expect items shaped like the ones bound here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Utility;
using MiveMex.Support;

namespace Integrador.Utility
{
    /// <summary>
    /// Holds only static methods and no fields, so each call is independent; dependent lists such
    /// as units of a block or outputs of a receiver are loaded by calling the matching loader again
    /// with the parent's id.
    /// </summary>
    public class Combo
    {
        /// <summary>
        /// Returns Item2 of the first item added in a selection change, or default(T2) when
        /// AddedItems is empty, as happens when a selection is cleared. In the Tuple lists bound
        /// here Item1 is the SelectedValuePath and Item2 the display text, so with the
        /// Tuple&lt;string, string&gt; items from CarregarGenero this yields "Masculino", not "M".
        /// </summary>
        public static T2 GetNewSelectedValue<T1,T2>(IList AddedItems)
        {
            if (AddedItems.Count > 0)
            {
                // The cast uses as, so T1 and T2 must match the bound tuple's type arguments
                // exactly; for CarregarAcionaOutroRele that is Tuple<int?, string>, not Tuple<int,
                // string>.
                Tuple<T1, T2> x = AddedItems[0] as Tuple<T1, T2>;
                return x.Item2;
            }
            return default(T2);
        }
        /// <summary>
        /// Counterpart for ComboValues lists: returns the id of the first added item, or 0 when
        /// nothing was added. Blank rows also carry id 0, so callers get the same 0 for a cleared
        /// selection and for the blank row.
        /// </summary>
        public static int GetNewSelectedValue(IList AddedItems)
        {
            if (AddedItems.Count > 0)
            {
                ComboValues x = AddedItems[0] as ComboValues;
                return x.id;
            }
            return 0;
        }

        /// <summary>
        /// Loads the visitor types of the current condominium that the logged user's level may use,
        /// narrowed to an area when areaId is given. selecionado keeps an already saved type
        /// visible, autorizacao adds a pseudo entry, blankValue adds the empty row, and the
        /// visitor-type blacklist id is removed at the end whatever the other arguments say.
        /// </summary>
        public static void CarregarTipoVisitante(ref ComboBox comboBox, bool blankValue = true, bool autorizacao = false, int? selecionado = null, int? areaId = null)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                // nivel is null when nobody is logged in, because PessoaLogada is null; the filter
                // below then lets every profile through.
                var nivel = GlobalVariables.PessoaLogada?.nivel;

                // The whole table is loaded into memory, and the profile and area tests below
                // split strings on these objects.
                var list = idb.VisitanteTipo.ToList();
                // A type passes when it is active, belongs to GlobalVariables.ID_CONDOMINIO, and
                // its perfil is null, empty, or a comma list containing the user's level; e.g.
                // perfil "1,3" admits levels 1 and 3 but not 2. Tokens are parsed only when nivel
                // is set and perfil is non-empty, and a non-numeric token makes int.Parse throw
                // FormatException for the whole load.
                var tiposDisponiveis = list.Where(x => x.ativo && (x.perfil == null || x.perfil == "" || nivel == null || x.perfil.Split(',').Select(y => int.Parse(y)).ToArray().Contains(nivel.Value)) && x.condominio_id == GlobalVariables.ID_CONDOMINIO).ToList();

                // Re-adds the saved type from the full list when the filters dropped it (inactive,
                // other profile or other condominium), so an existing record still shows its
                // value. With selecionado null no id equals it and nothing is added, and a type
                // already present is not added twice.
                if (!tiposDisponiveis.Any(x => x.visitante_tipo == selecionado))
                {
                    tiposDisponiveis.AddRange(list.Where(x => x.visitante_tipo == selecionado).ToList());
                }

                // The area test compares whole tokens as strings: areas "2,10" with areaId 1 gives
                // the tokens "2" and "10", neither equals "1", so there is no partial match. Types
                // whose areas is null are excluded whenever areaId is set.
                var itens = tiposDisponiveis.Where(x => (areaId == null || (x.areas != null && (x.areas.Split(',').ToList().Contains(areaId.ToString()))))).Select(x => new ComboValues()
                {
                    id = x.visitante_tipo,
                    nome = x.nome
                }).ToList();

                // When no type is tied to the requested area, the code falls back to all available
                // types instead of an empty list. With areaId null the area test already kept
                // everything, so this branch is skipped.
                if (!(itens.Any()) && areaId != null)
                {
                    itens = tiposDisponiveis.Select(x => new ComboValues()
                    {
                        id = x.visitante_tipo,
                        nome = x.nome
                    }).ToList();
                }

                // The authorization entry is added before sorting, so it lands among the real
                // types in name order.
                if (autorizacao)
                {
                    itens.Add(new ComboValues()
                    {
                        id = GlobalVariables.TIPO_AUTORIZACAO,
                        nome = "Autorização"
                    });
                }
                // Sorting comes before the blank insert so the blank row stays at index 0.
                itens = itens.OrderBy(x => x.nome, new NaturalComparer()).ToList();

                // Removing the blacklist id after the saved-type step keeps it hidden even when
                // selecionado points to it.
                itens = itens.Where(x => x.id != GlobalVariables.VISITANTE_TIPO_LISTA_NEGRA_ID).ToList();

                // The blank row's id 0 is the same value GetNewSelectedValue returns when nothing
                // is selected.
                if (blankValue)
                    itens.Insert(0, new ComboValues() { id = 0, nome = "" });

                // SelectedValue then yields the ComboValues id, while the text shown is nome.
                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = itens;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    // With the blank row present, a count of 2 means exactly one real type, which
                    // gets selected. With blankValue false, two real types also land here, and the
                    // first with a nonzero id (the earlier one by name) is selected. Any other
                    // count clears the selection.
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Lists the units of block bloco; unidadeId lets an already assigned unit stay listable
        /// even when it is inactive.
        /// </summary>
        public static void CarregarUnidades(int bloco, ref ComboBox comboBox, int? unidadeId = null)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                // ToList comes before OrderBy, so the NaturalComparer ordering runs in memory on
                // the fetched rows.
                var list = idb.Unidade.Where(x => (x.ativo || x.unidade == unidadeId) && x.bloco_id == bloco ).Select(x => new ComboValues() { id = x.unidade, nome = x.nome }).ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                // The blank row is always added here, so the two-item check below means exactly
                // one real unit.
                list.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    // A block with a single unit gets it selected automatically; with zero or
                    // several units nothing is selected.
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Lists the blocks of the given condominium that are active or equal to blocoId; the items
        /// are ComboValuesTipo, so each block carries its tipo.
        /// </summary>
        public static void CarregarBlocos(ref ComboBox comboBox, int condominioId, int? blocoId = null)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.Bloco.Where(x => (x.ativo || x.bloco == blocoId) && x.condominio_id == condominioId)
                    .Select(x => new ComboValuesTipo() { id = x.bloco, nome = x.nome, tipo = x.tipo })
                    .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                // Renaming runs after sorting, so a block with an empty name sorts by "" ahead of
                // the named blocks yet is shown as "Único".
                list = list.Select(x =>
                {
                    x.nome = string.IsNullOrEmpty(x.nome) ? "Único" : x.nome;
                    x.tipo = x.tipo;
                    return x;
                }).ToList();

                // The blank row has tipo 0, so it never matches the tipo check below.
                list.Insert(0, new ComboValuesTipo() { id = 0, nome = "", tipo = 0 });

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValuesTipo>().Count() == 2)
                {
                    // Unlike the other loaders, the single block is chosen by tipo == 1 rather
                    // than by a nonzero id; if that block has another tipo, FirstOrDefault gives
                    // null and nothing ends up selected.
                    ComboValuesTipo item = comboBox.Items.OfType<ComboValuesTipo>().FirstOrDefault(x => x.tipo == 1);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Lists only the resident types that at least one active resident of the current
        /// condominium uses, found by joining residents to MoradorTipo on morador_tipo_id.
        /// </summary>
        public static void CarregarMoradorTipo(ref ComboBox comboBox)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                // WhereCondominioId receives ID_CONDOMINIO and COND_PAI, and Distinct collapses
                // one row per resident into one row per type; e.g. ten residents of the same type
                // give a single entry.
                var list = idb.Morador.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                    .Join(idb.MoradorTipo,
                    morador => morador.morador_tipo_id,
                    moradorTipo => moradorTipo.morador_tipo,
                    (morador, moradorTipo) => new { morador, moradorTipo })
                    .Where(x=>x.morador.ativo)
                    .Select(x => new ComboValues() { id= x.moradorTipo.morador_tipo, nome = x.moradorTipo.nome})
                    .Distinct().ToList();

                // The blank row goes to index 0, and the list is bound in the order the query
                // returned, without a name sort.
                list.Insert(0, new ComboValues() { id = 0, nome = "" });

                var a = list.OrderBy(x => x.id);

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Loads the active groups that are not visitor groups, excluding the blacklist group. The
        /// query has no condominium filter, and no single-item selection step follows the binding.
        /// </summary>
        public static void CarregarMoradorGrupo(ref ComboBox comboBox)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.Grupo.Where(x => x.ativo && !x.visitante && x.grupo != GlobalVariables.GRUPO_LISTA_NEGRA_ID)
                    .Select(x => new ComboValues() { id = x.grupo, nome = x.nome })
                    .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                list.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

            }
        }

        /// <summary>
        /// Builds the same list of active modules of the current condominium as the parameterless
        /// CarregarModulos, always with a blank row.
        /// </summary>
        public static void CarregarTipoDispositivo(ref ComboBox comboBox)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.Modulo.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO)
                    .Select(x => new ComboValues() { id = x.modulo, nome = x.nome })
                    .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                list.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        public static void CarregarModulos(ref ComboBox comboBox)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.Modulo.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO)
                    .Select(x => new ComboValues() { id = x.modulo, nome = x.nome })
                    .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                list.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Lists the active receivers of one module. Passing 0, the blank row's id, matches only
        /// receivers whose modulo_id is 0, so normally just the blank row is bound.
        /// </summary>
        public static void CarregarReceptores(ref ComboBox comboBox, int moduloId)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.Receptor.Where(x => x.ativo && x.modulo_id == moduloId)
                    .Select(x => new ComboValues() { id = x.receptor, nome = x.nome })
                    .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                list.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Lists the active outputs of one receiver, following the same pattern as
        /// CarregarReceptores one level down.
        /// </summary>
        public static void CarregarReceptorSaidas(ref ComboBox comboBox, int receptorId)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.ReceptorSaida.Where(x => x.ativo && x.receptor_id == receptorId)
                    .Select(x => new ComboValues() { id = x.receptor_saida, nome = x.nome })
                    .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                list.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Binds states as Estado objects, with sigla as both value and display text. A blank
        /// Estado("", "") goes first, so SelectedValue "" means no state. Rows keep the order the
        /// query returns, and the selection is not reset here.
        /// </summary>
        public static void CarregarComboEstados(ref ComboBox comboBox)
        {
           List<Estado> listaEstados = new List<Estado>();
            listaEstados.Add(new Estado("", ""));
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // ToList runs inside the using, so every row is loaded before the context is
                // disposed.
                listaEstados.AddRange(db.Estado.ToList());
            }
            comboBox.DisplayMemberPath = "sigla";
            comboBox.SelectedValuePath = "sigla";          
            comboBox.ItemsSource = listaEstados;
        }

        /// <summary>
        /// Binds countries as Pais objects, with the pais property as value and nome as display
        /// text. The blank Pais("", "") is added first, then the rows sorted by nome with the
        /// default string comparer rather than NaturalComparer.
        /// </summary>
        public static void carregarComboPaises(ref ComboBox comboBox)
        {
            List<Pais> paises = new List<Pais>();
            paises.Add(new Pais("",""));
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                paises.AddRange(db.Pais.ToList().OrderBy(x => x.nome));
            }
            comboBox.DisplayMemberPath = "nome";
            comboBox.SelectedValuePath = "pais";
            comboBox.ItemsSource = paises;
            comboBox.SelectedIndex = -1;
        }

        public static void CarregarMoradores(ref ComboBox comboBox, int unidade, bool cadastraCAVeiculo, bool cadastraCAMorador, bool blankValue = true, bool todos = false)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                if (cadastraCAVeiculo == true && cadastraCAMorador == true)
                {
                    var list = idb.Morador.Where(x => x.ativo && (todos || x.pessoa_id_local != null) && x.unidade_id == unidade)
                        .Select(x => new ComboValues()
                        {
                            id = x.id_local,
                            nome = x.pessoa_id_local != null ? x.pessoa.nome : x.veiculo.marca.nome + " - " + x.veiculo.modelo.nome + " - " + x.veiculo.cor.nome + " - " + x.veiculo.placa
                        })
                        .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                    if (blankValue)
                        list.Insert(0, new ComboValues() { id = 0, nome = "" });

                    comboBox.SelectedValuePath = "id";
                    comboBox.DisplayMemberPath = "nome";
                    comboBox.ItemsSource = list;
                }
                else if (cadastraCAMorador == true)
                {
                    var list = idb.Morador.Where(x => x.ativo && (todos || x.pessoa_id_local != null) && x.unidade_id == unidade && x.pessoa_id_local != null)
                    .Select(x => new ComboValues()
                    {
                        id = x.id_local,
                        nome = x.pessoa_id_local != null ? x.pessoa.nome : x.veiculo.marca.nome + " - " + x.veiculo.modelo.nome + " - " + x.veiculo.cor.nome + " - " + x.veiculo.placa
                    })
                        .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                    if (blankValue)
                        list.Insert(0, new ComboValues() { id = 0, nome = "" });

                    comboBox.SelectedValuePath = "id";
                    comboBox.DisplayMemberPath = "nome";
                    comboBox.ItemsSource = list;
                }
                else
                {
                    var list = idb.Morador.Where(x => x.ativo && (todos || x.pessoa_id_local != null) && x.unidade_id == unidade && x.veiculo_id_local != null)
                        .Select(x => new ComboValues()
                        {
                            id = x.id_local,
                            nome = x.pessoa_id_local != null ? x.pessoa.nome : x.veiculo.marca.nome + " - " + x.veiculo.modelo.nome + " - " + x.veiculo.cor.nome + " - " + x.veiculo.placa
                        })
                        .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                    if (blankValue)
                        list.Insert(0, new ComboValues() { id = 0, nome = "" });

                    comboBox.SelectedValuePath = "id";
                    comboBox.DisplayMemberPath = "nome";
                    comboBox.ItemsSource = list;
                }



                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    // Runs after whichever branch bound the list.
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Binds a fixed finger list. The value Item1 runs from 1 (Mindinho Esquerdo) to 10
        /// (Mindinho Direito), while the display order starts with the thumbs, so list index and
        /// value differ. SelectedIndex -1 leaves nothing selected, with or without the blank row.
        /// </summary>
        public static void CarregarDedos(ref ComboBox comboBox, bool blankValue = true)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = new List<Tuple<int, string>>()
                {
                    new Tuple<int, string>(6, "Polegar Direito"),
                    new Tuple<int, string>(5, "Polegar Esquerdo"),
                    new Tuple<int, string>(7, "Indicador Direito"),
                    new Tuple<int, string>(4, "Indicador Esquerdo"),
                    new Tuple<int, string>(8, "Médio Direito"),
                    new Tuple<int, string>(3, "Médio Esquerdo"),
                    new Tuple<int, string>(9, "Anelar Direito"),
                    new Tuple<int, string>(2, "Anelar Esquerdo"),
                    new Tuple<int, string>(10, "Mindinho Direito"),
                    new Tuple<int, string>(1, "Mindinho Esquerdo"),
                };

                // The blank finger row has value 0.
                if (blankValue)
                    list.Insert(0, new Tuple<int, string>(0, ""));

                comboBox.SelectedValuePath = "Item1";
                comboBox.DisplayMemberPath = "Item2";
                comboBox.ItemsSource = list;
                comboBox.SelectedIndex = -1;
            }
        }

        public static void CarregarGenero(ref ComboBox comboBox, bool blankValue = true)
        {
            var list = new List<Tuple<string, string>>()
                {
                    new Tuple<string, string>("M", "Masculino"),
                    new Tuple<string, string>("F", "Feminino"),
                    new Tuple<string, string>("I", "Outros")
                };

            if (blankValue)
                list.Insert(0, new Tuple<string, string>(null, ""));

            comboBox.SelectedValuePath = "Item1";
            comboBox.DisplayMemberPath = "Item2";
            comboBox.ItemsSource = list;
            comboBox.SelectedIndex = -1;
        }  

        /// <summary>
        /// Manufacturers get neither a blank row nor a sort, so the two-item check below fires with
        /// exactly two manufacturers and selects the first one with a nonzero id.
        /// </summary>
        public static void CarregarModuloFabricante(ref ComboBox comboBox)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.moduloFabricante.Select(moduloFab => new ComboValues { id = moduloFab.modulo_fabricante, nome = moduloFab.nome }).ToList();
                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Lists the module types of one manufacturer, unsorted and without a blank row; the same
        /// two-item rule as for manufacturers applies.
        /// </summary>
        public static void CarregarModuloTipo(ref ComboBox comboBox, int fabricante)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.ModuloTipo.Where(moduloTipo => moduloTipo.fabricante == fabricante).Select
                    (moduloTipo => new ComboValues
                    {
                        id = moduloTipo.modulo_tipo,
                        nome = moduloTipo.nome
                    }).ToList();
                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Lists the models of one module type. Each entry's value is modelo_id, read through
        /// .Value of that nullable column. There is no blank row or sort.
        /// </summary>
        public static void CarregarModuloModelo(ref ComboBox comboBox, int? moduloTipo = null)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.ModuloModelo.Where(moduloModelo => moduloModelo.modulo_tipo == moduloTipo).Select
                    (moduloModelo => new ComboValues
                    {
                        id = moduloModelo.modelo_id.Value,
                        nome = moduloModelo.nome
                    }).ToList();
                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Uses the output direction codes A, E and S as values; the blank row's value is null and
        /// nothing is preselected.
        /// </summary>
        public static void CarregarDirecaoSaida(ref ComboBox comboBox, bool blankValue = true)
        {
            var list = new List<Tuple<string, string>>()
                {
                    new Tuple<string, string>("A", "Ambos"),
                    new Tuple<string, string>("E", "Entrada"),
                    new Tuple<string, string>("S", "Saída")
                };

            if (blankValue)
                list.Insert(0, new Tuple<string, string>(null, ""));

            comboBox.SelectedValuePath = "Item1";
            comboBox.DisplayMemberPath = "Item2";
            comboBox.ItemsSource = list;
            comboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// The active outputs of the condominium's modules that an output can also trigger, named
        /// "module - output"; the blank entry (null) links none.
        /// </summary>
        public static void CarregarAcionaOutroRele(ref ComboBox comboBox, bool blankValue = true)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                // Filtering and the projection to output id, module name and output name run in
                // the query. After ToList, the "module - output" text is built and sorted in
                // memory; e.g. module "M1" with output "S2" becomes "M1 - S2". Both the output and
                // its module must be active.
                var list = idb.ReceptorSaida.Where(x => x.ativo && x.receptor.modulo.ativo && x.receptor.modulo.condominio_id == GlobalVariables.ID_CONDOMINIO)
                    .Select(x => new { x.receptor_saida, modulo = x.receptor.modulo.nome, x.nome })
                    .ToList()
                    .Select(x => new Tuple<int?, string>(x.receptor_saida, x.modulo + " - " + x.nome))
                    .OrderBy(x => x.Item2, new NaturalComparer()).ToList();

                // Item1 is int?, so the blank row can carry null and means that no other output is
                // linked.
                if (blankValue)
                    list.Insert(0, new Tuple<int?, string>(null, ""));

                comboBox.SelectedValuePath = "Item1";
                comboBox.DisplayMemberPath = "Item2";
                comboBox.ItemsSource = list;
                comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Binds a fixed list of release statuses with ids 1, 2 and 4; the blank row has id 0 and
        /// nothing is preselected.
        /// </summary>
        public static void CarregarLiberacaoStatus(ref ComboBox comboBox, bool blankValue = true)
        {
            var list = new List<ComboValues>()
                {
                    new ComboValues() {id = 1, nome = "Aguardando"},
                    new ComboValues() {id = 2, nome = "Liberado"},
                    new ComboValues() {id = 4, nome = "Cancelado"}
                };

            if (blankValue)
                list.Insert(0, new ComboValues() { id = 0, nome = "" });

            comboBox.SelectedValuePath = "id";
            comboBox.DisplayMemberPath = "nome";
            comboBox.ItemsSource = list;
            comboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Same list as the parameterless overload. The blank entry is added only when blankValue
        /// is true.
        /// </summary>
        public static void CarregarModulos(ref ComboBox comboBox, bool blankValue = true)
        {
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var list = idb.Modulo.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO)
                    .Select(x => new ComboValues() { id = x.modulo, nome = x.nome })
                    .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                // Without the blank row and with exactly two modules, the check below selects the
                // first one in name order, since both have nonzero ids.
                if (blankValue)
                    list.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.SelectedValuePath = "id";
                comboBox.DisplayMemberPath = "nome";
                comboBox.ItemsSource = list;

                // Seleciona o único item da lista diferente de "", caso exista
                if (comboBox.Items.OfType<ComboValues>().Count() == 2)
                {
                    ComboValues item = comboBox.Items.OfType<ComboValues>().FirstOrDefault(x => x.id != 0);
                    comboBox.SelectedItem = item;
                }
                else comboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Binds receiver type codes in the order written, which is alphabetical by code; the blank
        /// row's value is null and nothing is preselected.
        /// </summary>
        public static void CarregarTipoDeReceptor(ref ComboBox comboBox, bool blankValue = true)
        {
            var list = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>("BIO", "Biométrico"),
                new Tuple<string, string>("CAM", "Câmera"),
                new Tuple<string, string>("CTW", "Receptor CT/CTW"),
                new Tuple<string, string>("FC", "Facial"),
                new Tuple<string, string>("QR", "QR Code"),
                new Tuple<string, string>("STR", "Setor"),
                new Tuple<string, string>("TA", "Receptor TA"),
                new Tuple<string, string>("TP", "Receptor TP"),
                new Tuple<string, string>("TX", "Receptor TX")
            };

            if (blankValue)
                list.Insert(0, new Tuple<string, string>(null, ""));

            comboBox.SelectedValuePath = "Item1";
            comboBox.DisplayMemberPath = "Item2";
            comboBox.ItemsSource = list;
            comboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Lists the related condominiums that are active and not hidden, with the condominium id
        /// as value and nome_curto as display text.
        /// </summary>
        public static void CarregarComboCondominio(ref ComboBox comboBox, bool blankValue = true)
        {           
            using (IntegradorDbContext idb = new IntegradorDbContext())
            {
                var listCond = idb.CondominioRelacionado.Where(x => x.ativo && !x.oculto)
                    .Select(x => new ComboValues() { id = x.condominio, nome = x.nome_curto })
                    .ToList().OrderBy(x => x.nome, new NaturalComparer()).ToList();

                if (blankValue)
                    listCond.Insert(0, new ComboValues() { id = 0, nome = "" });

                // A C# lambda cannot capture a ref parameter, so the combo is copied to a local
                // first.
                ComboBox cb = comboBox;
                // The query runs on the calling thread, then Dispatcher.Invoke sets the bindings
                // synchronously on the combo's own thread, so this loader can be called away from
                // the UI thread. No selection step follows.
                cb.Dispatcher.Invoke(() =>
                {
                    cb.SelectedValuePath = "id";
                    cb.DisplayMemberPath = "nome";
                    cb.ItemsSource = listCond;
                });
            }
        }
    }
}
