#pragma warning disable 1591

namespace MiveMex.WSAcesso {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ResponseAutorizacaoAcesso {
        
        private int numeroRegistroField;
        
        private AutorizacaoAcesso[] listaAutorizacaoAcessoField;
        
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
        public AutorizacaoAcesso[] ListaAutorizacaoAcesso {
            get {
                return this.listaAutorizacaoAcessoField;
            }
            set {
                this.listaAutorizacaoAcessoField = value;
            }
        }
    }
}

#pragma warning restore 1591
