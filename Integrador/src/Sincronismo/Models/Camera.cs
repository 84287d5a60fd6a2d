/*
 * Data holder for a camera's connection settings: id, nome, ip, porta and argumento, plus usuario
 * and senha.
 */
namespace Integrador.Sincronismo.Models
{
    public class Camera
    {
        public int camera { get; set; }
        public string nome { get; set; }
        public string ip { get; set; }
        /// <summary>
        /// porta is a string rather than an int, so no numeric range is checked here.
        /// </summary>
        public string porta { get; set; }
        public string argumento { get; set; }
        public string usuario { get; set; }
        public string senha { get; set; }
        public bool ativo { get; set; }
    }
}
