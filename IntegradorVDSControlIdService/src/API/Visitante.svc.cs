/*
 * Serializable record with a nullable Tipo and a TipoRegistro letter, plus two helpers that
 * classify the record from its own fields.
 */
using MiveMex.DB.Model;
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.UI;

namespace IntegradorVDSControlIdService.API
{
    [DataContract]
    public class Visitante
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Nome { get; set; }


        [DataMember]
        public string Telefone { get; set; }

        [DataMember]
        public string Documento { get; set; }

        [DataMember]
        public string Foto { get; set; }

        [DataMember]
        public int? Tipo { get; set; }

        [DataMember]
        public string TipoRegistro { get; set; }

        /// <summary>
        /// Throws when TipoRegistro is null or empty. Otherwise it compares case-insensitively, so
        /// "v" and "V" return true and any other value returns false.
        /// </summary>
        public bool IsVisitante()
        {
            if (String.IsNullOrEmpty(TipoRegistro))
                throw new Exception("Registro não possui um tipo para definir se é visitante ou autorização!");

            return TipoRegistro.ToLower() == "v";
        }

        /// <summary>
        /// Id 0, the int default for an instance never given an id, marks the record as new.
        /// </summary>
        public bool NovoRegistro()
        {
            return Id == 0;
        }
    }
}
