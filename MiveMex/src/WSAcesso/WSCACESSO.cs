namespace MiveMex.WSAcesso {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class AutorizacaoAcesso {
        
        private int condField;
        
        private int autorizacaoField;
        
        private System.Nullable<int> blocoField;
        
        private System.Nullable<int> unidadeField;
        
        private System.Nullable<int> areaField;
        
        private System.Nullable<int> moradorField;
        
        private System.Nullable<int> visitanteField;
        
        private string nomeField;
        
        private string documento_tipoField;
        
        private string documentoField;
        
        private System.Nullable<System.DateTime> dt_inicioField;
        
        private System.Nullable<System.DateTime> dt_fimField;
        
        private System.DateTime dthoraField;
        
        private System.Nullable<int> pessoaField;
        
        private System.Nullable<int> reservaField;
        
        private string obsField;
        
        private string destinoField;
        
        private string autorizado_porField;
        
        private System.Nullable<System.DateTime> autorizado_emField;
        
        private string registrado_porField;
        
        private string area_nomeField;
        
        private bool ativoField;
        
        private System.Nullable<bool> vencidasField;
        
        private int qtdField;
        
        private int destino_tipoField;
        
        private string destino_tipo_filtroField;
        
        private int[] minhasUnidadeField;
        
        private System.Nullable<System.DateTime> dtInicioField;
        
        private System.Nullable<System.DateTime> dtFimField;
        
        private System.Nullable<int> obraField;
        
        private string telefoneField;
        
        private string emailField;
        
        private string documentoCompField;
        
        private string fotoField;
        
        private System.Nullable<int> prestadorTipoField;
        
        private System.Nullable<bool> obraStatusCaField;
        
        private string origemConsultaField;
        
        private string cmdField;
        
        private bool autAcessoMobField;
        
        private string destino_tipo_nomeField;
        
        private System.Nullable<System.DateTime> dataField;
        
        private bool mostraAntEHojeField;
        
        private string anfitriaoConviteField;
        
        private bool apenasValidasField;
        
        private string veiMarcaModeloField;
        
        private string veiCorField;
        
        private string veiPlacaField;
        
        /// <remarks/>
        public int cond {
            get {
                return this.condField;
            }
            set {
                this.condField = value;
            }
        }
        
        /// <remarks/>
        public int autorizacao {
            get {
                return this.autorizacaoField;
            }
            set {
                this.autorizacaoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> bloco {
            get {
                return this.blocoField;
            }
            set {
                this.blocoField = value;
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
        public System.Nullable<int> visitante {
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
        public string documento_tipo {
            get {
                return this.documento_tipoField;
            }
            set {
                this.documento_tipoField = value;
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
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_inicio {
            get {
                return this.dt_inicioField;
            }
            set {
                this.dt_inicioField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_fim {
            get {
                return this.dt_fimField;
            }
            set {
                this.dt_fimField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime dthora {
            get {
                return this.dthoraField;
            }
            set {
                this.dthoraField = value;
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
        public System.Nullable<int> reserva {
            get {
                return this.reservaField;
            }
            set {
                this.reservaField = value;
            }
        }
        
        /// <remarks/>
        public string obs {
            get {
                return this.obsField;
            }
            set {
                this.obsField = value;
            }
        }
        
        /// <remarks/>
        public string destino {
            get {
                return this.destinoField;
            }
            set {
                this.destinoField = value;
            }
        }
        
        /// <remarks/>
        public string autorizado_por {
            get {
                return this.autorizado_porField;
            }
            set {
                this.autorizado_porField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> autorizado_em {
            get {
                return this.autorizado_emField;
            }
            set {
                this.autorizado_emField = value;
            }
        }
        
        /// <remarks/>
        public string registrado_por {
            get {
                return this.registrado_porField;
            }
            set {
                this.registrado_porField = value;
            }
        }
        
        /// <remarks/>
        public string area_nome {
            get {
                return this.area_nomeField;
            }
            set {
                this.area_nomeField = value;
            }
        }
        
        /// <remarks/>
        public bool ativo {
            get {
                return this.ativoField;
            }
            set {
                this.ativoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> vencidas {
            get {
                return this.vencidasField;
            }
            set {
                this.vencidasField = value;
            }
        }
        
        /// <remarks/>
        public int qtd {
            get {
                return this.qtdField;
            }
            set {
                this.qtdField = value;
            }
        }
        
        /// <remarks/>
        public int destino_tipo {
            get {
                return this.destino_tipoField;
            }
            set {
                this.destino_tipoField = value;
            }
        }
        
        /// <remarks/>
        public string destino_tipo_filtro {
            get {
                return this.destino_tipo_filtroField;
            }
            set {
                this.destino_tipo_filtroField = value;
            }
        }
        
        /// <remarks/>
        public int[] minhasUnidade {
            get {
                return this.minhasUnidadeField;
            }
            set {
                this.minhasUnidadeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DtInicio {
            get {
                return this.dtInicioField;
            }
            set {
                this.dtInicioField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DtFim {
            get {
                return this.dtFimField;
            }
            set {
                this.dtFimField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Obra {
            get {
                return this.obraField;
            }
            set {
                this.obraField = value;
            }
        }
        
        /// <remarks/>
        public string Telefone {
            get {
                return this.telefoneField;
            }
            set {
                this.telefoneField = value;
            }
        }
        
        /// <remarks/>
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public string documentoComp {
            get {
                return this.documentoCompField;
            }
            set {
                this.documentoCompField = value;
            }
        }
        
        /// <remarks/>
        public string Foto {
            get {
                return this.fotoField;
            }
            set {
                this.fotoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> PrestadorTipo {
            get {
                return this.prestadorTipoField;
            }
            set {
                this.prestadorTipoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ObraStatusCa {
            get {
                return this.obraStatusCaField;
            }
            set {
                this.obraStatusCaField = value;
            }
        }
        
        /// <remarks/>
        public string OrigemConsulta {
            get {
                return this.origemConsultaField;
            }
            set {
                this.origemConsultaField = value;
            }
        }
        
        /// <remarks/>
        public string cmd {
            get {
                return this.cmdField;
            }
            set {
                this.cmdField = value;
            }
        }
        
        /// <remarks/>
        public bool AutAcessoMob {
            get {
                return this.autAcessoMobField;
            }
            set {
                this.autAcessoMobField = value;
            }
        }
        
        /// <remarks/>
        public string destino_tipo_nome {
            get {
                return this.destino_tipo_nomeField;
            }
            set {
                this.destino_tipo_nomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        /// <remarks/>
        public bool MostraAntEHoje {
            get {
                return this.mostraAntEHojeField;
            }
            set {
                this.mostraAntEHojeField = value;
            }
        }
        
        /// <remarks/>
        public string AnfitriaoConvite {
            get {
                return this.anfitriaoConviteField;
            }
            set {
                this.anfitriaoConviteField = value;
            }
        }
        
        /// <remarks/>
        public bool ApenasValidas {
            get {
                return this.apenasValidasField;
            }
            set {
                this.apenasValidasField = value;
            }
        }
        
        /// <remarks/>
        public string VeiMarcaModelo {
            get {
                return this.veiMarcaModeloField;
            }
            set {
                this.veiMarcaModeloField = value;
            }
        }
        
        /// <remarks/>
        public string VeiCor {
            get {
                return this.veiCorField;
            }
            set {
                this.veiCorField = value;
            }
        }
        
        /// <remarks/>
        public string VeiPlaca {
            get {
                return this.veiPlacaField;
            }
            set {
                this.veiPlacaField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class VeiculoCor {
        
        private int corField;
        
        private string nomeField;
        
        private string nome_caField;
        
        /// <remarks/>
        public int cor {
            get {
                return this.corField;
            }
            set {
                this.corField = value;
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
        public string nome_ca {
            get {
                return this.nome_caField;
            }
            set {
                this.nome_caField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class VeiculoModelo {
        
        private int modeloField;
        
        private System.Nullable<int> marcaField;
        
        private string nomeField;
        
        /// <remarks/>
        public int modelo {
            get {
                return this.modeloField;
            }
            set {
                this.modeloField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> marca {
            get {
                return this.marcaField;
            }
            set {
                this.marcaField = value;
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class VeiculoMarca {
        
        private int marcaField;
        
        private string nomeField;
        
        private string nome_caField;
        
        private int tipoField;
        
        /// <remarks/>
        public int marca {
            get {
                return this.marcaField;
            }
            set {
                this.marcaField = value;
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
        public string nome_ca {
            get {
                return this.nome_caField;
            }
            set {
                this.nome_caField = value;
            }
        }
        
        /// <remarks/>
        public int tipo {
            get {
                return this.tipoField;
            }
            set {
                this.tipoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class VeiculoTipo {
        
        private int tipoField;
        
        private string nomeField;
        
        /// <remarks/>
        public int tipo {
            get {
                return this.tipoField;
            }
            set {
                this.tipoField = value;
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class MoradorTipo {
        
        private int morador_tipoField;
        
        private string nomeField;
        
        private string grupoField;
        
        private int subgrupoField;
        
        private bool ativoField;
        
        /// <remarks/>
        public int morador_tipo {
            get {
                return this.morador_tipoField;
            }
            set {
                this.morador_tipoField = value;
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
        public string grupo {
            get {
                return this.grupoField;
            }
            set {
                this.grupoField = value;
            }
        }
        
        /// <remarks/>
        public int subgrupo {
            get {
                return this.subgrupoField;
            }
            set {
                this.subgrupoField = value;
            }
        }
        
        /// <remarks/>
        public bool ativo {
            get {
                return this.ativoField;
            }
            set {
                this.ativoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class UnidadeOcupante {
        
        private System.Nullable<int> unidade_ocupanteField;
        
        private int unidadeField;
        
        private System.Nullable<int> ocupanteField;
        
        private System.Nullable<System.DateTime> dt_ocupacaoField;
        
        private System.Nullable<System.DateTime> dt_liberacaoField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> unidade_ocupante {
            get {
                return this.unidade_ocupanteField;
            }
            set {
                this.unidade_ocupanteField = value;
            }
        }
        
        /// <remarks/>
        public int unidade {
            get {
                return this.unidadeField;
            }
            set {
                this.unidadeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> ocupante {
            get {
                return this.ocupanteField;
            }
            set {
                this.ocupanteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_ocupacao {
            get {
                return this.dt_ocupacaoField;
            }
            set {
                this.dt_ocupacaoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_liberacao {
            get {
                return this.dt_liberacaoField;
            }
            set {
                this.dt_liberacaoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Unidade {
        
        private int condField;
        
        private int unidadeField;
        
        private int blocoField;
        
        private System.Nullable<int> paiField;
        
        private System.Nullable<int> unidade_locadoraField;
        
        private string nomeField;
        
        private string nome_caField;

        private string ordemField;

        private bool ativoField;
        
        private int statusField;
        
        private System.Nullable<int> total_vagasField;
        
        private System.Nullable<int> vagas_ocupadasField;
        
        private int tipoField;
        
        /// <remarks/>
        public int Cond {
            get {
                return this.condField;
            }
            set {
                this.condField = value;
            }
        }
        
        /// <remarks/>
        public int unidade {
            get {
                return this.unidadeField;
            }
            set {
                this.unidadeField = value;
            }
        }
        
        /// <remarks/>
        public int bloco {
            get {
                return this.blocoField;
            }
            set {
                this.blocoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> pai {
            get {
                return this.paiField;
            }
            set {
                this.paiField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> unidade_locadora {
            get {
                return this.unidade_locadoraField;
            }
            set {
                this.unidade_locadoraField = value;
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
        public string nome_ca {
            get {
                return this.nome_caField;
            }
            set {
                this.nome_caField = value;
            }
        }
        
        /// <remarks/>
        public string ordem {
            get {
                return this.ordemField;
            }
            set {
                this.ordemField = value;
            }
        }

        /// <remarks/>
        public bool ativo {
            get {
                return this.ativoField;
            }
            set {
                this.ativoField = value;
            }
        }
        
        /// <remarks/>
        public int status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> total_vagas {
            get {
                return this.total_vagasField;
            }
            set {
                this.total_vagasField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> vagas_ocupadas {
            get {
                return this.vagas_ocupadasField;
            }
            set {
                this.vagas_ocupadasField = value;
            }
        }
        
        /// <remarks/>
        public int tipo {
            get {
                return this.tipoField;
            }
            set {
                this.tipoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Bloco {
        
        private int condominioField;
        
        private int blocoField;
        
        private string nomeField;
        
        private string nome_caField;
        
        private int tipoField;
        
        private bool ativoField;
        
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
        public int bloco {
            get {
                return this.blocoField;
            }
            set {
                this.blocoField = value;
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
        public string nome_ca {
            get {
                return this.nome_caField;
            }
            set {
                this.nome_caField = value;
            }
        }
        
        /// <remarks/>
        public int tipo {
            get {
                return this.tipoField;
            }
            set {
                this.tipoField = value;
            }
        }
        
        /// <remarks/>
        public bool ativo {
            get {
                return this.ativoField;
            }
            set {
                this.ativoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ResponseMorador {
        private int numeroRegistroField;
        private Morador[] listaMoradorField;
        public int NumeroRegistro {
            get {
                return this.numeroRegistroField;
            }
            set {
                this.numeroRegistroField = value;
            }
        }
        public Morador[] ListaMorador {
            get {
                return this.listaMoradorField;
            }
            set {
                this.listaMoradorField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Morador {
        
        private int moradorField;
        
        private System.Nullable<int> pessoaField;
        
        private System.Nullable<int> veiculoField;
        
        private System.Nullable<int> proprietarioField;
        
        private int unidadeField;
        
        private int tipoField;
        
        private System.Nullable<int> pessoa_insField;
        
        private System.Nullable<int> pessoa_excField;
        
        private System.Nullable<bool> ativoField;
        
        private string matriculaField;
        
        /// <remarks/>
        public int morador {
            get {
                return this.moradorField;
            }
            set {
                this.moradorField = value;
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
        public System.Nullable<int> veiculo {
            get {
                return this.veiculoField;
            }
            set {
                this.veiculoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> proprietario {
            get {
                return this.proprietarioField;
            }
            set {
                this.proprietarioField = value;
            }
        }
        
        /// <remarks/>
        public int unidade {
            get {
                return this.unidadeField;
            }
            set {
                this.unidadeField = value;
            }
        }
        
        /// <remarks/>
        public int tipo {
            get {
                return this.tipoField;
            }
            set {
                this.tipoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> pessoa_ins {
            get {
                return this.pessoa_insField;
            }
            set {
                this.pessoa_insField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> pessoa_exc {
            get {
                return this.pessoa_excField;
            }
            set {
                this.pessoa_excField = value;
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
        public string matricula {
            get {
                return this.matriculaField;
            }
            set {
                this.matriculaField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ResponsePessoa {
        private int numeroRegistroField;
        private Pessoa[] listaPessoaField;
        public int NumeroRegistro {
            get {
                return this.numeroRegistroField;
            }
            set {
                this.numeroRegistroField = value;
            }
        }
        public Pessoa[] ListaPessoa {
            get {
                return this.listaPessoaField;
            }
            set {
                this.listaPessoaField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Pessoa {
        
        private int pessoaField;
        
        private System.Nullable<int> nivelField;
        
        private int unidadeField;
        
        private string nomeField;
        
        private string fotoField;
        
        private bool ativoField;
        
        private string rgField;
        
        private string rg_emissorField;
        
        private string telefone1Field;
        
        private string telefone2Field;
        
        private string emailField;
        
        private System.Nullable<int> tipoField;
        
        private System.Nullable<System.DateTime> dt_nascimentoField;
        
        private System.Nullable<bool> atestado_saudeField;
        
        private string usuarioField;
        
        private string senhaField;
        
        private bool ocultoField;
        
        private string cpfField;
        
        private string matriculaField;
        
        private string sexoField;
        
        private string observacaoField;
        
        /// <remarks/>
        public int pessoa {
            get {
                return this.pessoaField;
            }
            set {
                this.pessoaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> nivel {
            get {
                return this.nivelField;
            }
            set {
                this.nivelField = value;
            }
        }
        
        /// <remarks/>
        public int unidade {
            get {
                return this.unidadeField;
            }
            set {
                this.unidadeField = value;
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
        public bool ativo {
            get {
                return this.ativoField;
            }
            set {
                this.ativoField = value;
            }
        }
        
        /// <remarks/>
        public string rg {
            get {
                return this.rgField;
            }
            set {
                this.rgField = value;
            }
        }
        
        /// <remarks/>
        public string rg_emissor {
            get {
                return this.rg_emissorField;
            }
            set {
                this.rg_emissorField = value;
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
        public string email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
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
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_nascimento {
            get {
                return this.dt_nascimentoField;
            }
            set {
                this.dt_nascimentoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> atestado_saude {
            get {
                return this.atestado_saudeField;
            }
            set {
                this.atestado_saudeField = value;
            }
        }
        
        /// <remarks/>
        public string usuario {
            get {
                return this.usuarioField;
            }
            set {
                this.usuarioField = value;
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
        public bool oculto {
            get {
                return this.ocultoField;
            }
            set {
                this.ocultoField = value;
            }
        }
        
        /// <remarks/>
        public string cpf {
            get {
                return this.cpfField;
            }
            set {
                this.cpfField = value;
            }
        }
        
        /// <remarks/>
        public string matricula {
            get {
                return this.matriculaField;
            }
            set {
                this.matriculaField = value;
            }
        }
        
        /// <remarks/>
        public string sexo {
            get {
                return this.sexoField;
            }
            set {
                this.sexoField = value;
            }
        }
        
        /// <remarks/>
        public string observacao {
            get {
                return this.observacaoField;
            }
            set {
                this.observacaoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Evento {
        
        private int receptorField;
        
        private string receptorNomeField;
        
        private int saidaField;
        
        private string saidaNomeField;
        
        private int moradorField;
        
        private string moradorNomeField;
        
        private string blocoNomeField;
        
        private string unidadeNomeField;
        
        private int dispositivoField;
        
        private string tipoEventoField;
        
        private string dataHoraEventoField;
        
        private string evento1Field;
        
        private System.Nullable<bool> tempoRealField;
        
        private string serialField;
        
        private System.Nullable<int> serialTipoField;
        
        private System.Nullable<int> receptorNumeroField;
        
        private string receptorTipoField;
        
        private System.Nullable<int> saidaNumeroField;
        
        /// <remarks/>
        public int Receptor {
            get {
                return this.receptorField;
            }
            set {
                this.receptorField = value;
            }
        }
        
        /// <remarks/>
        public string ReceptorNome {
            get {
                return this.receptorNomeField;
            }
            set {
                this.receptorNomeField = value;
            }
        }
        
        /// <remarks/>
        public int Saida {
            get {
                return this.saidaField;
            }
            set {
                this.saidaField = value;
            }
        }
        
        /// <remarks/>
        public string SaidaNome {
            get {
                return this.saidaNomeField;
            }
            set {
                this.saidaNomeField = value;
            }
        }
        
        /// <remarks/>
        public int Morador {
            get {
                return this.moradorField;
            }
            set {
                this.moradorField = value;
            }
        }
        
        /// <remarks/>
        public string MoradorNome {
            get {
                return this.moradorNomeField;
            }
            set {
                this.moradorNomeField = value;
            }
        }
        
        /// <remarks/>
        public string BlocoNome {
            get {
                return this.blocoNomeField;
            }
            set {
                this.blocoNomeField = value;
            }
        }
        
        /// <remarks/>
        public string UnidadeNome {
            get {
                return this.unidadeNomeField;
            }
            set {
                this.unidadeNomeField = value;
            }
        }
        
        /// <remarks/>
        public int Dispositivo {
            get {
                return this.dispositivoField;
            }
            set {
                this.dispositivoField = value;
            }
        }
        
        /// <remarks/>
        public string TipoEvento {
            get {
                return this.tipoEventoField;
            }
            set {
                this.tipoEventoField = value;
            }
        }
        
        /// <remarks/>
        public string DataHoraEvento {
            get {
                return this.dataHoraEventoField;
            }
            set {
                this.dataHoraEventoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Evento")]
        public string Evento1 {
            get {
                return this.evento1Field;
            }
            set {
                this.evento1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> TempoReal {
            get {
                return this.tempoRealField;
            }
            set {
                this.tempoRealField = value;
            }
        }
        
        /// <remarks/>
        public string Serial {
            get {
                return this.serialField;
            }
            set {
                this.serialField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SerialTipo {
            get {
                return this.serialTipoField;
            }
            set {
                this.serialTipoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> ReceptorNumero {
            get {
                return this.receptorNumeroField;
            }
            set {
                this.receptorNumeroField = value;
            }
        }
        
        /// <remarks/>
        public string ReceptorTipo {
            get {
                return this.receptorTipoField;
            }
            set {
                this.receptorTipoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SaidaNumero {
            get {
                return this.saidaNumeroField;
            }
            set {
                this.saidaNumeroField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Veiculo {
        
        private int veiculoField;
        
        private System.Nullable<int> unidadeField;
        
        private System.Nullable<int> proprietarioField;
        
        private int tipoField;
        
        private System.Nullable<int> marcaField;
        
        private System.Nullable<int> modeloField;
        
        private System.Nullable<int> corField;
        
        private string fotoField;
        
        private string placaField;
        
        private bool ativoField;
        
        /// <remarks/>
        public int veiculo {
            get {
                return this.veiculoField;
            }
            set {
                this.veiculoField = value;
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
        public System.Nullable<int> proprietario {
            get {
                return this.proprietarioField;
            }
            set {
                this.proprietarioField = value;
            }
        }
        
        /// <remarks/>
        public int tipo {
            get {
                return this.tipoField;
            }
            set {
                this.tipoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> marca {
            get {
                return this.marcaField;
            }
            set {
                this.marcaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> modelo {
            get {
                return this.modeloField;
            }
            set {
                this.modeloField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> cor {
            get {
                return this.corField;
            }
            set {
                this.corField = value;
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
        public string placa {
            get {
                return this.placaField;
            }
            set {
                this.placaField = value;
            }
        }
        
        /// <remarks/>
        public bool ativo {
            get {
                return this.ativoField;
            }
            set {
                this.ativoField = value;
            }
        }
    }
}
