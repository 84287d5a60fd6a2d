#pragma warning disable 1591

// Data classes of the central web service (WSAcessoV3) that the callers name and that the
// other files of this folder do not hold; only the members that the callers use.
namespace MiveMex.WSAcesso {

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Requisicao {
        /// <summary>
        /// Requisicao is the first argument of most WSAcessoV3 operations. Its strings, token, ip,
        /// versao and data, are sent as written, and a null one is left out of the message.
        /// </summary>
        public string token { get; set; }

        public string ip { get; set; }

        /// <summary>
        /// IsNullable=true makes a null usuario go out as an empty element marked xsi:nil instead
        /// of being dropped, so the service receives the element either way.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? usuario { get; set; }

        public string versao { get; set; }

        public string data { get; set; }

        /// <summary>
        /// pagina and cond are plain ints, so they are always written, as 0 when never set.
        /// </summary>
        public int pagina { get; set; }

        public int cond { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class RetornoRequisicao {
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class LogIntegracao {
        public string objetoTipo { get; set; }

        public string mensagem { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Localizacao {
        public string latitude { get; set; }

        public string longitude { get; set; }

        public string altitude { get; set; }

        public string velocidade { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class DispositivoModulo {
        public int ica_dispositivos_modulo { get; set; }

        public int ica_dispositivo { get; set; }

        public int ica_modulo { get; set; }

        /// <summary>
        /// The same nil rule covers equipamento_dispositivo_id, numero_tentativas, dt_atz_modulo
        /// and erro_id. int_status and the ica_ ids are always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? equipamento_dispositivo_id { get; set; }

        public string int_operacao { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? numero_tentativas { get; set; }

        public int int_status { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.DateTime? dt_atz_modulo { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? erro_id { get; set; }

        public string erro_msg { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class DispositivoControlId {
        public int ica_dispositivo_control_id { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? morador { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? visitante { get; set; }

        /// <summary>
        /// A long, so an id above 2,147,483,647 still fits. The nullable morador and visitante go
        /// out as nil elements when unset.
        /// </summary>
        public long userid_controlid { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class DispositivoTipo {
        public int ica_dispositivo_tipo { get; set; }

        public string nome { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Camera {
        /// <summary>
        /// Serialized under the element name Camera. C# does not let a member share its class's
        /// name, hence Camera1 in code.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Camera")]
        public int Camera1 { get; set; }

        public string Nome { get; set; }

        public string IP { get; set; }

        /// <summary>
        /// Porta is a string, so the port is sent and read as text rather than as a number.
        /// </summary>
        public string Porta { get; set; }

        public string Argumento { get; set; }

        public string Usuario { get; set; }

        public string Senha { get; set; }

        public bool ativo { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class BotaoVirtual {
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class LogControleVagas {
        public int ica_log_controle_vaga { get; set; }

        public int unidade { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? vaga_utilizada { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? ocupante { get; set; }

        /// <summary>
        /// ocupante, ica_dispositivo, vaga_utilizada and ocupante_uso follow the nil rule.
        /// ica_receptor_saida, acao and acesso_autorizado are always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? ica_dispositivo { get; set; }

        public int ica_receptor_saida { get; set; }

        public int acao { get; set; }

        public bool acesso_autorizado { get; set; }

        public string descricao { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? ocupante_uso { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so it is always written as an xs:dateTime. Left unset, it goes
        /// out as DateTime.MinValue.
        /// </summary>
        public System.DateTime dt_registro { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ResponseDispositivo {
        public int NumeroRegistro { get; set; }

        /// <summary>
        /// The array is built from the reply's repeated elements. NumeroRegistro is a separate
        /// value and is read independently of the array's Length.
        /// </summary>
        public Dispositivo[] ListaDispositivo { get; set; }
    }
}

#pragma warning restore 1591
