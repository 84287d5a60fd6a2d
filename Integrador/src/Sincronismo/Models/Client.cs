/*
 * Client describes one machine through its identity, network, version and role fields. ClientPost
 * pairs a Request with a List<Client> so several clients travel together, and ResultPostClient
 * carries back a single sucesso flag.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class Client
    {
        public string nome { get; set; }        
        public string serial_number { get; set; }
        public string ip { get; set; }
        public string tipo_adaptador { get; set; }
        public string versao { get; set; }
        public DateTime dt_update { get; set; }
        public DateTime dt_hora { get; set; }  
        public string anydesk { get; set; }
        public bool servidor { get; set; }
        public bool sincroniza_dados { get; set; }
        public string apelido { get; set; }

        /// <summary>
        /// Copies each argument into the property of the same name and stamps dt_hora with the
        /// local DateTime.Now. dt_hora therefore records when the object was built rather than a
        /// value passed in, and sincroniza_dados keeps its default of false.
        /// </summary>
        public Client(string nome_da_maquina, string serial_number, string ip,
            string tipo_adaptador, string versao, DateTime dt_update, bool servidor, string anydesk, int cond, string apelido)
        {
            this.nome = nome_da_maquina;
            this.serial_number = serial_number;
            this.ip = ip;
            this.tipo_adaptador = tipo_adaptador;
            this.versao = versao;
            this.dt_update = dt_update;
            this.servidor = servidor;
            this.anydesk = anydesk;
            this.dt_hora = DateTime.Now;
            this.apelido = apelido;
        }

        /// <summary>
        /// Parameterless constructor leaves strings null, flags false and both dates at
        /// DateTime.MinValue.
        /// </summary>
        public Client() { }
    }


    public class ClientPost
    {
        public Request request { get; set; }
        public List<Client> ListClient { get; set; }        
    }

    public class ResultPostClient
    {
        public bool sucesso { get; set; }
       
    }
}
