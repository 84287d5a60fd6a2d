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
    public partial class Ocorrencia {
        
        private int ocorrenciaField;
        
        private System.Nullable<int> visitanteField;
        
        private System.Nullable<int> unidadeField;
        
        private System.Nullable<int> moradorField;
        
        private System.Nullable<int> dispositivoField;
        
        private System.Nullable<int> areaField;
        
        private System.Nullable<int> condominioField;
        
        private System.Nullable<System.DateTime> dt_chegadaField;
        
        private System.Nullable<System.DateTime> dt_saidaField;
        
        private System.Nullable<bool> finalizadaField;
        
        private string crachaField;
        
        private System.Nullable<int> pessoaField;
        
        private System.Nullable<int> pessoa_registro_retiradaField;

        /// <remarks/>
        public int ocorrencia {
            get {
                return this.ocorrenciaField;
            }
            set {
                this.ocorrenciaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> visitante {
            get {
                return this.visitanteField;
            }
            set {
                this.visitanteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> unidade {
            get {
                return this.unidadeField;
            }
            set {
                this.unidadeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> morador {
            get {
                return this.moradorField;
            }
            set {
                this.moradorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> dispositivo {
            get {
                return this.dispositivoField;
            }
            set {
                this.dispositivoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> area {
            get {
                return this.areaField;
            }
            set {
                this.areaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> condominio {
            get {
                return this.condominioField;
            }
            set {
                this.condominioField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_chegada {
            get {
                return this.dt_chegadaField;
            }
            set {
                this.dt_chegadaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_saida {
            get {
                return this.dt_saidaField;
            }
            set {
                this.dt_saidaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> finalizada {
            get {
                return this.finalizadaField;
            }
            set {
                this.finalizadaField = value;
            }
        }
        
        /// <remarks/>
        public string cracha {
            get {
                return this.crachaField;
            }
            set {
                this.crachaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> pessoa {
            get {
                return this.pessoaField;
            }
            set {
                this.pessoaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> pessoa_registro_retirada {
            get {
                return this.pessoa_registro_retiradaField;
            }
            set {
                this.pessoa_registro_retiradaField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ResponseOcorrencia {
        
        private int numeroRegistroField;
        
        private Ocorrencia[] listaOcorrenciaField;
        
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
        public Ocorrencia[] ListaOcorrencia {
            get {
                return this.listaOcorrenciaField;
            }
            set {
                this.listaOcorrenciaField = value;
            }
        }
    }
}

#pragma warning restore 1591
