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
    public partial class VisitanteTipo {
        
        private int visitante_tipo_idField;
        
        private int visitante_tipoField;
        
        private object nomeField;
        
        private System.Nullable<bool> cofreField;
        
        private System.Nullable<bool> ativoField;
        
        private System.Nullable<int> ica_grupoField;
        
        private string id_integracaoField;
        
        /// <remarks/>
        public int visitante_tipo_id {
            get {
                return this.visitante_tipo_idField;
            }
            set {
                this.visitante_tipo_idField = value;
            }
        }
        
        /// <remarks/>
        public int visitante_tipo {
            get {
                return this.visitante_tipoField;
            }
            set {
                this.visitante_tipoField = value;
            }
        }
        
        /// <remarks/>
        public object nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> cofre {
            get {
                return this.cofreField;
            }
            set {
                this.cofreField = value;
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
        public System.Nullable<int> ica_grupo {
            get {
                return this.ica_grupoField;
            }
            set {
                this.ica_grupoField = value;
            }
        }
        
        /// <remarks/>
        public string id_integracao {
            get {
                return this.id_integracaoField;
            }
            set {
                this.id_integracaoField = value;
            }
        }
    }
}

#pragma warning restore 1591
