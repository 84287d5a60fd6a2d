/*
 * Plain property bags: Request carries token, ip, data and versao strings, a page number, a list
 * of ConfigCondominio flags and an IcaModulo.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models.Integra
{
    public class ConfigCondominio
    {
        public int condominio { get; set; }
        public bool controle_vagas { get; set; }
        public bool principal { get; set; }
    }
    public class Request
    {
        public string token { get; set; }
        public string ip { get; set; }
        public string data { get; set; }
        public string versao { get; set; }
        /// <summary>
        /// Starts at 2 unless a caller or deserializer sets it, and may also be set to null.
        /// </summary>
        public Nullable<int> usuario { get; set; } = 2;
        public int pagina { get; set; }
        public List<ConfigCondominio> configuracao { get; set; }
        public IcaModulo modulo { get; set; }
    }
}
