/*
 * Wraps each operation of the central SOAP service in a synchronous method. The method packs its
 * arguments, in signature order, into an object array and hands them, with the operation's name,
 * to SoapHttpClientProtocol.Invoke. Invoke builds the envelope, posts it to Url and returns the
 * reply's parts. results[0] is the operation's return value, cast to the declared type; void
 * operations discard the reply. The call blocks the calling thread until the reply comes or the
 * protocol's Timeout runs out. It throws SoapException on a SOAP fault and WebException on a
 * transport error.
 */
#pragma warning disable 1591

namespace MiveMex.WSAcesso {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;

    /// <summary>
    /// SOAP client of the central web service (document/literal, namespace http://tempuri.org/).
    /// Its address is the MiveMex_WSAcesso_WSAcessoV3 setting; each operation posts one request and
    /// returns what the service answers.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="WSAcessoV3Soap", Namespace="http://tempuri.org/")]
    public partial class WSAcessoV3 : SoapHttpClientProtocol {

        /// <summary>
        /// Url is read from the application settings when each instance is built. An instance keeps
        /// that address even if the setting changes later, and it can be pointed elsewhere by
        /// assigning Url.
        /// </summary>
        public WSAcessoV3() {
            this.Url = global::MiveMex.Properties.Settings.Default.MiveMex_WSAcesso_WSAcessoV3;
        }

        /// <summary>
        /// Invoke looks this method up by the name string, so the string must match the C# method
        /// name. The attribute's action URI goes out as the SOAPAction header, and its namespaces
        /// qualify the request and reply wrapper elements.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getDtHora", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string getDtHora(Requisicao requisicao) {
            // Wrapped style: the request element is named after the operation, and each
            // parameter's name, here requisicao, becomes a child element. Renaming a parameter
            // therefore changes the message.
            object[] results = this.Invoke("getDtHora", new object[] { requisicao });
            // The service's date and time arrive as a string, and this method returns it unparsed.
            return ((string)(results[0]));
        }

        /// <summary>
        /// Returns a single Configuracao read from the reply element. XmlSerializer fills only the
        /// members that type declares and skips reply elements it does not know, without raising an
        /// error.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getConfiguracao", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Configuracao getConfiguracao(Requisicao requisicao) {
            object[] results = this.Invoke("getConfiguracao", new object[] { requisicao });
            return ((Configuracao)(results[0]));
        }

        /// <summary>
        /// The commands come back as WSAcesso.ComandoModulo. The implicit operator in
        /// ComandoModulo.cs turns each one into the Sincronismo ComandoModulo that the device
        /// controllers take, copying its nine fields.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaComandoModulos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ComandoModulo[] getListaComandoModulos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaComandoModulos", new object[] { requisicao });
            return ((ComandoModulo[])(results[0]));
        }

        /// <summary>
        /// Sends a command back with the request. The operation has no return value, so a failure
        /// is seen only as an exception from Invoke.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/atualizaComandoModulo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void atualizaComandoModulo(Requisicao requisicao, ComandoModulo comando) {
            this.Invoke("atualizaComandoModulo", new object[] { requisicao, comando });
        }

        /// <summary>
        /// ModuloTipo here resolves to the type of the MiveMex.WSAcesso namespace, not to the
        /// MiveMex.Enumeration one that ImpressoraSelecao casts to byte. This and the other
        /// getLista operations take only the Requisicao and return an array built from the reply's
        /// repeated elements.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaModuloTipos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ModuloTipo[] getListaModuloTipos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaModuloTipos", new object[] { requisicao });
            return ((ModuloTipo[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaDispositivoTipos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public DispositivoTipo[] getListaDispositivoTipos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaDispositivoTipos", new object[] { requisicao });
            return ((DispositivoTipo[])(results[0]));
        }

        /// <summary>
        /// Modulo is likewise the web service's type of this namespace. SalvarModulo sends that
        /// same shape back.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaModulos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Modulo[] getListaModulos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaModulos", new object[] { requisicao });
            return ((Modulo[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaBlocos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Bloco[] getListaBlocos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaBlocos", new object[] { requisicao });
            return ((Bloco[])(results[0]));
        }

        /// <summary>
        /// salvarUnidade sends Unidade back in the same element shape this list is read in.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaUnidades", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Unidade[] getListaUnidades(Requisicao requisicao) {
            object[] results = this.Invoke("getListaUnidades", new object[] { requisicao });
            return ((Unidade[])(results[0]));
        }

        /// <summary>
        /// The reply's Camera element fills Camera1, through its XmlElement name. Usuario and Senha
        /// come back as plain strings like the other fields.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaCameras", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Camera[] getListaCameras(Requisicao requisicao) {
            object[] results = this.Invoke("getListaCameras", new object[] { requisicao });
            return ((Camera[])(results[0]));
        }

        /// <summary>
        /// getListaVeiculoTipos, Marcas, Modelos and Cores share this one-argument shape, and each
        /// is a separate round trip to the service.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaVeiculoTipos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public VeiculoTipo[] getListaVeiculoTipos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaVeiculoTipos", new object[] { requisicao });
            return ((VeiculoTipo[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaVeiculoMarcas", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public VeiculoMarca[] getListaVeiculoMarcas(Requisicao requisicao) {
            object[] results = this.Invoke("getListaVeiculoMarcas", new object[] { requisicao });
            return ((VeiculoMarca[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaVeiculoModelos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public VeiculoModelo[] getListaVeiculoModelos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaVeiculoModelos", new object[] { requisicao });
            return ((VeiculoModelo[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaVeiculoCores", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public VeiculoCor[] getListaVeiculoCores(Requisicao requisicao) {
            object[] results = this.Invoke("getListaVeiculoCores", new object[] { requisicao });
            return ((VeiculoCor[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaVeiculos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Veiculo[] getListaVeiculos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaVeiculos", new object[] { requisicao });
            return ((Veiculo[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaMoradorTipos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public MoradorTipo[] getListaMoradorTipos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaMoradorTipos", new object[] { requisicao });
            return ((MoradorTipo[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaGrupos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Grupo[] getListaGrupos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaGrupos", new object[] { requisicao });
            return ((Grupo[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaReceptores", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Receptor[] getListaReceptores(Requisicao requisicao) {
            object[] results = this.Invoke("getListaReceptores", new object[] { requisicao });
            return ((Receptor[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaReceptorSaidas", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ReceptorSaida[] getListaReceptorSaidas(Requisicao requisicao) {
            object[] results = this.Invoke("getListaReceptorSaidas", new object[] { requisicao });
            return ((ReceptorSaida[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaReceptorSaidaGrupos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ReceptorSaidaGrupo[] getListaReceptorSaidaGrupos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaReceptorSaidaGrupos", new object[] { requisicao });
            return ((ReceptorSaidaGrupo[])(results[0]));
        }

        /// <summary>
        /// The items are read as BotaoVirtual, and XmlSerializer keeps only the members that class
        /// declares.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaBotaoVirtual", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public BotaoVirtual[] getListaBotaoVirtual(Requisicao requisicao) {
            object[] results = this.Invoke("getListaBotaoVirtual", new object[] { requisicao });
            return ((BotaoVirtual[])(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getListaVisitanteTipos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public VisitanteTipo[] getListaVisitanteTipos(Requisicao requisicao) {
            object[] results = this.Invoke("getListaVisitanteTipos", new object[] { requisicao });
            return ((VisitanteTipo[])(results[0]));
        }

        /// <summary>
        /// Returns DispositivoModulo rows. salvaDispositivosModulo sends the same type back, and
        /// its nullable members travel as nil elements when unset.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaDispositivosModulo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public DispositivoModulo[] getListaDispositivosModulo(Requisicao requisicao) {
            object[] results = this.Invoke("getListaDispositivosModulo", new object[] { requisicao });
            return ((DispositivoModulo[])(results[0]));
        }

        /// <summary>
        /// userid_controlid arrives as a long, so ids beyond the int range come through.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getListaDispositivoControlIds", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public DispositivoControlId[] getListaDispositivoControlIds(Requisicao requisicao) {
            object[] results = this.Invoke("getListaDispositivoControlIds", new object[] { requisicao });
            return ((DispositivoControlId[])(results[0]));
        }

        /// <summary>
        /// Unlike the getLista calls, getPessoas, getMoradores, getVisitantes,
        /// getAutorizacoesAcesso, getDispositivos and getOcorrencias return a Response wrapper
        /// object rather than a bare array. The Requisicao's pagina goes out with each of them.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getPessoas", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ResponsePessoa getPessoas(Requisicao requisicao) {
            object[] results = this.Invoke("getPessoas", new object[] { requisicao });
            return ((ResponsePessoa)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getMoradores", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ResponseMorador getMoradores(Requisicao requisicao) {
            object[] results = this.Invoke("getMoradores", new object[] { requisicao });
            return ((ResponseMorador)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getVisitantes", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ResponseVisitante getVisitantes(Requisicao requisicao) {
            object[] results = this.Invoke("getVisitantes", new object[] { requisicao });
            return ((ResponseVisitante)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getAutorizacoesAcesso", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ResponseAutorizacaoAcesso getAutorizacoesAcesso(Requisicao requisicao) {
            object[] results = this.Invoke("getAutorizacoesAcesso", new object[] { requisicao });
            return ((ResponseAutorizacaoAcesso)(results[0]));
        }

        /// <summary>
        /// ResponseDispositivo carries NumeroRegistro next to the ListaDispositivo array.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/getDispositivos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ResponseDispositivo getDispositivos(Requisicao requisicao) {
            object[] results = this.Invoke("getDispositivos", new object[] { requisicao });
            return ((ResponseDispositivo)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/getOcorrencias", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ResponseOcorrencia getOcorrencias(Requisicao requisicao) {
            object[] results = this.Invoke("getOcorrencias", new object[] { requisicao });
            return ((ResponseOcorrencia)(results[0]));
        }

        /// <summary>
        /// The request and the visitor go as two sibling elements, requisicao then visitante,
        /// inside the salvarVisitante wrapper. The int in the reply is returned unchanged.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/salvarVisitante", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int salvarVisitante(Requisicao requisicao, Visitante visitante) {
            object[] results = this.Invoke("salvarVisitante", new object[] { requisicao, visitante });
            return ((int)(results[0]));
        }

        /// <summary>
        /// Three parts go out in order, requisicao, pessoa and morador, and the reply is
        /// deserialized as a Morador.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/salvarPessoaV1", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Morador salvarPessoaV1(Requisicao requisicao, Pessoa pessoa, Morador morador) {
            object[] results = this.Invoke("salvarPessoaV1", new object[] { requisicao, pessoa, morador });
            return ((Morador)(results[0]));
        }

        /// <summary>
        /// The reply of salvaVeiculo is also read as a Morador, the type this operation returns
        /// here.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/salvaVeiculo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public Morador salvaVeiculo(Requisicao requisicao, Veiculo veiculo) {
            object[] results = this.Invoke("salvaVeiculo", new object[] { requisicao, veiculo });
            return ((Morador)(results[0]));
        }

        /// <summary>
        /// Takes the token and the morador id as separate elements instead of a Requisicao. foto is
        /// a string, so an image must already be text, such as the base 64 that Util.CreateString64
        /// produces.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/salvarFoto", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public bool salvarFoto(string token, int morador, string foto) {
            object[] results = this.Invoke("salvarFoto", new object[] { token, morador, foto });
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Takes the same arguments as gravarDadosDispositivoLeituraControlId below. This one
        /// returns the service's int; the other has no reply value.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/gravarDadosDispositivoIntegrador", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int gravarDadosDispositivoIntegrador(Requisicao requisicao, Dispositivo dispositivo) {
            object[] results = this.Invoke("gravarDadosDispositivoIntegrador", new object[] { requisicao, dispositivo });
            return ((int)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/gravarDadosDispositivoLeituraControlId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void gravarDadosDispositivoLeituraControlId(Requisicao requisicao, Dispositivo dispositivo) {
            this.Invoke("gravarDadosDispositivoLeituraControlId", new object[] { requisicao, dispositivo });
        }

        /// <summary>
        /// Takes flat strings, token, ip and dados, with no Requisicao. dados goes as element text,
        /// and XmlSerializer escapes characters such as &lt; and &amp;, so a JSON or XML payload
        /// arrives intact.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/gravarDadosDispositivos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void gravarDadosDispositivos(string token, string ip, string dados) {
            this.Invoke("gravarDadosDispositivos", new object[] { token, ip, dados });
        }

        /// <summary>
        /// The digital bytes travel as base 64 text. ip comes before token here, the reverse of
        /// gravarDadosDispositivos, and usuario is a uint.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/atualizarDigital", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void atualizarDigital(string ip, string token, uint usuario, int idDigital, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] digital) {
            // The array must list the values in the signature's order, because Invoke pairs them
            // with the parameters by position.
            this.Invoke("atualizarDigital", new object[] { ip, token, usuario, idDigital, digital });
        }

        /// <summary>
        /// evento and foto go as two strings next to the request, and nothing is returned.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/atualizarEvento_v2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void atualizarEvento_v2(Requisicao requisicao, string evento, string foto) {
            this.Invoke("atualizarEvento_v2", new object[] { requisicao, evento, foto });
        }

        /// <summary>
        /// LogControleVagas always sends dt_registro, and its nullable ids go as nil elements when
        /// unset. The int reply is returned.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/salvarLogControleVagas", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int salvarLogControleVagas(Requisicao requisicao, LogControleVagas log) {
            object[] results = this.Invoke("salvarLogControleVagas", new object[] { requisicao, log });
            return ((int)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/salvaDispositivosModulo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int salvaDispositivosModulo(Requisicao requisicao, DispositivoModulo dispositivoModulo) {
            object[] results = this.Invoke("salvaDispositivosModulo", new object[] { requisicao, dispositivoModulo });
            return ((int)(results[0]));
        }

        /// <summary>
        /// The DispositivoControlId is sent whole, including its long userid_controlid. The int
        /// reply is returned as the service gives it.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/salvaDispositivoControlId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int salvaDispositivoControlId(Requisicao requisicao, DispositivoControlId dispositivoControlId) {
            object[] results = this.Invoke("salvaDispositivoControlId", new object[] { requisicao, dispositivoControlId });
            return ((int)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/salvarUnidade", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int salvarUnidade(Requisicao requisicao, Unidade unidade) {
            object[] results = this.Invoke("salvarUnidade", new object[] { requisicao, unidade });
            return ((int)(results[0]));
        }

        /// <summary>
        /// The operation name starts with a capital S, unlike its neighbours. Both the action URI
        /// and the Invoke string use that exact spelling, and the service must expect the same.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/SalvarModulo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public bool SalvarModulo(Requisicao requisicao, Modulo modulo) {
            object[] results = this.Invoke("SalvarModulo", new object[] { requisicao, modulo });
            return ((bool)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/salvarOcorrencia", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public int salvarOcorrencia(Requisicao requisicao, Ocorrencia ocorrencia) {
            object[] results = this.Invoke("salvarOcorrencia", new object[] { requisicao, ocorrencia });
            return ((int)(results[0]));
        }

        /// <summary>
        /// The bool reply is returned as the service gives it. A fault raises instead of returning
        /// false.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/salvaEvento", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public bool salvaEvento(Requisicao requisicao, Evento evento) {
            object[] results = this.Invoke("salvaEvento", new object[] { requisicao, evento });
            return ((bool)(results[0]));
        }

        /// <summary>
        /// All four Localizacao fields, including velocidade, are strings and are sent as written.
        /// Null ones are left out.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/salvaLocalizacao", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void salvaLocalizacao(Requisicao requisicao, Localizacao localizacao) {
            this.Invoke("salvaLocalizacao", new object[] { requisicao, localizacao });
        }

        /// <summary>
        /// Sends a LogIntegracao carrying objetoTipo and mensagem, and returns the
        /// RetornoRequisicao read from the reply.
        /// </summary>
        [SoapDocumentMethodAttribute("http://tempuri.org/enviaLogV1", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public RetornoRequisicao enviaLogV1(Requisicao requisicao, LogIntegracao log) {
            object[] results = this.Invoke("enviaLogV1", new object[] { requisicao, log });
            return ((RetornoRequisicao)(results[0]));
        }
    }
}

#pragma warning restore 1591
