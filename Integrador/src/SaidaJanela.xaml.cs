/*
 * A WPF window that creates or edits one ReceptorSaida output record. The constructor looks up the
 * record for saidaId into the receptorSaida field, fills both combo boxes and then calls
 * CarregarSaida to copy the stored values into the form controls. BtSalvar_Click checks the form,
 * copies the controls back onto an entity and inserts or updates it. Each database step opens its
 * own short-lived IntegradorDbContext. The receptorSaida field links loading and saving: null
 * means the save inserts a new output under receptorId.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Integrador
{
    public partial class SaidaJanela : Window
    {
        /// <summary>
        /// Holds the loaded output, or null when none was found or no saidaId was given. On save it
        /// is replaced by the instance read in the saving context.
        /// </summary>
        private ReceptorSaida receptorSaida;
        /// <summary>
        /// Read by BtSalvar_Click only when a new record is inserted.
        /// </summary>
        private int? receptorId;

        /// <summary>
        /// A flat view of one output row, projected in CarregarSaida and read back into the form
        /// controls.
        /// </summary>
        public class SaidaInfo
        {
            public int Id { get; set; }
            public bool AcionaRele { get; set; }
            public int NumRele { get; set; }
            public string Direcao { get; set; }
            public bool Cofre { get; set; }
            public bool BaixaVisitante { get; set; }
            public ReceptorSaida NumAcionaRele { get; set; }
            public bool AssinaCorrespondencia { get; set; }
            public bool ValidaAtestado { get; set; }
            public bool AcionaAutAcesso { get; set; }
            public bool AlertaSonoro { get; set; }
            public bool BoolAtivo { get; set; }
            public string Ativo
            {
                get
                {
                    // Gives display text for the flag. For example, BoolAtivo true yields "Ativo".
                    return BoolAtivo ? "Ativo" : "Inativo";
                }
            }
        }

        /// <summary>
        /// receptorId is the receptor a new output is saved under.
        /// </summary>
        public SaidaJanela(int? saidaId = null, int? receptorId = null)
        {
            InitializeComponent();
            this.receptorId = receptorId;

            CloseButton.Click += (s, e) => Close();

            using (var db = new IntegradorDbContext())
            {
                // A null saidaId matches no row, so receptorSaida stays null and the window starts
                // in create mode.
                receptorSaida = db.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == saidaId);
            }

            // The combos are filled before CarregarSaida runs, so the SelectedValue it assigns can
            // match a loaded item.
            Utility.Combo.CarregarDirecaoSaida(ref cbDirecao, true);
            Utility.Combo.CarregarAcionaOutroRele(ref cbAcionaOutroRele, true);

            CarregarSaida(saidaId);
        }
        /// <summary>
        /// Without an id it returns and the controls keep their defaults. It is public, so it can
        /// also be called again to reload the form.
        /// </summary>
        public void CarregarSaida(int? saidaIdLocal = null)
        {
            if (saidaIdLocal == null)
                return;

            using (var db = new IntegradorDbContext())
            {
                // BoolAtivo is the output's own ativo flag, which BtSalvar_Click saves back from
                // cbAtivo.
                var saidaInfos = (db.Receptor.Join(db.ReceptorSaida, rec => rec.receptor, recSai => recSai.receptor_id, (rec, recSai) => new {rec, recSai})
                  .Where(x => (x.recSai.receptor_saida == saidaIdLocal))).Select(
                        x => new SaidaInfo
                        {
                            AcionaRele = x.recSai.aciona_rele,
                            NumRele = x.recSai.numero,
                            Direcao = x.recSai.direcao,
                            Cofre = x.recSai.cofre,
                            BaixaVisitante = x.recSai.baixa_visitante,
                            NumAcionaRele = x.recSai.receptor_saida_acionamento,
                            AssinaCorrespondencia = x.recSai.aciona_rele,
                            AcionaAutAcesso = x.recSai.acionamento_autorizacao_acesso,
                            AlertaSonoro = x.recSai.som_evento,
                            ValidaAtestado = x.recSai.valida_atestado,
                            BoolAtivo = x.recSai.ativo,
                            Id = x.recSai.receptor_saida,
                        }).FirstOrDefault();

                // The projection reads columns inside the query, so these assignments use plain
                // values rather than a tracked entity.
                cbAssinaCorrespondencia.IsChecked = saidaInfos.AssinaCorrespondencia;
                cbValidaAtestado.IsChecked = saidaInfos.ValidaAtestado;
                cbAcionaAutAcesso.IsChecked = saidaInfos.AcionaAutAcesso;
                cbAlertaSonoro.IsChecked = saidaInfos.AlertaSonoro;
                cbAcionaRele.IsChecked = saidaInfos.AcionaRele;
                cbAtivo.IsChecked = saidaInfos.BoolAtivo;

                tbNumRele.Text = saidaInfos.NumRele.ToString();

                // Direction is read again by id and assigned as SelectedValue, which selects the
                // combo item with the same value.
                cbDirecao.SelectedValue = db.ReceptorSaida.Where(x => x.receptor_saida == saidaInfos.Id)
                    .Select(x => x.direcao)
                    .FirstOrDefault();

                // The linked output's id becomes the combo's SelectedValue. A null id leaves no
                // item selected.
                cbAcionaOutroRele.SelectedValue = db.ReceptorSaida.Where(x => x.receptor_saida == saidaInfos.Id)
                    .Select(x => x.receptor_saida_acionamento_id)
                    .FirstOrDefault();

                db.ReceptorSaida.Where(x => x.receptor_saida == saidaInfos.Id).FirstOrDefault();
            }
        }

        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            // A new output is saved under the receptor selected in the receptors tab.
            if (receptorSaida == null && receptorId == null)
            {
                MessageBoxPersonalizada.Show(this, "Selecione o receptor da saída", "Não foi possível salvar", "error", "OK");
                return;
            }

            // The direction and a numeric relay number are checked before anything is changed,
            // so a failed save leaves the form as it was.
            int numero;
            // TryParse accepts text like "12" and rejects "" or "1a", which blocks the save.
            if (cbDirecao.SelectedValue == null || !int.TryParse(tbNumRele.Text, out numero))
            {
                MessageBoxPersonalizada.Show(this, "Preencha os campos obrigatórios", "Não foi possível salvar", "error", "OK");
                return;
            }

            using (var db = new IntegradorDbContext())
            {
                var alteracao = false;

                // alteracao is true only when a new entity is created here.
                if (receptorSaida == null)
                {
                    receptorSaida = new ReceptorSaida();
                    alteracao = true;
                }
                else
                    receptorSaida = db.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaida.receptor_saida);

                receptorSaida.valida_atestado = cbValidaAtestado.IsChecked.GetValueOrDefault();
                receptorSaida.acionamento_autorizacao_acesso = cbAcionaAutAcesso.IsChecked.GetValueOrDefault();
                receptorSaida.som_evento = cbAlertaSonoro.IsChecked.GetValueOrDefault();
                receptorSaida.aciona_rele = cbAcionaRele.IsChecked.GetValueOrDefault();
                receptorSaida.ativo = cbAtivo.IsChecked.GetValueOrDefault();
                receptorSaida.numero = numero;
                receptorSaida.direcao = cbDirecao.SelectedValue.ToString();
                // With no selection this stores null. Otherwise the selected value's text is
                // parsed, so "7" stores 7.
                receptorSaida.receptor_saida_acionamento_id = cbAcionaOutroRele.SelectedValue == null
                    ? (int?)null
                    : int.Parse(cbAcionaOutroRele.SelectedValue.ToString());

                if (alteracao)
                {
                    // A new output is always saved as active, overriding the cbAtivo value set
                    // above. receptorId.Value is non-null here because the first check rejects a
                    // missing record together with a missing receptorId.
                    receptorSaida.ativo = true;
                    receptorSaida.receptor_id = receptorId.Value;
                    db.ReceptorSaida.Add(receptorSaida);
                }

                // Inserts the new entity or updates the tracked one in a single call.
                db.SaveChanges();

                if (alteracao)
                {
                    MessageBoxPersonalizada.Show(this, "Saida cadastrada com sucesso", "Sucesso", "info", "OK", null);
                }
                else
                {
                    MessageBoxPersonalizada.Show(this, "Saida alterada com sucesso", "Sucesso", "info", "OK", null);
                }
                    

                // Runs only after a successful save, so a failed save keeps the window open.
                Close();
            }
        }
    }
}
