/*
 * Fills WinForms combo boxes with active units, blocks, visitor types or residents read from the
 * database, mapped to ComboValues id/name pairs. Each loader sorts by name with NaturalComparer
 * and may prepend an empty entry with id 0. It then binds the list through DataSource and leaves
 * nothing selected.
 */
using MiveMex.DB;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MiveMex.Support
{
    public class Combo
    {
        public static void CarregarUnidades(int bloco, ref ComboBox comboBox)
        {
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                // ToList runs the query first, so the sort with the custom NaturalComparer happens
                // in memory and not inside the database query.
                List<ComboValues> itens = context.Unidade.Where(x => x.ativo && x.bloco_id == bloco)
                    .Select(x => new ComboValues() { id = x.unidade, nome = x.nome })
                    .ToList()
                    .OrderBy(x => x.nome, new NaturalComparer())
                    .ToList();
                // The empty entry with id 0 lets the user leave the unit unset; it is inserted
                // after sorting so it stays first.
                itens.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.DisplayMember = "nome";
                comboBox.ValueMember = "id";
                comboBox.DataSource = itens;
                // Setting SelectedIndex to -1 after binding clears the selection that assigning
                // DataSource would otherwise make.
                comboBox.SelectedIndex = -1;
            }
        }

        public static void CarregarBlocos(ref ComboBox comboBox)
        {
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                // Leaves out the block identified by GlobalVariables.BLOCO_ADMINCA, along with
                // inactive blocks.
                List<ComboValues> itens = context.Bloco.Where(x => x.ativo && x.bloco != GlobalVariables.BLOCO_ADMINCA)
                    .Select(x => new ComboValues() { id = x.bloco, nome = x.nome })
                    .ToList()
                    .OrderBy(x => x.nome, new NaturalComparer())
                    .ToList();

                itens = itens.Select(x =>
                {
                    // A block with a null or empty name is shown as "Único". The renaming runs
                    // after sorting, so the order is based on the empty name.
                    x.nome = string.IsNullOrEmpty(x.nome) ? "Único" : x.nome;
                    return x;
                }).ToList();

                itens.Insert(0, new ComboValues() { id = 0, nome = "" });

                comboBox.ValueMember = "id";
                comboBox.DisplayMember = "nome";
                comboBox.DataSource = itens;
                comboBox.SelectedIndex = -1;
            }
        }

        public static void CarregarTipoVisitante(ref ComboBox comboBox, bool blankValue = true)
        {
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                List<ComboValues> itens = context.VisitanteTipo.Where(x => x.ativo)
                    .Select(x => new ComboValues() { id = x.visitante_tipo, nome = x.nome })
                    .ToList()
                    .OrderBy(x => x.nome, new NaturalComparer())
                    .ToList();
                // Passing blankValue false binds only the real visitor types, with no id 0 entry.
                if (blankValue)
                {
                    itens.Insert(0, new ComboValues() { id = 0, nome = "" });
                }

                comboBox.ValueMember = "id";
                comboBox.DisplayMember = "nome";
                comboBox.DataSource = itens;
                comboBox.SelectedIndex = -1;
            }
        }

        public static void CarregarMoradores(ref ComboBox comboBox, int unidade, bool blankValue = true)
        {
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                // Only residents linked to a person (pessoa_id_local not null) in the given unit
                // are listed. The value is the resident's id_local, not the person's id, and the
                // display is the person's name.
                List<ComboValues> itens = context.Morador.Where(x => x.ativo && x.pessoa_id_local != null && x.unidade_id == unidade)
                    .Select(x => new ComboValues() { id = x.id_local, nome = x.pessoa.nome })
                    .ToList()
                    .OrderBy(x => x.nome, new NaturalComparer())
                    .ToList();
                if (blankValue)
                {
                    itens.Insert(0, new ComboValues() { id = 0, nome = "" });
                }

                comboBox.ValueMember = "id";
                comboBox.DisplayMember = "nome";
                comboBox.DataSource = itens;
                comboBox.SelectedIndex = -1;
            }
        }
    }

    /// <summary>
    /// The combo loaders bind these properties by the string names "id" and "nome", so renaming
    /// them breaks DisplayMember and ValueMember.
    /// </summary>
    public class ComboValues
    {
        public int id { get; set; }
        public string nome { get; set; }
    }

    /// <summary>
    /// Adds a tipo value to the id/name pair; none of the loaders in this file fill it.
    /// </summary>
    public class ComboValuesTipo : ComboValues
    {
        public int tipo { get; set; }
    }
}
