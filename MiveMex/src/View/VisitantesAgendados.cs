/*
 * Lists access authorizations in a read-only grid, one row per authorization, built from the local
 * database each time Carregar runs. The constructor loads it once. After a double click opens the
 * visitor registration for that row and it is closed, the list is reloaded, so edits show up.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MiveMex.DB;
using MiveMex.DB.Model;

namespace MiveMex.View
{
    /// <summary>
    /// Visitors scheduled by access authorizations that are active and not yet expired, earliest
    /// first. A double click opens the visitor registration filled from the authorization.
    /// </summary>
    public class VisitantesAgendados : Form
    {
        private DataGridView dgvVisitantes;

        public VisitantesAgendados()
        {
            Text = "Visitantes agendados";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(760, 420);
            dgvVisitantes = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            dgvVisitantes.CellDoubleClick += DgvVisitantes_CellDoubleClick;
            Controls.Add(dgvVisitantes);

            Carregar();
        }

        /// <summary>
        /// Reloads the list from the local database.
        /// </summary>
        public void Carregar()
        {
            using (var db = new IntegradorDbContext())
            {
                // The time is taken once, so every row is tested against the same instant. An
                // authorization with a null dt_fim never expires here.
                var agora = DateTime.Now;
                // The first ToList runs the filter and ordering in the database. The projection
                // into an anonymous type runs in memory, and its property names become the grid's
                // column headers.
                dgvVisitantes.DataSource = db.AutorizacaoAcesso
                    .Where(x => x.ativo && (x.dt_fim == null || x.dt_fim >= agora))
                    .OrderBy(x => x.dt_inicio)
                    .ToList()
                    .Select(x => new
                    {
                        x.id_local,
                        Nome = x.nome,
                        Documento = x.documento,
                        Inicio = x.dt_inicio,
                        Fim = x.dt_fim,
                        Observacao = x.observacao
                    })
                    .ToList();
            }
            // id_local is bound only so the double click can find the authorization. It is hidden
            // once the binding has created its column.
            if (dgvVisitantes.Columns.Contains("id_local"))
                dgvVisitantes.Columns["id_local"].Visible = false;
        }

        private void DgvVisitantes_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A negative RowIndex is a header click and is ignored.
            if (e.RowIndex < 0) return;
            // The hidden cell holds the int id_local. The authorization is fetched again, so the
            // registration gets current data rather than the grid's copy.
            int idLocal = (int)dgvVisitantes.Rows[e.RowIndex].Cells["id_local"].Value;
            AutorizacaoAcesso autorizacao;
            using (var db = new IntegradorDbContext())
                autorizacao = db.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == idLocal);
            if (autorizacao != null)
                new CadastroVisitante(autorizacao).ShowDialog(this);
            // The reload runs even when the authorization is no longer found, so a removed one
            // drops out of the list.
            Carregar();
        }
    }
}
