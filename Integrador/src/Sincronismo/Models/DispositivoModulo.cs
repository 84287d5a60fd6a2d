/*
 * Links one ica_dispositivo to one ica_modulo under its own key, ica_dispositivos_modulo. Nullable
 * fields hold the save flag, retry count, update time and error id and message.
 */
using System;

namespace Integrador.Sincronismo.Models
{
    public class DispositivoModulo
    {
        public int ica_dispositivos_modulo { get; set; }
        public int ica_dispositivo { get; set; }
        public int ica_modulo { get; set; }
        public int? equipamento_dispositivo_id { get; set; }
        public bool? salvo_modulo { get; set; }
        public int? numero_tentativas { get; set; }
        public DateTime? dt_atz_modulo { get; set; }
        public string int_operacao { get; set; }
        /// <summary>
        /// int_status is a non-nullable int and reads 0 when unset, while int_operacao is a free
        /// string.
        /// </summary>
        public int int_status { get; set; }
        public int? erro_id { get; set; }
        public string erro_msg { get; set; }
        public int usuario { get; set; }
        /// <summary>
        /// Nullable here, unlike Dispositivo.id_integrador.
        /// </summary>
        public int? id_integrador { get; set; }
        public bool? extra { get; set; }
    }
}
