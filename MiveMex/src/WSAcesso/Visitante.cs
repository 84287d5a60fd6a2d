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
    public partial class Visitante {
        
        private int visitanteField;
        
        private string nomeField;
        
        private string fotoField;
        
        private string documentoField;
        
        private string documento_tipoField;
        
        private string documento_ufField;
        
        private string telefone1Field;
        
        private string telefone2Field;
        
        private System.Nullable<int> tipoField;
        
        private string emailField;
        
        private string obs_moradorField;
        
        private string obs_portariaField;
        
        private System.Nullable<bool> ativoField;
        
        private System.Nullable<bool> autorizaVeiculoField;
        
        private System.Nullable<bool> dentroCondominioField;
        
        private string empresaField;
        
        private System.Nullable<int> ultima_unidade_visitadaField;
        
        private string ultimo_veiculo_marcamodeloField;
        
        private string ultimo_veiculo_corField;
        
        private string ultimo_veiculo_placaField;
        
        private System.Nullable<System.DateTime> dthora_ultima_visitaField;

        private System.Nullable<System.DateTime> ult_visita_dt_iniField;

        private System.Nullable<System.DateTime> ult_visita_dt_fimField;
        
        private System.Nullable<bool> ult_visita_finalizadaField;

        /// <remarks/>
        public int visitante {
            get {
                return this.visitanteField;
            }
            set {
                this.visitanteField = value;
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
        public string foto {
            get {
                return this.fotoField;
            }
            set {
                this.fotoField = value;
            }
        }
        
        /// <remarks/>
        public string documento {
            get {
                return this.documentoField;
            }
            set {
                this.documentoField = value;
            }
        }
        
        /// <remarks/>
        public string documento_tipo {
            get {
                return this.documento_tipoField;
            }
            set {
                this.documento_tipoField = value;
            }
        }
        
        /// <remarks/>
        public string documento_uf {
            get {
                return this.documento_ufField;
            }
            set {
                this.documento_ufField = value;
            }
        }
        
        /// <remarks/>
        public string telefone1 {
            get {
                return this.telefone1Field;
            }
            set {
                this.telefone1Field = value;
            }
        }
        
        /// <remarks/>
        public string telefone2 {
            get {
                return this.telefone2Field;
            }
            set {
                this.telefone2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> tipo {
            get {
                return this.tipoField;
            }
            set {
                this.tipoField = value;
            }
        }
        
        /// <remarks/>
        public string email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public string obs_morador {
            get {
                return this.obs_moradorField;
            }
            set {
                this.obs_moradorField = value;
            }
        }
        
        /// <remarks/>
        public string obs_portaria {
            get {
                return this.obs_portariaField;
            }
            set {
                this.obs_portariaField = value;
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
        public System.Nullable<bool> autorizaVeiculo {
            get {
                return this.autorizaVeiculoField;
            }
            set {
                this.autorizaVeiculoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> dentroCondominio {
            get {
                return this.dentroCondominioField;
            }
            set {
                this.dentroCondominioField = value;
            }
        }
        
        /// <remarks/>
        public string empresa {
            get {
                return this.empresaField;
            }
            set {
                this.empresaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> ultima_unidade_visitada {
            get {
                return this.ultima_unidade_visitadaField;
            }
            set {
                this.ultima_unidade_visitadaField = value;
            }
        }
        
        /// <remarks/>
        public string ultimo_veiculo_marcamodelo {
            get {
                return this.ultimo_veiculo_marcamodeloField;
            }
            set {
                this.ultimo_veiculo_marcamodeloField = value;
            }
        }
        
        /// <remarks/>
        public string ultimo_veiculo_cor {
            get {
                return this.ultimo_veiculo_corField;
            }
            set {
                this.ultimo_veiculo_corField = value;
            }
        }
        
        /// <remarks/>
        public string ultimo_veiculo_placa {
            get {
                return this.ultimo_veiculo_placaField;
            }
            set {
                this.ultimo_veiculo_placaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dthora_ultima_visita {
            get {
                return this.dthora_ultima_visitaField;
            }
            set {
                this.dthora_ultima_visitaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> ult_visita_dt_ini {
            get {
                return this.ult_visita_dt_iniField;
            }
            set {
                this.ult_visita_dt_iniField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> ult_visita_dt_fim {
            get {
                return this.ult_visita_dt_fimField;
            }
            set {
                this.ult_visita_dt_fimField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ult_visita_finalizada {
            get {
                return this.ult_visita_finalizadaField;
            }
            set {
                this.ult_visita_finalizadaField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ResponseVisitante {
        
        private int numeroRegistroField;
        
        private Visitante[] listaVisitanteField;
        
        /// <remarks/>
        public int NumeroRegistro {
            get {
                return this.numeroRegistroField;
            }
            set {
                this.numeroRegistroField = value;
            }
        }
        
        /// <remarks/>
        public Visitante[] ListaVisitante {
            get {
                return this.listaVisitanteField;
            }
            set {
                this.listaVisitanteField = value;
            }
        }
    }
}

#pragma warning restore 1591
