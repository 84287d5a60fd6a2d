/*
 * Maps each Camera row as an entity keyed by a caller-supplied camera number, with its connection
 * settings held as plain strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Camera
    {
        /// <summary>
        /// DatabaseGeneratedOption.None: the database does not produce this key, so it must be set
        /// before the row is inserted.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int camera { get; set; }

        public string nome { get; set; }

        public string ip { get; set; }

        /// <summary>
        /// porta is a string column, so nothing here checks it as a number or a range.
        /// </summary>
        public string porta { get; set; }

        public string sufixo { get; set; }

        public string usuario { get; set; }

        public string senha { get; set; }

        public bool ativo { get; set; }

        public Camera() {
        }

        /// <summary>
        /// Copies all eight arguments into their properties without checking them; null strings are
        /// stored as given.
        /// </summary>
        public Camera(int camera, string nome, string ip, string porta, string sufixo, string usuario, string senha, bool ativo)
        {
            this.camera = camera;
            this.nome = nome;
            this.ip = ip;
            this.porta = porta;
            this.sufixo = sufixo;
            this.usuario = usuario;
            this.senha = senha;
            this.ativo = ativo;
        }
    }
}
