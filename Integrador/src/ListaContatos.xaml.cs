/*
 * Shows the active residents of one unit with their phones, and lets the user filter them, reorder
 * them, pick one, dial a number and edit the unit's note. The constructor calls CarregarDados,
 * which loads rows through BuscarContatos. If any row has no contact order, it first numbers those
 * residents in the database with ArrumarOrdenaçãoNulos and then reloads. The loaded rows are
 * cached in listaMoradorRow, and the search box filters that cache. The up and down buttons save
 * swapped order numbers and then call CarregarDados again, and picking a resident raises
 * AtribuiContato with the name.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Integrador
{
    /// <summary>
    /// Interaction logic for ListaContatos.xaml
    /// </summary>
    public partial class ListaContatos : Window
    {
        /// <summary>
        /// Raised by atribuiNomeAutorizou with the chosen resident's name, just before
        /// JanelaContatos is closed.
        /// </summary>
        public event AtribuiContato AtribuiContato;
        /// <summary>
        /// Unit filter for every query in the window; the search box also checks it before
        /// reloading.
        /// </summary>
        public int? unidadeId;
        /// <summary>
        /// Cache of the last loaded rows that the search filters; CarregarDados clears and refills
        /// this same instance instead of replacing it.
        /// </summary>
        public List<MoradorRow> listaMoradorRow = new List<MoradorRow>();

        public ListaContatos(int? UnidadeId = null)
        {
            InitializeComponent();

            this.CloseButton.Click += (s, e) => this.Close();
            unidadeId = UnidadeId;
            // Loads the data before focusing the search box, so the list is already filled when
            // typing starts.
            CarregarDados(UnidadeId);
            tbPesquisar.Focus();
        }
        private void ArrumarOrdenaçãoNulos()
        {
            //ordena olhando pelo nome
            //varre de um a um os registros com a propriedade Ordem null,
            // dá +1 pra cada um deles até chegar ao fim da lista

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // Sorting by name means residents with no order get numbers in alphabetical order.
                var listaNaoClassificada = dbContext.Morador
                            .Join(dbContext.Pessoa, mor => mor.pessoa_id, pes => pes.pessoa, (mor, pes) => new { mor, pes })
                            .Where(x => x.mor.unidade_id == unidadeId && x.mor.ativo)
                            .OrderBy(x => x.pes.nome)
                            .Select(x => new { mor = x.mor, pes = x.pes })
                            .ToList();

                if (listaNaoClassificada.Count() == 0)
                    return;

                var nrOrdenacao = 0;
                // Numbering continues after the highest existing order: with orders 0, 1 and 4 and
                // unnumbered residents Ana and Bia, Ana gets 5 and Bia gets 6. If no resident has
                // an order, numbering starts at 0.
                if (listaNaoClassificada.Any(x => x.mor.ordem_telefone != null))
                {
                    nrOrdenacao = listaNaoClassificada.Where(x => x.mor.ordem_telefone != null).Max(x => x.mor.ordem_telefone.Value) + 1;
                }

                // The items are entities tracked by dbContext, so the assignments below are
                // written by SaveChanges.
                foreach (var item in listaNaoClassificada)
                {
                    if (item.mor.ordem_telefone == null)
                    {
                        item.mor.ordem_telefone = nrOrdenacao;
                        nrOrdenacao++;
                    }
                }

                dbContext.SaveChanges();
            }
        }
        /// <summary>
        /// The unit's active residents with a person, in their contact order.
        /// </summary>
        private List<MoradorRow> BuscarContatos()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // The join is an inner join, so a resident with no matching Pessoa row is left
                // out. The first ToList brings the rows into memory so that the MoradorRow
                // mapping, including the ?? defaults, runs in C#.
                return dbContext.Morador
                    .Join(dbContext.Pessoa, mor => mor.pessoa_id, pes => pes.pessoa, (mor, pes) => new { mor, pes })
                    .Where(x => x.mor.unidade_id == unidadeId && x.mor.ativo)
                    .OrderBy(x => x.mor.ordem_telefone).ThenBy(x => x.pes.nome)
                    .Select(x => new
                    {
                        x.pes.nome,
                        tipo = x.mor.morador_tipo.nome,
                        unidade = x.mor.unidade.nome,
                        obs = x.mor.unidade.observacao,
                        x.pes.telefone1,
                        x.pes.telefone2,
                        x.mor.ordem_telefone
                    })
                    .ToList()
                    .Select(x => new MoradorRow
                    {
                        Nome = x.nome,
                        NomeTipo = x.tipo,
                        UnidadeNome = x.unidade,
                        UnidadeObs = x.obs,
                        Telefone1 = x.telefone1 ?? "",
                        Telefone2 = x.telefone2 ?? "",
                        Ordem = x.ordem_telefone
                    })
                    .ToList();
            }
        }
        /// <summary>
        /// Empty body; CarregarDados still calls it after every load.
        /// </summary>
        private void ArrumarBotoes()
        {
        }
        private void CarregarDados(int? unidadeId = null)
        {
            // This context is used only when the unit has no residents.
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // This local variable hides the field of the same name; the field is refilled from
                // it further down.
                var listaMoradorRow = BuscarContatos();

                if ((listaMoradorRow.Any(x => x.Ordem == null))) //tem que ser feita enquanto houver registros com a propriedade ordem = null
                {
                    // A single call numbers every null order, so one reload is enough to get
                    // complete orders.
                    ArrumarOrdenaçãoNulos();
                    listaMoradorRow = BuscarContatos();
                }

                if (listaMoradorRow == null || !listaMoradorRow.Any()) //caso a unidade não tiver nenhum morador, tenta pegar os contatos da unidade
                {
                    // With no residents, the title and note come straight from the Unidade row.
                    var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == unidadeId);

                    this.contatosTitulo.Text = "Contatos da unidade " + unidade.nome;
                    this.tbObservacao.Text = unidade.observacao;
                }
                else
                {
                    // All rows belong to the same unit, so the first row supplies the title and
                    // note.
                    this.contatosTitulo.Text = "Contatos da unidade " + listaMoradorRow.FirstOrDefault().UnidadeNome;
                    this.tbObservacao.Text = listaMoradorRow.FirstOrDefault().UnidadeObs;
                }

                this.listaMoradorRow.Clear();
                this.listaMoradorRow.AddRange(listaMoradorRow);
                // The list binds to the local list, which holds the same rows as the refilled
                // field.
                lvContatos.ItemsSource = listaMoradorRow;

                ArrumarBotoes();

                //ajusta o tamanho da janela de acordo com a quantidade de registros da lista
                if (listaMoradorRow.Count() <= 10 && listaMoradorRow.Count() > 5)
                    JanelaContatos.Height = 400 + (listaMoradorRow.Count() - 4) * 43;
                else if (listaMoradorRow.Count() > 5)
                    JanelaContatos.Height = 594;

                //estado vazio
                if(listaMoradorRow.Count() == 0)
                {
                    // Only ever made visible here; nothing in this method hides it again.
                    emptyState.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Handles two sender shapes: a Button whose Content is a TextBlock with the row as its
        /// DataContext, or a ListViewItem whose Content is the row itself.
        /// </summary>
        public void atribuiNomeAutorizou(object sender)
        {
            MoradorRow mr;

            if (sender is Button)
                mr = ((TextBlock)((Button)sender).Content).DataContext as MoradorRow;
            else
                mr = ((ListViewItem)sender).Content as MoradorRow;

            AtribuiContato?.Invoke(mr.Nome);
            JanelaContatos.Close();
        }
        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            atribuiNomeAutorizou(sender);
        }

        /// <summary>
        /// Matches the name case-insensitively. Phones are compared after removing spaces, '+' and
        /// '-': "+55 11 9999-0000" becomes "551199990000", so typing "99990000" matches. The typed
        /// text is only lowercased, so a query that contains '-' never matches a phone. Clearing
        /// the box reloads from the database only when a unit is set.
        /// </summary>
        private void tbPesquisar_KeyUp(object sender, KeyEventArgs e)
        {
            var lista = listaMoradorRow;

            if (!string.IsNullOrEmpty(tbPesquisar.Text))
            {
                lista = lista.Where(x =>
                            x.Nome.ToLower().Contains(tbPesquisar.Text.ToLower())
                            ||
                            x.Telefone1.ToLower().Replace(" ", "").Replace("+", "-").Replace("-", "").Contains(tbPesquisar.Text.ToLower())
                            ||
                            x.Telefone2.ToLower().Replace(" ", "").Replace("+", "-").Replace("-", "").Contains(tbPesquisar.Text.ToLower())
                            ).ToList();

                lvContatos.ItemsSource = lista;
            }
            else
            {
                if (unidadeId != null)
                    CarregarDados(unidadeId);
            }
        }

        /// <summary>
        /// Moves a row up by swapping order numbers with the row above: residents at N drop to N-1
        /// and those at N-1 rise to N. For example, A=2 and B=1 become A=1 and B=2. Matching is
        /// done by number, not by row, so every resident sharing a value moves with it. Tracing the
        /// code, a row at 0 goes to -1 when nobody holds -1.
        /// </summary>
        private void btSubir_Click(object sender, RoutedEventArgs e)
        {
            MoradorRow mr = ((TextBlock)((Button)sender).Content).DataContext as MoradorRow;

            if (mr.Ordem != null)
            {
                int ordemPresente = (int)mr.Ordem;

                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    var items = dbContext.Morador.Where(x => x.unidade_id == this.unidadeId
                                                            && x.ativo
                                                            && x.ordem_telefone != null);

                    int? ordemAnterior;

                    foreach (Morador item in items.ToList())
                    {
                        ordemAnterior = item.ordem_telefone;

                        if (ordemAnterior != null && ordemAnterior == ordemPresente)
                        {
                            item.ordem_telefone = item.ordem_telefone - 1;
                        }
                        else if (ordemAnterior != null && ordemAnterior == ordemPresente - 1)
                        {
                            item.ordem_telefone = item.ordem_telefone + 1;
                        }
                        else
                            continue;

                        // Only residents whose order changed get a new timestamp and are marked as
                        // not synchronized; the others are skipped by the continue.
                        item.dt_update = DateTime.Now;
                        item.sincronizado = false;
                    }

                    dbContext.SaveChanges();
                }

                // Reloads so that the list shows the new order.
                CarregarDados(unidadeId);
            }
        }

        /// <summary>
        /// Mirror of btSubir_Click: residents at N rise to N+1 and those at N+1 drop to N, so A=1
        /// and B=2 become A=2 and B=1.
        /// </summary>
        private void btDescer_Click(object sender, RoutedEventArgs e)
        {
            MoradorRow mr = ((TextBlock)((Button)sender).Content).DataContext as MoradorRow;

            if (mr.Ordem != null)
            {
                int ordemPresente = (int)mr.Ordem;

                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    var items = dbContext.Morador.Where(x => x.unidade_id == this.unidadeId
                                                            && x.ativo
                                                            && x.ordem_telefone != null);

                    int? ordemAnterior;

                    foreach (Morador item in items.ToList())
                    {
                        ordemAnterior = item.ordem_telefone;

                        if (ordemAnterior != null && ordemAnterior == ordemPresente)
                        {
                            item.ordem_telefone = item.ordem_telefone + 1;
                        }
                        else if (ordemAnterior != null && ordemAnterior == ordemPresente + 1)
                        {
                            item.ordem_telefone = item.ordem_telefone - 1;
                        }
                        else
                            continue;

                        item.dt_update = DateTime.Now;
                        item.sincronizado = false;
                    }

                    dbContext.SaveChanges();
                }

                CarregarDados(unidadeId);
            }
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                var numeroTelefone = ((TextBlock)sender).Text;
                // Starts a "tel:" URI with the shown text, leaving it to the system's registered
                // handler for that scheme.
                Process.Start("tel:" + numeroTelefone);
            }
        }
       
        private void ListView_Drop(object sender, System.Windows.DragEventArgs e)
        {

        }

        /// <summary>
        /// Saves the edited note and marks the unit as not synchronized. Because the method is
        /// async void, the 5-second wait before hiding the success message does not block the UI.
        /// The using block contains the await, so the context stays open until the message is
        /// hidden.
        /// </summary>
        private async void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == unidadeId);
                unidade.observacao = tbObservacao.Text;
                unidade.sincronizado = false;
                unidade.dt_update = DateTime.Now;

                dbContext.SaveChanges();

                this.tbSucesso.Visibility = Visibility.Visible;

                await Task.Delay(5000);

                this.tbSucesso.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// One row bound to the contacts list. VisibilitySubir and VisibilityDescer are never set
        /// in this window, so they keep the default value Visible.
        /// </summary>
        public class MoradorRow
        {
            public string Nome { get; set; }
            public string NomeTipo { get; set; }
            public string UnidadeNome { get; set; }
            public string UnidadeObs { get; set; }
            public string Telefone1 { get; set; }
            public string Telefone2 { get; set; }
            public int? Ordem { get; set; }
            public Visibility VisibilitySubir { get; set; }
            public Visibility VisibilityDescer { get; set; }
        }
    }
}
