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
    public partial class Configuracao {
        
        private int condominioField;
        
        private string condominio_nomeField;
        
        private int tipo_cartaoField;
        
        private int facility_codeField;
        
        private bool cadastrador_padrao_linearField;
        
        private System.Nullable<int> timeout_passagemField;
        
        private System.Nullable<bool> controle_acessoField;
        
        private System.Nullable<bool> autorizacao_acessoField;
        
        private string ufField;
        
        private System.Nullable<bool> controle_vagasField;
        
        private System.Nullable<int> intervalo_sincronismoField;
        
        private System.Nullable<int> quantidade_dispositivo_escritaField;
        
        private System.Nullable<bool> vagas_ignorar_motoField;
        
        private System.Nullable<bool> facial_moradorField;

        private System.Nullable<bool> facial_visitanteField;

        /// <remarks/>
        public int condominio {
            get {
                return this.condominioField;
            }
            set {
                this.condominioField = value;
            }
        }
        
        /// <remarks/>
        public string condominio_nome {
            get {
                return this.condominio_nomeField;
            }
            set {
                this.condominio_nomeField = value;
            }
        }
        
        /// <remarks/>
        public int tipo_cartao {
            get {
                return this.tipo_cartaoField;
            }
            set {
                this.tipo_cartaoField = value;
            }
        }
        
        /// <remarks/>
        public int facility_code {
            get {
                return this.facility_codeField;
            }
            set {
                this.facility_codeField = value;
            }
        }
        
        /// <remarks/>
        public bool cadastrador_padrao_linear {
            get {
                return this.cadastrador_padrao_linearField;
            }
            set {
                this.cadastrador_padrao_linearField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> timeout_passagem {
            get {
                return this.timeout_passagemField;
            }
            set {
                this.timeout_passagemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> controle_acesso {
            get {
                return this.controle_acessoField;
            }
            set {
                this.controle_acessoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> autorizacao_acesso {
            get {
                return this.autorizacao_acessoField;
            }
            set {
                this.autorizacao_acessoField = value;
            }
        }
        
        /// <remarks/>
        public string uf {
            get {
                return this.ufField;
            }
            set {
                this.ufField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> controle_vagas {
            get {
                return this.controle_vagasField;
            }
            set {
                this.controle_vagasField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> intervalo_sincronismo {
            get {
                return this.intervalo_sincronismoField;
            }
            set {
                this.intervalo_sincronismoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> quantidade_dispositivo_escrita {
            get {
                return this.quantidade_dispositivo_escritaField;
            }
            set {
                this.quantidade_dispositivo_escritaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> vagas_ignorar_moto {
            get {
                return this.vagas_ignorar_motoField;
            }
            set {
                this.vagas_ignorar_motoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> facial_morador {
            get {
                return this.facial_moradorField;
            }
            set {
                this.facial_moradorField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public System.Nullable<bool> facial_visitante
        {
            get
            {
                return this.facial_visitanteField;
            }
            set
            {
                this.facial_visitanteField = value;
            }
        }
    }
}

#pragma warning restore 1591
