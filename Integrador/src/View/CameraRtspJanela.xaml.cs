/*
 * Plays a live RTSP camera feed. The constructor lists the current condominium's active modules
 * that have an RTSP URL and creates the VLC player. Choosing a module builds its stream address
 * into the text box, and both that choice and the search button play whatever the text box holds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MiveMex.DB;
using Vlc.DotNet.Wpf;

namespace Integrador.View
{
    /// <summary>
    /// Interaction logic for CameraRtspJanela.xaml
    /// </summary>
    public partial class CameraRtspJanela : Window
    {
        MiveMex.DB.Model.Modulo modulo;
        public CameraRtspJanela()
        {
            InitializeComponent();

            using (var c = new IntegradorDbContext())
            {
                // Null and empty URLs are both excluded, so every listed module has a stream
                // address to build from.
                var mods = c.Modulo.Where(x => x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.ativo == true && x.url_rtsp != "" && x.url_rtsp != null).ToList();
                this.cbRtsp.SelectedValuePath = "id";
                this.cbRtsp.DisplayMemberPath = "nome";
                this.cbRtsp.ItemsSource = mods;
            }

            var options = new string[] { };
            var location = new FileInfo(Assembly.GetEntryAssembly().Location).DirectoryName;
            var libDirectory = new DirectoryInfo(GlobalVariables.LIB_VLC);
            this.vlcControl.SourceProvider.CreatePlayer(libDirectory, options);
            Integrador.Utility.VlcCallbacksProtegidos.Proteger(this.vlcControl.SourceProvider);
        }

        private void CarregarCamera()
        {
            try
            {
                var options = new string[] { };
                // The marker is stripped again because the text box can be edited by hand before
                // the search button is pressed; any playback exception shows the same message.
                this.vlcControl.SourceProvider.MediaPlayer.Play(this.tbRtsp.Text.Replace("|snapshot", ""), options);
            }
            catch (Exception)
            {
                MessageBoxPersonalizada.Show(this, "Caminho especificado não possui DLLs", "Erro", "error");
            }
        }

        private void BtPesquisar_Click(object sender, RoutedEventArgs e)
        {
            this.CarregarCamera();
        }

        private void CbRtsp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var moduloId = ((MiveMex.DB.Model.Modulo)this.cbRtsp.SelectedItem).modulo;
            using (var c = new IntegradorDbContext())
            {
                var m = c.Modulo.FirstOrDefault(x => x.modulo == moduloId);
                // The stored URL is a template: #USUARIO, #SENHA and #IP are replaced by the
                // module's login, senha and ip fields of the row re-read by its modulo value.
                var rtsp = m.url_rtsp.Replace("#USUARIO", m.login).Replace("#SENHA", m.senha).Replace("#IP", m.ip);
                this.tbRtsp.Text = rtsp.Replace("|snapshot", "");
                this.CarregarCamera();
            }
        }
    }
}
