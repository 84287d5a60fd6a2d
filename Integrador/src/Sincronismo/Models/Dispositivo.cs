/*
 * Holds one device record as a flat set of properties with no behaviour: a required integer key in
 * dispositivo, optional integer links such as cond, morador, unidade, visitante,
 * autorizacao_acesso and ica_grupo, strings for serials, fingerprint templates and display names,
 * and nullable timestamps. DispositivoPost carries one of these or an array of them. The
 * id_integrador field has the same name and int type as DispositivosIds.id_integrador in
 * ResponsePostDispositivos.
 */
using System;

namespace Integrador.Sincronismo.Models
{
    public class Dispositivo
    {
        /// <summary>
        /// Non-nullable, so an unset key reads 0; the links on the following lines are int? and can
        /// be null instead.
        /// </summary>
        public int dispositivo { get; set; }
        public int? cond { get; set; }
        public int? morador { get; set; }
        public int? unidade { get; set; }
        public int? visitante { get; set; }
        public int? autorizacao_acesso { get; set; }
        public string frame { get; set; }
        public int tipo { get; set; }
        public string serial { get; set; }
        public string serial_wiegand { get; set; }
        public string serial_exibicao { get; set; }
        public string contador { get; set; }
        /// <summary>
        /// These template strings pair with qualidade_fingerprint1 and qualidade_fingerprint2
        /// below. Those are int?, so a template can be present with no score.
        /// </summary>
        public string fingerprint1 { get; set; }
        public string fingerprint2 { get; set; }
        public string id_digital { get; set; }
        public bool ativo { get; set; }
        public string bloco_nome { get; set; }
        public string unidade_nome { get; set; }
        public string cor_nome { get; set; }
        public string identificador { get; set; }
        public string marca_nome { get; set; }
        public string placa { get; set; }
        public string nome { get; set; }
        public string modelo { get; set; }
        public string card_number { get; set; }
        /// <summary>
        /// Both bounds are nullable, and nothing here requires either one to be set or dt_ini to
        /// come before dt_fim.
        /// </summary>
        public DateTime? dt_ini { get; set; }
        public DateTime? dt_fim { get; set; }
        public DateTime? dt_ultimo_acesso { get; set; }
        public int? usuario_insercao { get; set; }
        public int? usuario_delecao { get; set; }
        public DateTime? dthora { get; set; }
        public int? ica_grupo { get; set; }
        public DateTime? dt_update { get; set; }
        public string senha { get; set; }
        public int? qualidade_fingerprint1 { get; set; }
        public int? qualidade_fingerprint2 { get; set; }
        /// <summary>
        /// long? rather than int, so it can hold values above int.MaxValue (2,147,483,647).
        /// </summary>
        public long? device_id { get; set; }
        public string Foto { get; set; }
        public bool? atalho { get; set; }
        public int? modulo_tipo { get; set; }
        public int? sem_tipo_dispositivo { get; set; }
        public string atalho_nome { get; set; }
        public string user_id { get; set; }
        public bool? dentro_condominio { get; set; }
        public bool? pre_cadastrado { get; set; }
        #region Campos apenas para integracao
        /// <summary>
        /// A plain int, unlike the int? id_integrador on DispositivoModulo, so every Dispositivo
        /// carries a value, 0 when unset.
        /// </summary>
        public int id_integrador { get; set; }
        #endregion
    }
}
