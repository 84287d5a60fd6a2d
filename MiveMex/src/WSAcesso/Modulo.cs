#pragma warning disable 1591

namespace MiveMex.WSAcesso {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Modulo {
        
        private int ica_moduloField;
        
        private string nomeField;
        
        private string ipField;
        
        private int portaField;
        
        private System.Nullable<int> modulo_tipoField;
        
        private System.Nullable<bool> atz_receptorField;
        
        private System.Nullable<int> id_biometriaField;
        
        private System.Nullable<int> indiceField;
        
        private System.Nullable<bool> onlineField;
        
        private System.Nullable<bool> controla_atestadoField;
        
        private string tipo_controleField;
        
        private System.Nullable<bool> ativoField;
        
        private System.Nullable<int> rele_entradaField;
        
        private System.Nullable<int> rele_saidaField;
        
        private System.Nullable<int> rele_ambosField;
        
        private System.Nullable<int> leitor_cofreField;
        
        private string modo_controladoraField;
        
        private bool controle_acessoField;
        
        private bool autorizacao_acessoField;
        
        private string loginField;
        
        private string senhaField;
        
        private System.Nullable<long> servidor_idField;
        
        private string server_ipField;
        
        private System.Nullable<int> server_portField;
        
        private string public_keyField;
        
        private System.Nullable<int> modelo_equipamentoField;
        
        private System.Nullable<int> receptor_saida_impressaoField;
        
        private System.Nullable<bool> cartao_virtualField;
        
        private string ultima_interacaoField;
        
        private string ultimo_eventoField;
        
        private string quantidade_dispositivoField;
        
        private System.Nullable<int> statusField;
        
        private string status_mensagemField;
        
        private string url_rtspField;

        /// <remarks/>
        public int ica_modulo {
            get {
                return this.ica_moduloField;
            }
            set {
                this.ica_moduloField = value;
            }
        }
        
        /// <remarks/>
        public string nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }

        /// <remarks/>
        public string ip {
            get {
                return this.ipField;
            }
            set {
                this.ipField = value;
            }
        }
        
        /// <remarks/>
        public int porta {
            get {
                return this.portaField;
            }
            set {
                this.portaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> modulo_tipo {
            get {
                return this.modulo_tipoField;
            }
            set {
                this.modulo_tipoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> atz_receptor {
            get {
                return this.atz_receptorField;
            }
            set {
                this.atz_receptorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> id_biometria {
            get {
                return this.id_biometriaField;
            }
            set {
                this.id_biometriaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> indice {
            get {
                return this.indiceField;
            }
            set {
                this.indiceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> online {
            get {
                return this.onlineField;
            }
            set {
                this.onlineField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> controla_atestado {
            get {
                return this.controla_atestadoField;
            }
            set {
                this.controla_atestadoField = value;
            }
        }
        
        /// <remarks/>
        public string tipo_controle {
            get {
                return this.tipo_controleField;
            }
            set {
                this.tipo_controleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ativo {
            get {
                return this.ativoField;
            }
            set {
                this.ativoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> rele_entrada {
            get {
                return this.rele_entradaField;
            }
            set {
                this.rele_entradaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> rele_saida {
            get {
                return this.rele_saidaField;
            }
            set {
                this.rele_saidaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> rele_ambos {
            get {
                return this.rele_ambosField;
            }
            set {
                this.rele_ambosField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> leitor_cofre {
            get {
                return this.leitor_cofreField;
            }
            set {
                this.leitor_cofreField = value;
            }
        }
        
        /// <remarks/>
        public string modo_controladora {
            get {
                return this.modo_controladoraField;
            }
            set {
                this.modo_controladoraField = value;
            }
        }
        
        /// <remarks/>
        public bool controle_acesso {
            get {
                return this.controle_acessoField;
            }
            set {
                this.controle_acessoField = value;
            }
        }
        
        /// <remarks/>
        public bool autorizacao_acesso {
            get {
                return this.autorizacao_acessoField;
            }
            set {
                this.autorizacao_acessoField = value;
            }
        }
        
        /// <remarks/>
        public string login {
            get {
                return this.loginField;
            }
            set {
                this.loginField = value;
            }
        }
        
        /// <remarks/>
        public string senha {
            get {
                return this.senhaField;
            }
            set {
                this.senhaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<long> servidor_id {
            get {
                return this.servidor_idField;
            }
            set {
                this.servidor_idField = value;
            }
        }
        
        /// <remarks/>
        public string server_ip {
            get {
                return this.server_ipField;
            }
            set {
                this.server_ipField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> server_port {
            get {
                return this.server_portField;
            }
            set {
                this.server_portField = value;
            }
        }
        
        /// <remarks/>
        public string public_key {
            get {
                return this.public_keyField;
            }
            set {
                this.public_keyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> modelo_equipamento {
            get {
                return this.modelo_equipamentoField;
            }
            set {
                this.modelo_equipamentoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> receptor_saida_impressao {
            get {
                return this.receptor_saida_impressaoField;
            }
            set {
                this.receptor_saida_impressaoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> cartao_virtual {
            get {
                return this.cartao_virtualField;
            }
            set {
                this.cartao_virtualField = value;
            }
        }
        
        /// <remarks/>
        public string ultima_interacao {
            get {
                return this.ultima_interacaoField;
            }
            set {
                this.ultima_interacaoField = value;
            }
        }
        
        /// <remarks/>
        public string ultimo_evento {
            get {
                return this.ultimo_eventoField;
            }
            set {
                this.ultimo_eventoField = value;
            }
        }
        
        /// <remarks/>
        public string quantidade_dispositivo {
            get {
                return this.quantidade_dispositivoField;
            }
            set {
                this.quantidade_dispositivoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public string status_mensagem {
            get {
                return this.status_mensagemField;
            }
            set {
                this.status_mensagemField = value;
            }
        }
        
        /// <remarks/>
        public string url_rtsp {
            get {
                return this.url_rtspField;
            }
            set {
                this.url_rtspField = value;
            }
        }
    }
}

#pragma warning restore 1591
