using Integrador.Sincronismo;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    /// <summary>
    /// Envelope shared by every post, carrying the token, identity, date filters and paging.
    /// </summary>
    public class Request
    {
        public string token { get; set; } //Token de acesso a aplicação

        /// <summary>
        /// Defaults to user 2 unless the caller overrides it.
        /// </summary>
        public int? usuario { get; set; } = 2; //Usuário que está logado na aplicação

        public string ip { get; set; }

        /// <summary>
        /// Example: 20240131 is 31 January 2024.
        /// </summary>
        public string data { get; set; } //Data inicial na string no formato yyyyMMdd

        public string dataFim { get; set; } //Data fim usada em consultas entre datas string no formato yyyyMMdd

        public string versao { get; set; } // Versão do integrador

        public string versaoUltimoSincronismo { get; set; } // Versão do ultimo módulo integrado a LA - Controle de semaforo de sincronismo
        #region Controle de paginação
        /// <summary>
        /// The paging cursor. ultimoId is nullable and, when null, marks an open range.
        /// </summary>
        public int pagina { get; set; } // Página inicial

        public int? ultimoId { get; set; } // Página Fim 
        #endregion

        /// <summary>
        /// Configurações de condominios
        /// </summary>
        public List<ConfigCondominio> configuracao { get; set; }

        /// <summary>
        /// Also appears as a separate modulo field on most Post classes. Keep the two consistent.
        /// </summary>
        public IcaModulo modulo { get; set; } //Informações para POST do Módulo quando a Controladora GUARITA E COMUNICAçãO HTTP
    }

    /// <summary>
    /// Per-condominium sync settings.
    /// </summary>
    public class ConfigCondominio
    {
        public int condominio { get; set; }
        public bool controle_vagas { get; set; }
        public bool principal { get; set; }
        public bool sinc_reserva { get; set; }
        public bool? irmao_origem { get; set; }
    }
}
