/*
 * Defines seven plain data records (Dispositivo, Grupo, ReceptorSaidaGrupo, ReceptorSaida,
 * Receptor, ComandoModulo and ModuloTipo) that XmlSerializer maps to and from XML elements in the
 * one XML namespace set on every class. Each public property is a bare get/set over a private
 * backing field with no checks, so any value passes straight through, including null strings,
 * negative ids and reversed date ranges. On write, the serializer reads each member and emits an
 * element named after it. On read, it creates an instance and fills members whose element names
 * match. No class holds a reference to another: links such as ica_modulo, ica_receptor or grupo
 * are plain numbers or strings, and any matching between records is left to callers. Value-type
 * members are always written, nullable members marked IsNullable are written as nil when empty,
 * and null strings are left out.
 */
namespace MiveMex.WSAcesso {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Dispositivo {
        
        /// <summary>
        /// Plain int, so it is always written; an instance whose dispositivo was never assigned
        /// goes out as 0 rather than being omitted, and readers cannot tell that 0 from a real key
        /// of 0.
        /// </summary>
        private int dispositivoField;

        /// <summary>
        /// Like every non-nullable int here, a missing element on input leaves this at 0, and text
        /// that is not a valid integer makes deserialization fail for the whole record.
        /// </summary>
        private int condField;

        /// <summary>
        /// Null strings in this and the other string members are omitted on write and come back as
        /// null when absent; an empty element such as cond_nome with no content deserializes to an
        /// empty string instead, so null and empty are distinct states.
        /// </summary>
        private string cond_nomeField;

        /// <summary>
        /// The property over this field is marked IsNullable, so null is written as an element
        /// carrying xsi:nil="true" instead of being dropped; for example null gives a nil morador
        /// element and 5 gives morador with text 5.
        /// </summary>
        private System.Nullable<int> moradorField;

        /// <summary>
        /// Non-nullable although morador itself may be null, so a record with no morador still
        /// sends morador_tipo as 0; consumers need morador's nil state, not this value, to know
        /// whether a link exists.
        /// </summary>
        private int morador_tipoField;

        private string morador_tipo_nomeField;

        /// <summary>
        /// One of several optional link ids (with morador, visitante, pessoa and auto); each can be
        /// null independently, and nothing here requires exactly one of them to be filled.
        /// </summary>
        private System.Nullable<int> unidadeField;

        /// <summary>
        /// Always emitted even when unidade is null, so the pair can read as nil unidade with
        /// unidade_tipo 0.
        /// </summary>
        private int unidade_tipoField;

        private System.Nullable<int> visitanteField;

        /// <summary>
        /// Nullable and marked IsNullable like the other optional ids, so an absent authorisation
        /// round-trips as nil rather than as 0.
        /// </summary>
        private System.Nullable<int> autorizacao_acessoField;

        private string frameField;

        private int tipoField;

        /// <summary>
        /// serial, serial_wiegand and serial_exibicao are three separate strings; setting one never
        /// updates the others, so code that changes a serial must keep the other forms consistent
        /// itself.
        /// </summary>
        private string serialField;

        private string serial_wiegandField;

        private string serial_exibicaoField;

        /// <summary>
        /// Held as a string rather than a number, so leading zeros or non-digit text survive
        /// serialization unchanged.
        /// </summary>
        private string contadorField;

        /// <summary>
        /// Raw bytes of the first fingerprint; the property maps it to base64Binary, so the bytes
        /// 1, 2, 3 travel as the text AQID and deserialize into a fresh three-byte array.
        /// </summary>
        private byte[] fingerprint1Field;

        private byte[] fingerprint2Field;

        /// <summary>
        /// Nullable id kept apart from the two fingerprint arrays; clearing a fingerprint does not
        /// clear this value.
        /// </summary>
        private System.Nullable<int> id_digitalField;

        /// <summary>
        /// Written as true or false on every call; on input XmlConvert rules apply, so 1 and 0 are
        /// accepted alongside true and false.
        /// </summary>
        private bool ativoField;

        /// <summary>
        /// Nullable here, while ModuloTipo.modulo_tipo is a plain int, so copying a value into
        /// ModuloTipo needs a decision for the null case.
        /// </summary>
        private System.Nullable<int> modulo_tipoField;

        private string bloco_nomeField;

        private string unidade_nomeField;

        private string cor_nomeField;

        private string identificadorField;

        private string marca_nomeField;

        private string placaField;

        private string nomeField;

        private string modeloField;

        private string card_numberField;

        private string grupoField;

        private string grupo_nomeField;

        private string tipo_nomeField;

        /// <summary>
        /// dt_ini and dt_fim are independent nullable timestamps; no code here checks that dt_ini
        /// comes before dt_fim, so a reversed range is stored and sent as given.
        /// </summary>
        private System.Nullable<System.DateTime> dt_iniField;

        private System.Nullable<System.DateTime> dt_fimField;

        /// <summary>
        /// Nullable, so a record that has never been used can send nil here instead of a
        /// placeholder date.
        /// </summary>
        private System.Nullable<System.DateTime> dt_ultimo_acessoField;

        /// <summary>
        /// usuario_insercao and usuario_delecao are separate nullable ids; the matching name
        /// strings pessoa_ins_nome and pessoa_del_nome are not derived from them and can disagree.
        /// </summary>
        private System.Nullable<int> usuario_insercaoField;

        private System.Nullable<int> usuario_delecaoField;

        private string pessoa_ins_nomeField;

        private string pessoa_del_nomeField;

        private string grupo_rec_nomeField;

        /// <summary>
        /// Another optional timestamp; XmlSerializer writes DateTime by its Kind, adding Z for UTC
        /// values, a local offset for Local and nothing for Unspecified, so the Kind set by the
        /// caller changes the text sent.
        /// </summary>
        private System.Nullable<System.DateTime> dthoraField;

        /// <summary>
        /// Nullable here, whereas Grupo.ica_grupo is a plain int; a Dispositivo can lack a group
        /// while a Grupo always carries its id.
        /// </summary>
        private System.Nullable<int> ica_grupoField;

        /// <summary>
        /// operacao is an int while int_operacao is a string; they are independent members and
        /// neither is computed from the other.
        /// </summary>
        private int operacaoField;

        private System.Nullable<int> blocoField;

        private string receptoraField;

        private string int_operacaoField;

        /// <summary>
        /// Numeric code stored separately from int_status_nome; assigning one never refreshes the
        /// other.
        /// </summary>
        private int int_statusField;

        private string int_status_nomeField;

        private System.Nullable<System.DateTime> dt_updateField;

        /// <summary>
        /// Kept as an ordinary string and written into the XML exactly as held whenever it is not
        /// null.
        /// </summary>
        private string senhaField;

        private string filtro_textoField;

        /// <summary>
        /// status and status_nome, like int_status and int_status_nome, pair a number with a text
        /// that this class never keeps in step.
        /// </summary>
        private int statusField;

        private string status_nomeField;

        private string filtro_historico_acessoField;

        private string edtField;

        /// <summary>
        /// Plain int here, while modulo_tipo is nullable; a record with no module still sends
        /// ica_modulo as 0.
        /// </summary>
        private int ica_moduloField;

        /// <summary>
        /// Quality values are stored apart from fingerprint1 and fingerprint2; setting a
        /// fingerprint to null leaves its quality value in place.
        /// </summary>
        private System.Nullable<int> qualidade_fingerprint1Field;

        private System.Nullable<int> qualidade_fingerprint2Field;

        private string qualidade_fp_nomeField;

        /// <summary>
        /// The only Nullable&lt;long&gt; in the record; a value such as 3000000000 fits here but is
        /// larger than the int members can hold, so it cannot be moved into them without overflow.
        /// </summary>
        private System.Nullable<long> device_idField;

        private string modulo_nomeField;

        /// <summary>
        /// Always sent; read together with ultimo_sincronismo, which may be nil while this is true
        /// or false.
        /// </summary>
        private bool sincronizadoField;

        /// <summary>
        /// Backs the capitalised Foto property; XmlSerializer names the element after the property,
        /// so on the wire it is Foto, and renaming that property changes the element name the other
        /// side must match.
        /// </summary>
        private string fotoField;

        private System.Nullable<System.DateTime> ultimo_sincronismoField;

        private string versaoField;

        private string modulo_ipField;

        private string filtro_cadastro_acessoField;

        private string filtro_pessoa_veiculoField;

        /// <summary>
        /// Nullable group id for the morador link, separate from ica_grupo and the string grupo,
        /// with no rule here tying the three together.
        /// </summary>
        private System.Nullable<int> morador_grupoField;

        private System.Nullable<int> sem_tipo_dispositivoField;

        /// <summary>
        /// comFoto is a string while comFotoSemDisp is an int, so their values use different
        /// representations and cannot be compared directly.
        /// </summary>
        private string comFotoField;

        private string fotoPessoaField;

        private string fotoAutoField;

        private System.Nullable<int> pessoaField;

        private System.Nullable<int> autoField;

        /// <summary>
        /// Nullable&lt;bool&gt; gives three states: true, false, or nil when not set.
        /// </summary>
        private System.Nullable<bool> visivelField;

        /// <summary>
        /// Non-nullable, so it is written as 0 when no value was assigned.
        /// </summary>
        private int comFotoSemDispField;

        /// <summary>
        /// Three-state like visivel; atalho_nome and atalho_validade can be filled or empty
        /// regardless of this flag.
        /// </summary>
        private System.Nullable<bool> atalhoField;

        private string atalho_nomeField;

        private System.Nullable<int> atalho_validadeField;

        /// <summary>
        /// qualidadeDe and qualidadeAte are independent nullable bounds; nothing checks that
        /// qualidadeDe does not exceed qualidadeAte, so a range of 80 to 20 is stored unchanged.
        /// </summary>
        private System.Nullable<int> qualidadeDeField;

        private System.Nullable<int> qualidadeAteField;

        /// <summary>
        /// The only public field in the record, with no property over it; XmlSerializer serializes
        /// public fields too, so it appears as an element when not null, and [Serializable] runtime
        /// serialization stores it along with the private fields.
        /// </summary>
        public string LeituraIDUsuario;

        /// <remarks/>
        public int dispositivo {
            get {
                return this.dispositivoField;
            }
            set {
                this.dispositivoField = value;
            }
        }
        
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
        public string cond_nome {
            get {
                return this.cond_nomeField;
            }
            set {
                this.cond_nomeField = value;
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
        public int morador_tipo {
            get {
                return this.morador_tipoField;
            }
            set {
                this.morador_tipoField = value;
            }
        }
        
        /// <remarks/>
        public string morador_tipo_nome {
            get {
                return this.morador_tipo_nomeField;
            }
            set {
                this.morador_tipo_nomeField = value;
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
        public int unidade_tipo {
            get {
                return this.unidade_tipoField;
            }
            set {
                this.unidade_tipoField = value;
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
        public System.Nullable<int> autorizacao_acesso {
            get {
                return this.autorizacao_acessoField;
            }
            set {
                this.autorizacao_acessoField = value;
            }
        }
        
        /// <remarks/>
        public string frame {
            get {
                return this.frameField;
            }
            set {
                this.frameField = value;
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
        public string serial {
            get {
                return this.serialField;
            }
            set {
                this.serialField = value;
            }
        }
        
        /// <remarks/>
        public string serial_wiegand {
            get {
                return this.serial_wiegandField;
            }
            set {
                this.serial_wiegandField = value;
            }
        }
        
        /// <remarks/>
        public string serial_exibicao {
            get {
                return this.serial_exibicaoField;
            }
            set {
                this.serial_exibicaoField = value;
            }
        }
        
        /// <remarks/>
        public string contador {
            get {
                return this.contadorField;
            }
            set {
                this.contadorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] fingerprint1 {
            // Returns the stored array itself, not a copy, so writing to its bytes through this
            // reference changes the record's fingerprint as well.
            get {
                return this.fingerprint1Field;
            }
            set {
                // Keeps the caller's array reference; later changes the caller makes to that array
                // show up in this record.
                this.fingerprint1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] fingerprint2 {
            // Same sharing as fingerprint1: the stored array is handed out directly.
            get {
                return this.fingerprint2Field;
            }
            set {
                this.fingerprint2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> id_digital {
            get {
                return this.id_digitalField;
            }
            set {
                this.id_digitalField = value;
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
        public System.Nullable<int> modulo_tipo {
            get {
                return this.modulo_tipoField;
            }
            set {
                this.modulo_tipoField = value;
            }
        }
        
        /// <remarks/>
        public string bloco_nome {
            get {
                return this.bloco_nomeField;
            }
            set {
                this.bloco_nomeField = value;
            }
        }
        
        /// <remarks/>
        public string unidade_nome {
            get {
                return this.unidade_nomeField;
            }
            set {
                this.unidade_nomeField = value;
            }
        }
        
        /// <remarks/>
        public string cor_nome {
            get {
                return this.cor_nomeField;
            }
            set {
                this.cor_nomeField = value;
            }
        }
        
        /// <remarks/>
        public string identificador {
            get {
                return this.identificadorField;
            }
            set {
                this.identificadorField = value;
            }
        }
        
        /// <remarks/>
        public string marca_nome {
            get {
                return this.marca_nomeField;
            }
            set {
                this.marca_nomeField = value;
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
        public string nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }
        
        /// <remarks/>
        public string modelo {
            get {
                return this.modeloField;
            }
            set {
                this.modeloField = value;
            }
        }
        
        /// <remarks/>
        public string card_number {
            get {
                return this.card_numberField;
            }
            set {
                this.card_numberField = value;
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
        public string grupo_nome {
            get {
                return this.grupo_nomeField;
            }
            set {
                this.grupo_nomeField = value;
            }
        }
        
        /// <remarks/>
        public string tipo_nome {
            get {
                return this.tipo_nomeField;
            }
            set {
                this.tipo_nomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_ini {
            get {
                // No conversion on read; the DateTime comes back with whatever Kind the serializer
                // or caller gave it.
                return this.dt_iniField;
            }
            set {
                this.dt_iniField = value;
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
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_ultimo_acesso {
            get {
                return this.dt_ultimo_acessoField;
            }
            set {
                this.dt_ultimo_acessoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> usuario_insercao {
            get {
                return this.usuario_insercaoField;
            }
            set {
                this.usuario_insercaoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> usuario_delecao {
            get {
                return this.usuario_delecaoField;
            }
            set {
                this.usuario_delecaoField = value;
            }
        }
        
        /// <remarks/>
        public string pessoa_ins_nome {
            get {
                return this.pessoa_ins_nomeField;
            }
            set {
                this.pessoa_ins_nomeField = value;
            }
        }
        
        /// <remarks/>
        public string pessoa_del_nome {
            get {
                return this.pessoa_del_nomeField;
            }
            set {
                this.pessoa_del_nomeField = value;
            }
        }
        
        /// <remarks/>
        public string grupo_rec_nome {
            get {
                return this.grupo_rec_nomeField;
            }
            set {
                this.grupo_rec_nomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dthora {
            get {
                return this.dthoraField;
            }
            set {
                this.dthoraField = value;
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
        public int operacao {
            get {
                return this.operacaoField;
            }
            set {
                this.operacaoField = value;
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
        public string receptora {
            get {
                return this.receptoraField;
            }
            set {
                this.receptoraField = value;
            }
        }
        
        /// <remarks/>
        public string int_operacao {
            get {
                return this.int_operacaoField;
            }
            set {
                this.int_operacaoField = value;
            }
        }
        
        /// <remarks/>
        public int int_status {
            get {
                return this.int_statusField;
            }
            set {
                this.int_statusField = value;
            }
        }
        
        /// <remarks/>
        public string int_status_nome {
            get {
                return this.int_status_nomeField;
            }
            set {
                this.int_status_nomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> dt_update {
            get {
                return this.dt_updateField;
            }
            set {
                this.dt_updateField = value;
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
        public string filtro_texto {
            get {
                return this.filtro_textoField;
            }
            set {
                this.filtro_textoField = value;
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
        public string status_nome {
            get {
                return this.status_nomeField;
            }
            set {
                this.status_nomeField = value;
            }
        }
        
        /// <remarks/>
        public string filtro_historico_acesso {
            get {
                return this.filtro_historico_acessoField;
            }
            set {
                this.filtro_historico_acessoField = value;
            }
        }
        
        /// <remarks/>
        public string edt {
            get {
                return this.edtField;
            }
            set {
                this.edtField = value;
            }
        }
        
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
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> qualidade_fingerprint1 {
            get {
                return this.qualidade_fingerprint1Field;
            }
            set {
                this.qualidade_fingerprint1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> qualidade_fingerprint2 {
            get {
                return this.qualidade_fingerprint2Field;
            }
            set {
                this.qualidade_fingerprint2Field = value;
            }
        }
        
        /// <remarks/>
        public string qualidade_fp_nome {
            get {
                return this.qualidade_fp_nomeField;
            }
            set {
                this.qualidade_fp_nomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<long> device_id {
            get {
                // Returned as stored; callers must check HasValue before reading Value, or the
                // Nullable access throws.
                return this.device_idField;
            }
            set {
                this.device_idField = value;
            }
        }
        
        /// <remarks/>
        public string modulo_nome {
            get {
                return this.modulo_nomeField;
            }
            set {
                this.modulo_nomeField = value;
            }
        }
        
        /// <remarks/>
        public bool sincronizado {
            get {
                return this.sincronizadoField;
            }
            set {
                this.sincronizadoField = value;
            }
        }
        
        /// <remarks/>
        public string Foto {
            get {
                // The Foto getter reads fotoField; fotoPessoa and fotoAuto are separate strings
                // and are not used to fill it.
                return this.fotoField;
            }
            set {
                this.fotoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> ultimo_sincronismo {
            get {
                return this.ultimo_sincronismoField;
            }
            set {
                this.ultimo_sincronismoField = value;
            }
        }
        
        /// <remarks/>
        public string versao {
            get {
                return this.versaoField;
            }
            set {
                this.versaoField = value;
            }
        }
        
        /// <remarks/>
        public string modulo_ip {
            get {
                return this.modulo_ipField;
            }
            set {
                this.modulo_ipField = value;
            }
        }
        
        /// <remarks/>
        public string filtro_cadastro_acesso {
            get {
                return this.filtro_cadastro_acessoField;
            }
            set {
                this.filtro_cadastro_acessoField = value;
            }
        }
        
        /// <remarks/>
        public string filtro_pessoa_veiculo {
            get {
                return this.filtro_pessoa_veiculoField;
            }
            set {
                this.filtro_pessoa_veiculoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> morador_grupo {
            get {
                return this.morador_grupoField;
            }
            set {
                this.morador_grupoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> sem_tipo_dispositivo {
            get {
                return this.sem_tipo_dispositivoField;
            }
            set {
                this.sem_tipo_dispositivoField = value;
            }
        }
        
        /// <remarks/>
        public string comFoto {
            get {
                return this.comFotoField;
            }
            set {
                this.comFotoField = value;
            }
        }
        
        /// <remarks/>
        public string fotoPessoa {
            get {
                return this.fotoPessoaField;
            }
            set {
                this.fotoPessoaField = value;
            }
        }
        
        /// <remarks/>
        public string fotoAuto {
            get {
                return this.fotoAutoField;
            }
            set {
                this.fotoAutoField = value;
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
        public System.Nullable<int> auto {
            get {
                return this.autoField;
            }
            set {
                this.autoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> visivel {
            get {
                return this.visivelField;
            }
            set {
                this.visivelField = value;
            }
        }
        
        /// <remarks/>
        public int comFotoSemDisp {
            get {
                return this.comFotoSemDispField;
            }
            set {
                this.comFotoSemDispField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> atalho {
            get {
                return this.atalhoField;
            }
            set {
                this.atalhoField = value;
            }
        }
        
        /// <remarks/>
        public string atalho_nome {
            get {
                return this.atalho_nomeField;
            }
            set {
                this.atalho_nomeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> atalho_validade {
            get {
                return this.atalho_validadeField;
            }
            set {
                this.atalho_validadeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> qualidadeDe {
            get {
                return this.qualidadeDeField;
            }
            set {
                this.qualidadeDeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> qualidadeAte {
            get {
                return this.qualidadeAteField;
            }
            set {
                this.qualidadeAteField = value;
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Grupo {
        
        /// <summary>
        /// Plain int, unlike the nullable ica_grupo in Dispositivo, so every Grupo is written with
        /// an id, and one never set goes out as 0.
        /// </summary>
        private int ica_grupoField;

        private int condField;

        /// <summary>
        /// Free-form string; the same element name in Receptor is also a string, and nothing here
        /// limits it to fixed values.
        /// </summary>
        private string receptor_tipoField;

        private string nomeField;

        private bool ativoField;

        /// <summary>
        /// Nullable&lt;bool&gt; here but Nullable&lt;int&gt; in Dispositivo, so the same element
        /// name carries different XML types in the two records and values cannot be copied across
        /// without conversion.
        /// </summary>
        private System.Nullable<bool> visitanteField;

        private int fabricanteField;

        /// <summary>
        /// fabricante and cadastradora_fabricante are two independent ints, each written as 0 when
        /// not assigned.
        /// </summary>
        private int cadastradora_fabricanteField;

        /// <summary>
        /// A short, limited to the range -32768 to 32767; an incoming value such as 40000 cannot be
        /// parsed into it and makes deserialization of the record fail.
        /// </summary>
        private short antipassbackField;

        /// <summary>
        /// Three-state flag like visitante: nil when not set, otherwise true or false.
        /// </summary>
        private System.Nullable<bool> baixa_cofreField;

        /// <remarks/>
        public int ica_grupo {
            get {
                return this.ica_grupoField;
            }
            set {
                this.ica_grupoField = value;
            }
        }
        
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
        public string receptor_tipo {
            get {
                return this.receptor_tipoField;
            }
            set {
                this.receptor_tipoField = value;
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
        public System.Nullable<bool> visitante {
            get {
                return this.visitanteField;
            }
            set {
                this.visitanteField = value;
            }
        }
        
        /// <remarks/>
        public int fabricante {
            get {
                return this.fabricanteField;
            }
            set {
                this.fabricanteField = value;
            }
        }
        
        /// <remarks/>
        public int cadastradora_fabricante {
            get {
                return this.cadastradora_fabricanteField;
            }
            set {
                this.cadastradora_fabricanteField = value;
            }
        }
        
        /// <remarks/>
        public short antipassback {
            get {
                return this.antipassbackField;
            }
            set {
                this.antipassbackField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> baixa_cofre {
            get {
                return this.baixa_cofreField;
            }
            set {
                this.baixa_cofreField = value;
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ReceptorSaidaGrupo {
        
        /// <summary>
        /// Holds only three ints and no nullable members, so all three elements are always written,
        /// defaulting to 0.
        /// </summary>
        private int receptor_saida_grupoField;

        private int receptor_saidaField;

        /// <summary>
        /// An int here, whereas Dispositivo.grupo is a string, so matching the two needs a
        /// conversion, for example parsing the text 7 to the number 7, which fails for non-numeric
        /// text.
        /// </summary>
        private int grupoField;

        /// <remarks/>
        public int receptor_saida_grupo {
            get {
                return this.receptor_saida_grupoField;
            }
            set {
                this.receptor_saida_grupoField = value;
            }
        }
        
        /// <remarks/>
        public int receptor_saida {
            get {
                return this.receptor_saidaField;
            }
            set {
                this.receptor_saidaField = value;
            }
        }
        
        /// <remarks/>
        public int grupo {
            get {
                return this.grupoField;
            }
            set {
                this.grupoField = value;
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ReceptorSaida {
        
        /// <summary>
        /// Key of the record, always written; 0 when never assigned.
        /// </summary>
        private int ica_receptor_saidaField;

        private int ica_receptorField;

        /// <summary>
        /// Any string is accepted; no check limits it to particular direction values.
        /// </summary>
        private string direcaoField;

        private string nomeField;

        private int saidaField;

        /// <summary>
        /// aciona_rele and rele are independent, so rele keeps its number even when aciona_rele is
        /// false; code that acts on the relay has to test the flag itself.
        /// </summary>
        private bool aciona_releField;

        private int releField;

        /// <summary>
        /// The one nullable member of ReceptorSaida; null is sent as nil, unlike the other ids
        /// here, which always send a number.
        /// </summary>
        private System.Nullable<int> ica_receptor_saida_acionamentoField;

        /// <summary>
        /// This and the following bool flags are each written as true or false on every
        /// serialization and default to false on a new instance.
        /// </summary>
        private bool valida_atestadoField;

        private bool cofreField;

        private bool baixa_visitanteField;

        private bool acionamento_autorizacao_acessoField;

        /// <summary>
        /// New instances start with ativo false, so a ReceptorSaida built in code is inactive until
        /// it is set.
        /// </summary>
        private bool ativoField;

        private bool alerta_sonoroField;

        private bool marca_acessoField;

        /// <remarks/>
        public int ica_receptor_saida {
            get {
                return this.ica_receptor_saidaField;
            }
            set {
                this.ica_receptor_saidaField = value;
            }
        }
        
        /// <remarks/>
        public int ica_receptor {
            get {
                return this.ica_receptorField;
            }
            set {
                this.ica_receptorField = value;
            }
        }
        
        /// <remarks/>
        public string direcao {
            get {
                return this.direcaoField;
            }
            set {
                this.direcaoField = value;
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
        public int saida {
            get {
                return this.saidaField;
            }
            set {
                this.saidaField = value;
            }
        }
        
        /// <remarks/>
        public bool aciona_rele {
            get {
                return this.aciona_releField;
            }
            set {
                this.aciona_releField = value;
            }
        }
        
        /// <remarks/>
        public int rele {
            get {
                return this.releField;
            }
            set {
                this.releField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> ica_receptor_saida_acionamento {
            get {
                return this.ica_receptor_saida_acionamentoField;
            }
            set {
                this.ica_receptor_saida_acionamentoField = value;
            }
        }
        
        /// <remarks/>
        public bool valida_atestado {
            get {
                return this.valida_atestadoField;
            }
            set {
                this.valida_atestadoField = value;
            }
        }
        
        /// <remarks/>
        public bool cofre {
            get {
                return this.cofreField;
            }
            set {
                this.cofreField = value;
            }
        }
        
        /// <remarks/>
        public bool baixa_visitante {
            get {
                return this.baixa_visitanteField;
            }
            set {
                this.baixa_visitanteField = value;
            }
        }
        
        /// <remarks/>
        public bool acionamento_autorizacao_acesso {
            get {
                return this.acionamento_autorizacao_acessoField;
            }
            set {
                this.acionamento_autorizacao_acessoField = value;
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
        public bool alerta_sonoro {
            get {
                return this.alerta_sonoroField;
            }
            set {
                this.alerta_sonoroField = value;
            }
        }
        
        /// <remarks/>
        public bool marca_acesso {
            get {
                return this.marca_acessoField;
            }
            set {
                this.marca_acessoField = value;
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Receptor {
        
        /// <summary>
        /// Key of the record; Receptor carries only non-nullable ints, a bool and strings, so only
        /// nome and receptor_tipo can ever be missing from the XML.
        /// </summary>
        private int ica_receptorField;

        /// <summary>
        /// Plain int link to a module id; nothing here checks that a module with that id exists.
        /// </summary>
        private int ica_moduloField;

        private string receptor_tipoField;

        /// <summary>
        /// Separate from ica_receptor; both are ints with no relation enforced between them.
        /// </summary>
        private int receptor_numeroField;

        private string nomeField;

        private bool ativoField;

        /// <remarks/>
        public int ica_receptor {
            get {
                return this.ica_receptorField;
            }
            set {
                this.ica_receptorField = value;
            }
        }
        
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
        public string receptor_tipo {
            get {
                return this.receptor_tipoField;
            }
            set {
                this.receptor_tipoField = value;
            }
        }
        
        /// <remarks/>
        public int receptor_numero {
            get {
                return this.receptor_numeroField;
            }
            set {
                this.receptor_numeroField = value;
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
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ComandoModulo {
        
        /// <summary>
        /// Key of the command record; written as 0 when never assigned.
        /// </summary>
        private int ica_comando_moduloField;

        private int ica_moduloField;

        /// <summary>
        /// A string here even though ica_modulo and ica_comando_modulo are ints, so it is carried
        /// as text with no numeric parsing.
        /// </summary>
        private string ica_comandoField;

        private string resultadoField;

        /// <summary>
        /// Non-nullable DateTime, so a new instance holds DateTime.MinValue and writes it as
        /// 0001-01-01T00:00:00 rather than leaving the element out.
        /// </summary>
        private System.DateTime dt_inicioField;

        /// <summary>
        /// Also non-nullable, so an unfinished command cannot send an empty end time; it goes out
        /// as DateTime.MinValue unless a value is assigned.
        /// </summary>
        private System.DateTime dt_fimField;

        /// <summary>
        /// Numeric status only; ComandoModulo has no matching name string.
        /// </summary>
        private int statusField;

        /// <summary>
        /// Non-nullable user id, sent as 0 when none was assigned.
        /// </summary>
        private int usuarioField;

        /// <summary>
        /// Free text with no structure checked here; parsing it is up to whoever reads the command.
        /// </summary>
        private string parametroField;

        /// <remarks/>
        public int ica_comando_modulo {
            get {
                return this.ica_comando_moduloField;
            }
            set {
                this.ica_comando_moduloField = value;
            }
        }
        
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
        public string ica_comando {
            get {
                return this.ica_comandoField;
            }
            set {
                this.ica_comandoField = value;
            }
        }
        
        /// <remarks/>
        public string resultado {
            get {
                return this.resultadoField;
            }
            set {
                this.resultadoField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime dt_inicio {
            get {
                // Returns the stored value as is; the DateTime Kind given by the setter decides
                // whether an offset or Z is written.
                return this.dt_inicioField;
            }
            set {
                this.dt_inicioField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime dt_fim {
            get {
                return this.dt_fimField;
            }
            set {
                this.dt_fimField = value;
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
        public int usuario {
            get {
                return this.usuarioField;
            }
            set {
                this.usuarioField = value;
            }
        }
        
        /// <remarks/>
        public string parametro {
            get {
                return this.parametroField;
            }
            set {
                this.parametroField = value;
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class ModuloTipo {
        
        /// <summary>
        /// Always written; here it is a plain int, while Dispositivo.modulo_tipo allows null.
        /// </summary>
        private int modulo_tipoField;

        /// <summary>
        /// Omitted from the XML when null, so a ModuloTipo can round-trip with only its number.
        /// </summary>
        private string nomeField;

        /// <remarks/>
        public int modulo_tipo {
            get {
                return this.modulo_tipoField;
            }
            set {
                this.modulo_tipoField = value;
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
}
