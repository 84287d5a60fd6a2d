/*
 * Drives a form that reads the same finger twice from a biometric reader, checks that both reads
 * meet a minimum quality and match each other, and hands the first read, tagged with a chosen
 * number 1 or 2, to subscribers of BiometriaCadastrada. The Load handler picks the reader path:
 * CIDBio when its Init does not return a negative code, otherwise the LINEAR path through
 * BiometriaController and the OA99_PLUS_DEMO.Win32 calls. Capture runs on bgwCapturaDigitais,
 * whose DoWork loops fill biometria1 and biometria2 while the UI thread reads the same fields in
 * btSalvar_Click. Closing cancels the worker, disconnects the LINEAR controller and unloads the
 * CIDBio library.
 */
using ControliD;
using MiveMex.Controller;
using MiveMex.Controls;
using MiveMex.DB.Model;
using MiveMex.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using HubClientController = Integrador.Connectivity.SignalR.Client.HubClientController;

namespace MiveMex.View
{
    /// <summary>
    /// Signature of the BiometriaCadastrada event; the handler receives the accepted read with its
    /// Numero already set.
    /// </summary>
    public delegate void BiometriaCadastrada(IBiometria biometria);

    public partial class BiometriaCadastro : Form
    {
        /// <summary>
        /// Optional record passed to the constructor; when its fingerprint1 or fingerprint2 is
        /// non-null, saving into that number first asks the user to confirm the overwrite.
        /// </summary>
        private Dispositivo dispositivo;
        private List<BiometriaItem> listaBiometrias;
        /// <summary>
        /// Chosen in DispositivoCadastro_Load and read wherever behaviour differs between the
        /// CIDBio reader (CONTROL_ID) and the LINEAR reader: selection changes, capture and save.
        /// </summary>
        private Enumeration.EquipamentoFabricante biometriaFabricante;
        /// <summary>
        /// CIDBio handle created with the form; the constructor sets its template format before any
        /// capture, and the CONTROL_ID loops use it for capture and cancellation.
        /// </summary>
        private CIDBio idbio = new CIDBio();
        /// <summary>
        /// Created in ConectarDispositivo; null when the LINEAR reader is not connected or once the
        /// form starts closing.
        /// </summary>
        private BiometriaController biometriaController;
        /// <summary>
        /// Combo index of the connected LINEAR reader, or null; the LINEAR capture path returns at
        /// once while it is null, and the selection handler compares against it to avoid
        /// reconnecting the same index.
        /// </summary>
        private Int16? dispositivoConectado;
        /// <summary>
        /// Written by the worker thread during capture and read by btSalvar_Click on the UI thread;
        /// LimparCapturaDigitais resets both to null before each new capture.
        /// </summary>
        private IBiometria biometria1;
        private IBiometria biometria2;
        private string moradorIdentificador;
        /// <summary>
        /// Quality floor used both as the exit test of every capture loop and as the save check; a
        /// read of quality 49 keeps the loop capturing, while 50 ends it.
        /// </summary>
        private readonly int BIOMETRIA_QUALIDADE_MINIMA = 50;

        /// <summary>
        /// Raised once per successful save, just before the form closes, and only with biometria1;
        /// biometria2 is used for the quality and match checks.
        /// </summary>
        public event BiometriaCadastrada BiometriaCadastrada;

        public BiometriaCadastro(Dispositivo dispositivo = null)
        {
            // Must run first, because the calls below fill cbDispositivos and set properties on
            // the progress bars it creates.
            InitializeComponent();

            idbio.SetParameter(ConfigParam.TEMPLATE_FORMAT, "ANSI_PLUS");

            // Fills the reader list here, before Load decides which manufacturer path is used.
            ProcurarDispositivosLeituraBiometria();

            this.dispositivo = dispositivo;

            // Passes the save threshold to both quality bars as their AcceptedValue.
            prbDigital1.AcceptedValue = BIOMETRIA_QUALIDADE_MINIMA;
            prbDigital2.AcceptedValue = BIOMETRIA_QUALIDADE_MINIMA;
        }

        /// <summary>
        /// Validates in order: both reads present, both at or above the quality floor, the two
        /// reads matching, then a chosen number and an overwrite confirmation; any failure shows a
        /// message and returns without raising the event.
        /// </summary>
        private void btSalvar_Click(object sender, EventArgs e)
        {
            if (biometria1 == null || biometria2 == null)
            {
                MessageBox.Show("Informe as digitais.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if ((biometria1 != null && biometria1.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA) ||
                (biometria2 != null && biometria2.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA))
            {
                MessageBox.Show("Qualidade da digital muito baixa, favor informar digital com qualidade mínima de " + BIOMETRIA_QUALIDADE_MINIMA + ".", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (biometria1 != null && biometria2 != null)
            {
                // LINEAR reads must be judged equal by CompararDigitais; CONTROL_ID templates are
                // scored by MatchTemplates, and a score below 500 counts as a mismatch, so 499
                // rejects while 500 accepts. A mismatch discards both reads and starts a fresh
                // capture.
                if ((biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR &&
                    !biometriaController.CompararDigitais(biometria1.DigitalBytes, biometria2.DigitalBytes)) ||
                    (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID &&
                     FenlazaIDKitController.MatchTemplates(((BiometriaControlId)biometria1).Template, ((BiometriaControlId)biometria2).Template) < 500))
                {
                    MessageBox.Show("Digitais incompatíveis, tente novamente.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    IniciarCapturaDigitais();
                    return;
                }
            }

            try
            {
                // SelectedIndex 0 or 1 maps to number 1 or 2 by adding one; -1 means nothing was
                // picked.
                if (cbDigitalNum.SelectedIndex < 0)
                {
                    MessageBox.Show("Selecione o número da digital.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Both manufacturer branches ask the same question: if the passed record already
                // holds a fingerprint in the chosen slot, answering No aborts the save, while Yes
                // or a null record lets it continue.
                if (biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR)
                {
                    if (cbDigitalNum.SelectedIndex + 1 == 1)
                    {
                        if (dispositivo != null && dispositivo.fingerprint1 != null && MessageBox.Show("Já existe uma biometria com número 1 cadastrada, gostaria de sobrescrevê-la", "Atenção", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            return;
                        }
                    }
                    else if (cbDigitalNum.SelectedIndex + 1 == 2)
                    {
                        if (dispositivo != null && dispositivo.fingerprint2 != null && MessageBox.Show("Já existe uma biometria com número 2 cadastrada, gostaria de sobrescrevê-la", "Atenção", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            return;
                        }
                    }
                }
                else if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID)
                {
                    if (cbDigitalNum.SelectedIndex + 1 == 1)
                    {
                        if (dispositivo != null && dispositivo.fingerprint1 != null && MessageBox.Show("Já existe uma biometria com número 1 cadastrada, gostaria de sobrescrevê-la", "Atenção", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            return;
                        }
                    }
                    else if (cbDigitalNum.SelectedIndex + 1 == 2)
                    {
                        if (dispositivo != null && dispositivo.fingerprint2 != null && MessageBox.Show("Já existe uma biometria com número 2 cadastrada, gostaria de sobrescrevê-la", "Atenção", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace, then shows a generic error and keeps the form
                // open.
                Support.LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Ocorreu um erro ao salvar biometria: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                MessageBox.Show("Ocorreu um erro ao salvar biometria", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Resets the capture controls before closing; only the UI is cleared here, so the
            // event below still receives biometria1.
            btCapturarDigital.Text = "Iniciar captura";
            pbDigital1.Image = null;
            pbDigital2.Image = null;
            Util.ProgressBarSetValue(this, prbDigital1, 0);
            Util.ProgressBarSetValue(this, prbDigital2, 0);

            // Picking the second item (index 1) stores Numero 2 on biometria1 before subscribers
            // receive it.
            biometria1.Numero = cbDigitalNum.SelectedIndex + 1;
            BiometriaCadastrada?.Invoke(biometria1);
            Close();
        }
        
        /// <summary>
        /// Asks BiometriaController for reader names and lists them; selecting index 0 when any
        /// exist raises cbDispositivos_SelectedIndexChanged, and an empty result leaves the combo
        /// empty with SelectedIndex -1.
        /// </summary>
        private void ProcurarDispositivosLeituraBiometria()
        {
            List<string> dispositivos = BiometriaController.ProcurarDispositivos();
            
            cbDispositivos.Items.Clear();
            if (dispositivos.Count > 0)
            {
                foreach (string s in dispositivos)
                {
                    cbDispositivos.Items.Add(s);
                }

                cbDispositivos.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds a new BiometriaController on each call and connects to the reader at the combo
        /// index converted to Int16; on failure both controller and index are cleared so later
        /// LINEAR code sees no connection.
        /// </summary>
        private void ConectarDispositivo()
        {
            biometriaController = new BiometriaController();
            if (biometriaController.ConectarDispositivo(Convert.ToInt16(cbDispositivos.SelectedIndex)))
            {
                dispositivoConectado = Convert.ToInt16(cbDispositivos.SelectedIndex);
            }
            else
            {
                biometriaController = null;
                dispositivoConectado = null;
                MessageBox.Show("Não foi possível fazer uma conexão com o leitor biométrico.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void cbDispositivos_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Connects only on the LINEAR path, only for a real selection, and only when the index
            // differs from the connected one; a null dispositivoConectado never equals an index,
            // so the first valid selection always tries to connect.
            if (cbDispositivos.SelectedIndex != dispositivoConectado && cbDispositivos.SelectedIndex >= 0 && biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR)
            {
                ConectarDispositivo();
            }
        }

        private void btCapturarDigital_Click(object sender, EventArgs e)
        {
            IniciarCapturaDigitais();
        }

        /// <summary>
        /// Clears earlier reads, disables the capture button until RunWorkerCompleted enables it
        /// again, and starts the worker.
        /// </summary>
        private void IniciarCapturaDigitais()
        {
            LimparCapturaDigitais();

            btCapturarDigital.Enabled = false;

            // While a cancelled run is still winding down, blocks the UI thread for one second to
            // let it exit; if it is still busy afterwards, no new run starts and the button stays
            // disabled until that run completes.
            if (bgwCapturaDigitais.IsBusy && bgwCapturaDigitais.CancellationPending)
            {
                // Aguarda procedimento cancelar
                System.Threading.Thread.Sleep(1000);
            }

            if (!bgwCapturaDigitais.IsBusy)
            {
                bgwCapturaDigitais.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Resets the shared capture fields along with the images and quality bars, so a new run
        /// starts both capture loops from null.
        /// </summary>
        private void LimparCapturaDigitais()
        {
            moradorIdentificador = null;
            biometria1 = null;
            biometria2 = null;
            pbDigital1.Image = null;
            pbDigital2.Image = null;
            Util.ProgressBarSetValue(this, prbDigital1, 0);
            Util.ProgressBarSetValue(this, prbDigital2, 0);
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch below also receive corrupted-state
        /// exceptions, such as access violations raised inside the native reader calls.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void bgwCapturaDigitais_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread: UI updates go through Util.InvokeIfRequired and
                // Util.ProgressBarSetValue, and cancellation is polled once per loop iteration, so
                // a cancel takes effect only after the current capture call returns.
                Support.LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Iniciando caputra de digitais para equipmaneto de fabricante " + biometriaFabricante.ToString());

                if (biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR)
                {
                    Support.LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Capturando digitais Linear");

                    // Without a connected LINEAR reader the run ends at once, leaving both reads
                    // null.
                    if(dispositivoConectado == null)
                    {
                        return;
                    }
                    // Liga o LED indicador
                    OA99_PLUS_DEMO.Win32.AvzOpenLED((Int16)dispositivoConectado);
                    // The finally turns the LED off whether the loops finish, return on
                    // cancellation or throw.
                    try
                    {
                    // Coloca o dedo no sensor para gerar impressão 1
                    while (biometria1 == null || biometria1.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        // Cancellation sets e.Cancel and returns; the finally still closes the
                        // LED.
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        System.Threading.Thread.Sleep(50);

                        // Each attempt replaces biometria1 and is shown with its quality, so the
                        // loop exits on the first read at or above the quality floor.
                        biometria1 = biometriaController.CapturarDigital(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL1, 1);
                        Util.InvokeIfRequired(this, () => pbDigital1.Image = biometria1.DigitalImage);
                        if(!this.IsDisposed)
                        {
                            Util.ProgressBarSetValue(this, prbDigital1, biometria1.Qualidade.GetValueOrDefault());
                        }
                    }

                    // Holds the latest raw frame; the next loop keeps capturing while
                    // CompararDigitais still finds that frame equal to the first read, so it moves
                    // on only once the sensor reports something different, such as the finger
                    // lifted.
                    byte[] imageBufferD2 = null;
                    

                    // Tira o dedo do sensor para gerar impressão 2
                    while (imageBufferD2 == null || biometriaController.CompararDigitais(biometria1.DigitalBytes, imageBufferD2))
                    {
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        System.Threading.Thread.Sleep(50);

                        // The result of this call is not kept; the frame is taken from the static
                        // gpImage buffer right after it.
                        biometriaController.CapturarDigital();

                        // ATENÇÃO NESSE CÓDIGO
                        // O modo para pegar a imagem desta gpImage é copiando o valor antes ser alterado pela próxima instrução (AvzGetImage), obrigatoriamente
                        imageBufferD2 = (byte[])OA99_PLUS_DEMO.Win32.gpImage.Clone();
                    }

                    // Coloca o dedo no sensor para gerar impressão 2
                    while (biometria2 == null || biometria2.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        //ATENÇÃO: esse método sempre retorna a imagem dentro da variável statica OA99_PLUS_DEMO.Win32.gpImage,
                        //com esse valor é possível pegar a imagem para plotar no picturebox
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        System.Threading.Thread.Sleep(50);

                        // The second read goes to its own temp path and slot number 2, with the
                        // same quality exit as the first.
                        biometria2 = biometriaController.CapturarDigital(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL2, 2);
                        Util.InvokeIfRequired(this, () => pbDigital2.Image = biometria2.DigitalImage);
                        if (!this.IsDisposed)
                        {
                            Util.ProgressBarSetValue(this, prbDigital2, biometria2.Qualidade.GetValueOrDefault());
                        }
                    }

                    }
                    finally
                    {
                        // Desliga LED 
                        OA99_PLUS_DEMO.Win32.AvzCloseLED((Int16)dispositivoConectado);
                    }
                }
                else if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID)
                {
                    Support.LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Capturando digitais ControlId");

                    // CONTROL_ID path: polls the CIDBio reader every 50 ms until biometria1
                    // reaches the quality floor; a failed capture is logged and retried.
                    while (biometria1 == null || biometria1.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            Support.LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Captura de digitais cancelada");
                            // Calls CancelCapture on the reader before marking the run cancelled.
                            idbio.CancelCapture();
                            e.Cancel = true;
                            return;
                        }

                        System.Threading.Thread.Sleep(50);

                        var ret = idbio.CaptureImageAndTemplate(
                            out string bmpBase64,
                            out byte[] img,
                            out uint imgWidth,
                            out uint imgHeight,
                            out int imgQuality);

                        if (ret != RetCode.SUCCESS)
                        {
                            Support.LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Captura de digitais - Falha ao capturar digitais: " + ret.ToString());
                        }
                        else
                        {
                            // A fresh context for each successful read, used for the Modulo lookup
                            // in the condition below.
                            using (DB.IntegradorDbContext dbContext = new DB.IntegradorDbContext())
                            {
                                // && binds tighter than ||, so this reads as
                                // (Conectar_equipamentos && ControlIdOnline()) or any active
                                // Control iD module with online validation. Online builds the
                                // template and quality with IDKit from the raw image, here or,
                                // without equipment connection, on the server through the hub.
                                // Offline uses the reader's own base64 template and quality.
                                if (GlobalVariables.Conectar_equipamentos && GlobalVariables.ControlIdOnline()
                                    || dbContext.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.ControlId && x.validacao_online == true).Any())
                                {
                                    if (GlobalVariables.Conectar_equipamentos)
                                    {
                                        Support.LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Captura de digitais - Modo online");
                                        byte[] template = Controller.FenlazaIDKitController.GetTemplate(img, (int)imgWidth, (int)imgHeight);
                                        int qualidadeControlId = FenlazaIDKitController.GetTemplateQuality(template);
                                        biometria1 = new BiometriaControlId(img, Util.ImageBufferToBitmap(img, imgWidth, imgHeight), template, qualidadeControlId);
                                    }
                                    else
                                    {
                                        biometria1 = HubClientController.GetTemplateControlId(img, imgWidth, imgHeight);
                                    }
                                }
                                else
                                {
                                    Support.LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Captura de digitais - Modo offline");
                                    biometria1 = new BiometriaControlId(img, Util.ImageBufferToBitmap(img, imgWidth, imgHeight), Convert.FromBase64String(bmpBase64), imgQuality);
                                }
                            }

                            // Writes the image to the first temp path, then displays it; the
                            // quality bar is updated only while the form is not disposed, since
                            // the form can close while the worker runs.
                            SalvarImagem(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL1, biometria1.DigitalImage);

                            Util.InvokeIfRequired(this, () => pbDigital1.Image = biometria1.DigitalImage);
                            if (!IsDisposed)
                            {
                                Util.ProgressBarSetValue(this, prbDigital1, biometria1.Qualidade.GetValueOrDefault());
                            }
                        }
                    }

                    // Same flow for the second read; unlike the LINEAR path it starts capturing
                    // right away, and failed captures are retried without a log entry.
                    while (biometria2 == null || biometria2.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            idbio.CancelCapture();
                            e.Cancel = true;
                            return;
                        }

                        System.Threading.Thread.Sleep(50);

                        var ret = idbio.CaptureImageAndTemplate(
                            out string bmpBase64,
                            out byte[] img,
                            out uint imgWidth,
                            out uint imgHeight,
                            out int imgQuality);

                        if (ret == RetCode.SUCCESS)
                        {
                            using (DB.IntegradorDbContext dbContext = new DB.IntegradorDbContext())
                            {
                                if (GlobalVariables.Conectar_equipamentos && GlobalVariables.ControlIdOnline()
                                    || dbContext.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.ControlId && x.validacao_online == true).Any())
                                {
                                    if (GlobalVariables.Conectar_equipamentos)
                                    {
                                        byte[] template = Controller.FenlazaIDKitController.GetTemplate(img, (int)imgWidth, (int)imgHeight);
                                        int qualidadeControlId = FenlazaIDKitController.GetTemplateQuality(template);
                                        biometria2 = new BiometriaControlId(img, Util.ImageBufferToBitmap(img, imgWidth, imgHeight), template, qualidadeControlId);
                                    }
                                    else
                                    {
                                        biometria2 = HubClientController.GetTemplateControlId(img, imgWidth, imgHeight);
                                    }
                                }
                                else
                                {
                                    biometria2 = new BiometriaControlId(img, Util.ImageBufferToBitmap(img, imgWidth, imgHeight), Convert.FromBase64String(bmpBase64), imgQuality);
                                }
                            }

                            // The second image goes to its own temp path.
                            SalvarImagem(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL2, biometria2.DigitalImage);

                            Util.InvokeIfRequired(this, () => pbDigital2.Image = biometria2.DigitalImage);
                            if (!IsDisposed)
                            {
                                Util.ProgressBarSetValue(this, prbDigital2, biometria2.Qualidade.GetValueOrDefault());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and any CIDBio capture is cancelled; the exception is not
                // rethrown, so RunWorkerCompleted sees no error and just enables the button again.
                Support.LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao capturar digitais: " + ex.Message + "------" + ex.StackTrace);
                idbio.CancelCapture();
            }
        }

        /// <summary>
        /// Creates the folder if needed and deletes any earlier file at that path before saving;
        /// File.Delete does nothing when the file is absent.
        /// </summary>
        public void SalvarImagem(string path, Image imagem)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.Delete(path);
            imagem.Save(path);
        }

        /// <summary>
        /// Turns a grayscale buffer of one byte per pixel, row after row, into a Bitmap: pixel (x,
        /// y) reads index x + width * y and uses that byte for red, green and blue. For a 3-by-2
        /// image, pixel (2, 1) reads byte 5. iRow walks x and iCol walks y, and the buffer must
        /// hold at least width * height bytes.
        /// </summary>
        public static Bitmap ImageBufferToBitmap(byte[] imageBuf, uint width, uint height)
        {
            Bitmap bmp = new Bitmap((int)width, (int)height);

            for (int iRow = 0; iRow < bmp.Width; iRow++)
            {
                for (int iCol = 0; iCol < bmp.Height; iCol++)
                {
                    Color c = Color.FromArgb(imageBuf[iRow + bmp.Width * iCol],
                                             imageBuf[iRow + bmp.Width * iCol],
                                             imageBuf[iRow + bmp.Width * iCol]);
                    bmp.SetPixel(iRow, iCol, c);
                }
            }

            return bmp;
        }

        /// <summary>
        /// Runs on the UI thread after each run, whether it finished, was cancelled or caught an
        /// error, and enables the button again, now labelled for a restart.
        /// </summary>
        private void bgwCapturaDigitais_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btCapturarDigital.Text = "Reiniciar captura";
            btCapturarDigital.Enabled = true;
        }

        /// <summary>
        /// Asks the worker to stop and waits 100 ms, then disconnects the LINEAR controller if one
        /// exists and disposes the form.
        /// </summary>
        private void DispositivoCadastro_FormClosing(object sender, FormClosingEventArgs e)
        {
            bgwCapturaDigitais.CancelAsync();
            System.Threading.Thread.Sleep(100);

            if (biometriaController != null)
            {
                biometriaController.DesconectarDispositivo();
                biometriaController = null;
            }

            this.Dispose();
        }

        private void dgvBiometrias_CellClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void pnlBiometrias_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics,
                                    pnlBiometrias.ClientRectangle,
                                    Color.LightGray,
                                    ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Runs after FormClosing; ends any CIDBio capture and unloads the library that Load
        /// initialised.
        /// </summary>
        private void DispositivoCadastro_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unloading device library
            idbio.CancelCapture();
            CIDBio.Terminate();
        }

        /// <summary>
        /// The result of Init picks the path: SUCCESS, or a positive code logged as a warning,
        /// selects CONTROL_ID and locks the reader list; a negative code is logged as an error and
        /// selects LINEAR with the list enabled.
        /// </summary>
        private void DispositivoCadastro_Load(object sender, EventArgs e)
        {
            // Initializing device library
            var retCode = CIDBio.Init();
            if (retCode == RetCode.SUCCESS)
            {
                biometriaFabricante = Enumeration.EquipamentoFabricante.CONTROL_ID;
                cbDispositivos.Enabled = false;
            }
            else if ((int)retCode < 0)
            {
                Support.LogManager.Add(null, Enumeration.LogTipo.ERRO, "Erro ao iniciar leitor biométrico: " + CIDBio.GetErrorMessage(retCode));
                biometriaFabricante = Enumeration.EquipamentoFabricante.LINEAR;
                cbDispositivos.Enabled = true;
            }
            else
            {
                Support.LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Aviso ao iniciar leitor biométrico: " + CIDBio.GetErrorMessage(retCode));
                biometriaFabricante = Enumeration.EquipamentoFabricante.CONTROL_ID;
                cbDispositivos.Enabled = false;
            }
        }

        /// <summary>
        /// Row shape holding a number, its display name and a quality kept as text.
        /// </summary>
        private class BiometriaItem
        {
            public int Numero { get; set; }
            public string NumeroNome { get; set; }
            public string Qualidade { get; set; }
        }
    }
}
