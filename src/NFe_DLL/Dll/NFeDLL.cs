using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NFe_Util_2G;
using Garlerex.Util;

namespace NFe_DLL.Dll
{
    /// <summary>
    /// Principal classe que possibilita a comunicação com a SEFAZ e prefeituras conveniadas
    /// </summary>
    [Guid("57297C88-BF12-4328-BDF4-A35F36E5E9D8")]
    [ClassInterface(ClassInterfaceType.None)]
    public class NFeDLL : INFeDLL
    {
        #region ENVIO DE DADOS PARA NFe - 2G




        /// <summary>
        /// Envio de NFe síncrono e assíncrono
        /// </summary>
        /// <param name="shortNameServico">Sigla do webservice que serão enviado os dados (DA=Secretaria da Fazenda do Amazonas)</param>
        /// <param name="arquivoXML">Pasta + Nome do Arquivo que será enviado para secretaria em questão</param>
        /// <param name="versao">Versao do arquivo de envio: ("1.10")</param>
        /// <param name="msgDadosEnviado">Mensagem dos dados enviados</param>
        /// <param name="msgRetornoWebService">Mensagem de retorno do WebService</param>
        /// <param name="cStat">cStat de retorno da nota</param>
        /// <param name="msgResultado">mensagem do resultado do processamento</param>
        /// <param name="nroRecibo">Número do recibo da nota, so funcionara o retorno no envio assíncrono de dados</param>
        /// <param name="dhRecbto">Data e hora que a NF foi recebida pela Secretaria</param>
        /// <param name="tMed">Tempo médio gasto pelo ws em segundos</param>
        /// <param name="proxy">IP do proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="usuarioProxy">Usuario() Proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="senha">Senha do Proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="licenca">numero da licença que foi liberado o programa</param>
        /// <param name="arquivoAutorizado">Pasta + Nome do Arquivo Autprizado que será gerado após a solicitação for processada com sucesso pela SEFAZ </param>
        public string NFeEnviar(string siglaWS, string arquivoXML, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                out string msgResultado, out string nroRecibo, out string dhRecbto, out string tMed,
                                string proxy, string usuarioProxy, string senha, string licenca, string arquivoAutorizado, string nomeCertificado, bool assincrono = false)
        {
            // Every out value is set before any early return, because COM callers read all of them
            // whatever the outcome. msgResultado is set by the validator instead.
            cStat = 0;
            dhRecbto = "";
            msgDados = "";
            msgRetWS = "";
            nroRecibo = "";
            tMed = "";
            string _NFAssinada = "";

            string arquivoPathEnviado = arquivoXML;

            int tipoAmbiente = 0;

            // Faz validações nos parametros
            if (nfeValidaEnviar("NFeEnviar:", arquivoPathEnviado,
                                        arquivoAutorizado, out msgResultado, siglaWS, versao))
            {
                // retorna o erro encontrado
                return "Erro";
            }

            string cnpj = "";
            int iResult;
            string msgCertificado = null;
            if (nomeCertificado.Equals(""))
            {
                iResult = _NFeUtil.PegaNomeCertificado(ref nomeCertificado, ref msgCertificado);

                // When no certificate name is given, one is looked up. Only results 5401 and 5402
                // are accepted, and any other code stops the send with "Certificado não
                // informado.". On success, nomeCertificado is replaced by reference, so the found
                // name is what the send uses.
                if (iResult != 5401 && iResult != 5402)
                {
                    msgResultado = "Certificado não informado.";
                    return "Erro";
                }
            }

            // Carrega na memoria o conteudo do XML de envio para uso na selecao do pessoa emissor
            // para CNPJ e ambiente
            string arquivoXMLEnviado = File.ReadAllText(arquivoPathEnviado);
            
            // retorna a string de retorno con o retorno do CNPJ
            cnpj = ManipulaXML.BuscaConteudoTag(arquivoXMLEnviado, "CNPJ", "emit");
            bool retorno;
            // The issuer may be a company or a person. When emit has no CNPJ, the CPF under emit
            // is used instead, and it can still be empty if neither tag exists.
            if (String.IsNullOrEmpty(cnpj))

                cnpj = ManipulaXML.BuscaConteudoTag(arquivoXMLEnviado, "CPF", "emit");
            // tpAmb must parse as an integer. A missing or non-numeric tag stops the call before
            // the licence check and before anything is sent.
            retorno = int.TryParse(ManipulaXML.BuscaConteudoTag(arquivoXMLEnviado, "tpAmb", "ide"), out tipoAmbiente);

            if (retorno == false)
            {
                msgResultado = "NFeEnviar: Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return "Erro";
            }

            // The licence is checked against the environment read from tpAmb and against the
            // issuer document taken from emit. The boolean argument is true only when that
            // document is one of the three fixed values in the array. Only the product number 3 is
            // used for this check. On failure, the message from the licence check is kept and
            // prefixed with the method name.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, (ValidaLicenca.Produto)3, out msgResultado, out cStat, (new[] { "11111111000111", "22222222000122", "33333333000133" }.Contains(cnpj)), cnpj))
			{
                msgResultado = "NFeEnviar: " + msgResultado;
				return "Erro";
			}

            string _gravarArq;
            if (!assincrono)
            {

                // The synchronous wrapper fills its signed-XML out parameter into tMed. From here
                // on, tMed can hold XML rather than a time value, and the block below writes tMed
                // to disk for that reason.
                _NFAssinada = EnviaNFSincrono(siglaWS, arquivoXMLEnviado, nomeCertificado, versao, out msgDados,
                                                out msgRetWS, out cStat, out msgResultado,
                                                out nroRecibo, out dhRecbto, out tMed, proxy,
                                                usuarioProxy, senha, licenca);

                // A non-empty return means signed XML came back. It is written first to the
                // authorised file and then over the caller's input file. If either write fails,
                // the method returns an empty string, not "Erro", and msgResultado carries the
                // write error.
                if (!_NFAssinada.Equals(""))
                {

                    // grava o arquivo xml assinado no XML Autorizado de retorno
                    if (!ManipulaArquivos.GravarArquivo(out _gravarArq, _NFAssinada, arquivoAutorizado))
                    {
                        msgResultado = _gravarArq;
                        return "";
                    }

                    if (!ManipulaArquivos.GravarArquivo(out _gravarArq, _NFAssinada, arquivoXML))
                    {
                        msgResultado = _gravarArq;
                        return "";
                    }

                }

                if (!tMed.Equals(""))
                {
                    // On these statuses tMed holds the authorised XML, written over both files.
                    if (cStat == 100 || cStat == 150 || cStat == 110 || cStat == 301 || cStat == 302)
                    {
                        if (!ManipulaArquivos.GravarArquivo(out _gravarArq, tMed, arquivoAutorizado))
                        {
                            msgResultado = _gravarArq;
                            return "";
                        }

                        if (!ManipulaArquivos.GravarArquivo(out _gravarArq, tMed, arquivoXML))
                        {
                            msgResultado = _gravarArq;
                            return "";
                        }
                    }
                }
            }

            // The asynchronous path runs either when the caller asks for it or when the
            // synchronous attempt left cStat at 776. In that second case the same loaded XML is
            // sent again through the batch service, and every out value from the synchronous call
            // is overwritten.
            if (assincrono || cStat == 776)
            {

                _NFAssinada = EnviaNFAssincrono(siglaWS, arquivoXMLEnviado, nomeCertificado, versao, out msgDados,
                                                    out msgRetWS, out cStat, out msgResultado,
                                                    out nroRecibo, out dhRecbto, out tMed, proxy,
                                                    usuarioProxy, senha, licenca);
                
                if (!_NFAssinada.Equals(""))
                {
                    // In the asynchronous path, only cStat 103 causes the returned XML to be
                    // written back over the input file. The authorised file is not written here,
                    // because no final result is known until the receipt is queried.
                    if (cStat.Equals(103))
                    {
                        if (!ManipulaArquivos.GravarArquivo(out _gravarArq, _NFAssinada, arquivoXML))
                        {
                            msgResultado = _gravarArq;
                            return "";
                        }
                    }   
                }
            }

            // The result is the signed XML from whichever send ran last, or an empty string when
            // nothing came back. "Erro" is returned only for failures in validation, environment
            // or licence.
            return _NFAssinada;
        }

        /// <summary>
        /// Faz a chamada para envio de NF de forma síncrona direto na classe de envio de NFe, do jeito antigo
        /// </summary>
        /// <param name="sigla">Sigla do webService para envio do documento para a secretaria de estado da fazenda</param>
        /// <param name="arquivo">pasta + nome do arquivo que será enviado para SF</param>
        /// <param name="nomeCertificado">nome do certificado para envio da NFe</param>
        /// <param name="versao">versão do layout, deve ser passada a versão 2.00</param>
        /// <param name="msgDados">Mensagem enviada para o webService</param>
        /// <param name="msgRetWS">mensagem que o webService retornou após processar a solicitação</param>
        /// <param name="cStat">cStat de retorno do arquivo enviado</param>
        /// <param name="msgResultado">mensagem de resultado da operação feita pelo programa</param>
        /// <param name="nroRecibo">Numero do recibo de retorno da NFe, somente no envio assíncrono</param>
        /// <param name="dhRecbto">data e hora da nf de produto ter sido recebida pela SEFAZ </param>
        /// <param name="tMed">Tempo médio gasto pelo ws em segundos</param>
        /// <param name="proxy">IP do proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="usuarioProxy">Usuario do Proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="senha">Senha do Proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="licenca">Número da licença liberada para uso do programa</param>
        private string EnviaNFSincrono(string siglaWS, string arquivoXML, string nomeCertificado, string versao, out string msgDados,
                                out string msgRetWS, out int cStat, out string msgResultado,
                                out string nroRecibo, out string dhProtocolo, out string NFAssinada, string proxy,
                                string usuarioProxy, string senha, string licenca)
        {
            // This passes straight to the older synchronous routine of Util. The XML is sent as
            // text, and the out order maps dhProtocolo to the caller's dhRecbto and NFAssinada to
            // tMed.
            return _NFeUtil.EnviaNFSincrono(siglaWS, arquivoXML, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado,
                                           out nroRecibo, out dhProtocolo, out NFAssinada, proxy, usuarioProxy, senha, licenca);
        }

        /// <summary>
        /// Faz a chamada para envio de NF de forma assíncrona direto na classe de envio de NFe
        /// </summary>
        /// <param name="sigla">Sigla do webService para envio do documento para a secretaria de estado da fazenda</param>
        /// <param name="arquivo">pasta + nome do arquivo que será enviado para SF</param>
        /// <param name="nomeCertificado">nome do certificado para envio da NFe</param>
        /// <param name="versao">Versão do layout, deve ser passada a versão 2.00</param>
        /// <param name="msgDados">Mensagem enviada para o webService</param>
        /// <param name="msgRetWS">mensagem que o webService retornou após processar a solicitação</param>
        /// <param name="cStat">cStat de retorno do arquivo enviado</param>
        /// <param name="msgResultado">mensagem de resultado da operação feita pelo programa</param>
        /// <param name="nroRecibo">Numero do recibo de retorno da NFe, somente no envio assíncrono</param>
        /// <param name="dhRecbto">data e hora da nf de produto ter sido recebida pela SEFAZ</param>
        /// <param name="tMed">Tempo médio gasto pelo ws em segundos</param>
        /// <param name="proxy">IP do proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="usuarioProxy">Usuario do Proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="senha">Senha do Proxy. Se ele não tiver preenchido na tag do XML, será considerado o que foi mandando como parametro</param>
        /// <param name="licenca">Número da licença para uso do PROGRAMA</param>
        private string EnviaNFAssincrono(string siglaWS, string arquivoXML, string nomeCertificado, string versao, out string msgDados,
                                        out string msgRetWS, out int cStat, out string msgResultado,
                                        out string nroRecibo, out string dhRecbto, out string NFAssinada, string proxy,
                                        string usuario, string senha, string licenca)
        {
            // The XML text is passed by reference, so EnviaNFe2G may change the local copy.
            // Changes are not seen by the caller, because this is a value parameter. The receipt
            // number comes back only on this path.
            return _NFeUtil.EnviaNFe2G(siglaWS, ref arquivoXML, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado,
                                    out nroRecibo, out dhRecbto, out NFAssinada, proxy, usuario,
                                    senha, licenca);

        }

        /// <summary>
        /// Faz as validações mínimas em cima do parametros recebidos para consultar a SEFAZ
        /// </summary>
        /// <param name="pathArqXMLAutorizado">Arquivo XML original (sem estar assinado)</param>
        /// <param name="pathArqXMLAssinado">Arquivo XML Assinado</param>
        /// <param name="msgResultado">mensagem de resultado das validações</param>
        /// <param name="siglaWS">webservice que será consultado</param>
        /// <param name="versao">versão do webService que será consultado</param>
        private bool nfeValidaEnviar(string NOME_FUNCAO, string sPathArquivoEnviado,
                                    string arquivoAutorizado, out string msgResultado, string siglaWS, string versao)
        {
            msgResultado = "";

            // The input file and the authorised file must differ, because the send later writes
            // signed XML to both.
            if (Equals(sPathArquivoEnviado, arquivoAutorizado))
            {
                msgResultado = NOME_FUNCAO + " o arquivo informado no parâmetro 'sArquivoXML' não pode ser o mesmo arquivo informado.";
                return true;
            }
            // The input must already exist, because it is read in full before sending.
            if (!File.Exists(sPathArquivoEnviado))
            {
                msgResultado = NOME_FUNCAO + " arquivo '" + sPathArquivoEnviado + "' não localizado!";
                return true;
            }
            // Only the folder of the authorised file must exist, because the file itself is
            // created on write. A null or bare file name makes GetDirectoryName return null or an
            // empty string, and then Directory.Exists returns false.
            if (!Directory.Exists(Path.GetDirectoryName(arquivoAutorizado)))
            {
                msgResultado = NOME_FUNCAO + " o caminho informado no parâmetro 'sArquivoAutorizado' não é válido! ("  + arquivoAutorizado + ")";
                return true;
            }
            // The service abbreviation is required here, while the version is not checked.
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS é obrigatório.";
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is one shared Util instance per NFeDLL object, used both for the certificate lookup
        /// and for both send modes.
        /// </summary>
        private NFe_Util_2G.Util _NFeUtil = new NFe_Util_2G.Util();



        #endregion


        /// <summary>
        /// The COM-facing members below each create a new service object per call and pass every
        /// argument on unchanged. Behaviour, validation and licence rules belong to those classes.
        /// </summary>
        public bool NFeEnviarAtorInter(ref string XmlvParams)
        {
            Garlerex.Servicos.NFe.NFeEnviaAtorInter NFeEntregaAutorizada = new Garlerex.Servicos.NFe.NFeEnviaAtorInter();
            return NFeEntregaAutorizada.NFeEnviarAtorInter(ref XmlvParams);

        }

        /// <summary>
        /// Parameters travel as an XML string by reference, so the service can return results
        /// inside the same string.
        /// </summary>
        public string NFeEnviarCENFE(ref string XmlvParams)
        {
            Garlerex.Servicos.NFe.NFeEnviaCENFe NFeEnviarCENFE = new Garlerex.Servicos.NFe.NFeEnviaCENFe();
            return NFeEnviarCENFE.NFeEnviarCENFE(ref XmlvParams);

        }

        public bool EnviarGNRE(int tipoAmbiente, string nomeCertificado, string pathNomeArquivoXML, string versao, string licenca, out string msgDados, out string msgRetWS, out string msgResultado, out int cStat, out string nroRecibo, out string dhRecibo, out string tEstProc, string proxy, string usuario, string senha)
        {
            Garlerex.Servicos.NFe.EnviaGNRE EnviarGNRE = new Garlerex.Servicos.NFe.EnviaGNRE();
            return EnviarGNRE.EnviarGNRE(tipoAmbiente, nomeCertificado, pathNomeArquivoXML, versao, licenca, out msgDados, out msgRetWS, out msgResultado, out cStat, out nroRecibo, out dhRecibo, out tEstProc, proxy, usuario, senha);

        }

        public bool BuscarGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS, out string msgRetWSTxt, string nroRecibo,
                                     out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "")
        {
            Garlerex.Servicos.NFe.BuscaGNRE BuscarGNRE = new Garlerex.Servicos.NFe.BuscaGNRE();
            return BuscarGNRE.BuscarGNRE(tipoAmbiente, nomeCertificado, versao, licenca, out msgDados, out msgRetWS, out msgRetWSTxt, nroRecibo, out cStat, out msgResultado, proxy, usuario, senha,nomeCompletoArqRetornoXML);

        }

        public bool ConsultarConfigGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS,
                                string UF, string codReceita, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "")
        {
            Garlerex.Servicos.NFe.ConsultaConfigGNRE ConsultarConfigGNRE = new Garlerex.Servicos.NFe.ConsultaConfigGNRE();
            return ConsultarConfigGNRE.ConsultarConfigGNRE(tipoAmbiente, nomeCertificado, versao, licenca, out msgDados, out msgRetWS, UF, codReceita, out cStat, out msgResultado, proxy, usuario, senha,nomeCompletoArqRetornoXML);

        }

        public string NFeDistribuirDFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                          out string msgResultado, string CNPJ, string cUF, string NSU, out string verAplic, out string dhResp, out string ultNSU,
                                          out string maxNSU, out string NSUXML, out string schemaXML, out int qtdeDocto, bool consultarNSU, string proxy, string usuario, string senha, string licenca)
        {
            Garlerex.Servicos.NFe.NFeDistribuicaoDFe NFeDistribuirDFe = new Garlerex.Servicos.NFe.NFeDistribuicaoDFe();

            return NFeDistribuirDFe.DistribuirDFe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, CNPJ, cUF, NSU,
                                                out verAplic, out dhResp, out ultNSU, out maxNSU, out NSUXML, out schemaXML, out qtdeDocto, consultarNSU, proxy, usuario, senha, licenca);
        }

        public string NFeConsultarChNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                           out string msgResultado, string CNPJ, string chaveNFe, out string verAplic,
                                           out string NSUXML, out string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            Garlerex.Servicos.NFe.NFeConsultaChNFe NFeConsultarChNFe = new Garlerex.Servicos.NFe.NFeConsultaChNFe();

            return NFeConsultarChNFe.ConsultarChNFe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, CNPJ, chaveNFe, out verAplic,
                out NSUXML, out schemaXML, proxy, usuario, senha, licenca);
        }


        public string NFeEnviarCancCENFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                           out string msgResultado, string chaveNFe, string dhEvento, int nroCENFe, string verAplic, string nProtEvento, out string nroProtocolo,
                                           out string dhProtocolo, string proxy, string usuario, string senha, string licenca, string pathArqXMLRetorno)
        {


            Garlerex.Servicos.NFe.NFeEnviaCancCENFe NFeEnviarCancCENFe = new Garlerex.Servicos.NFe.NFeEnviaCancCENFe();


            return NFeEnviarCancCENFe.NFeEnviarCancCENFE(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, chaveNFe, dhEvento,
                              nroCENFe, verAplic, nProtEvento, out nroProtocolo, out dhProtocolo, proxy, usuario, senha, licenca, pathArqXMLRetorno);
        }

        public string NFeBuscarLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out int cStat,
                                           out string msgResultado, string nroRecibo, out string cMsg, out string xMsg,
                                           string proxy, string usuario, string senha, string sArquivoXML)
        {

            Garlerex.Servicos.NFe.BuscaLoteV3 NFeBuscarLoteV3 = new Garlerex.Servicos.NFe.BuscaLoteV3();
            return NFeBuscarLoteV3.BuscarLoteV3(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out cStat, out msgResultado, nroRecibo, out cMsg, out xMsg,
                                proxy, usuario, senha, sArquivoXML);
        }


        public bool AssinarNFCE400(string arquivoXMLPathOrigem, string NomeCertificado, string idToken, string CSC, string versaoQRCode, string URLConsulta,
                                      string urlChave, string indSinc, out string xmlAssinado, out int cStat, out string msgResultado, out string lote, out string urlNFCe)
        {
            Garlerex.Servicos.NFe.AssinaNFCE400 NFeAssinarNFCE400 = new Garlerex.Servicos.NFe.AssinaNFCE400();

            return NFeAssinarNFCE400.AssinarNFCE400(arquivoXMLPathOrigem, NomeCertificado, idToken, CSC, versaoQRCode, URLConsulta,
                                     urlChave, indSinc, out xmlAssinado, out cStat, out msgResultado, out lote, out urlNFCe);

        }
        public bool CancelarNFeEv(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, out string msgRetWS,
                                     out int cStat, out string msgResultado, string chaveNFe, string nProtocolo,
                                     string justificativa, string dhEvento, out string nProtocoloCanc, out string dProtocoloCanc,
                                     string proxy, string usuario, string senha, string licenca, out string XMLRet,
                                     string pathXMLAutorizado = "", string pathXMLPedido = "", string DataHoraAutorizacao = "")
        {

            Garlerex.Servicos.NFe.CancelaNFeEv NFeCancelarNFeEv = new Garlerex.Servicos.NFe.CancelaNFeEv();

            return NFeCancelarNFeEv.CancelarNFeEv(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, out msgRetWS,
                                     out cStat, out msgResultado, chaveNFe, nProtocolo,
                                     justificativa, dhEvento, out nProtocoloCanc, out dProtocoloCanc,
                                     proxy, usuario, senha, licenca, out XMLRet,
                                     pathXMLAutorizado, pathXMLPedido, DataHoraAutorizacao);

        }
        public bool ConsultarCadastro(string siglaWS, int tipoAmbiente, int tipoDocumento, string documento, string nomeCertificado,
                                             string versao, out int cStat, out string msgDados, out string msgRetWS,
                                             out string msgResultado, string proxy, string usuario, string senha)
        {
            Garlerex.Servicos.NFe.ConsultaCadastro NFeConsultarCadastro = new Garlerex.Servicos.NFe.ConsultaCadastro();

            return NFeConsultarCadastro.ConsultarCadastro(siglaWS, tipoAmbiente, tipoDocumento, documento, nomeCertificado,
                                   versao, out cStat, out msgDados, out msgRetWS,
                                   out msgResultado, proxy, usuario, senha);

        }

        public bool ConsultarNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao,
                                    out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string chaveNFe, string proxy,
                                    string usuario, string senha)
        {
            Garlerex.Servicos.NFe.ConsultaNFe NFeConsultarNFe = new Garlerex.Servicos.NFe.ConsultaNFe();
            return NFeConsultarNFe.ConsultarNFe(siglaWS, tipoAmbiente, nomeCertificado, versao,
                out cStat, out msgDados, out msgRetWS, out msgResultado, chaveNFe, proxy, usuario, senha);

        }

        public bool ConsultarStatus(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao,
                                       out int cStat, out string msgDados, out string msgRetWS,
                                       out string msgResultado, string proxy, string usuario, string senha)
        {
            Garlerex.Servicos.NFe.ConsultaStatus NFeConsultarStatus = new Garlerex.Servicos.NFe.ConsultaStatus();

            return NFeConsultarStatus.ConsultarStatus(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao,
                out cStat, out msgDados, out msgRetWS, out msgResultado, proxy, usuario, senha);

        }
        public bool EnviarCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                 out string msgResultado, string chaveNFe, string textoCorrecao, int nSeqEvento, string dataCorrecao, out string nroProtocolo,
                                 out string dhProtocolo, out string xmlRetornoAutorizado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAutorizado,
                                 string proxy, string usuario, string senha, string licenca, int textoAcentuado)
        {
            Garlerex.Servicos.NFe.EnviaCCe NFeEnviarCCe = new Garlerex.Servicos.NFe.EnviaCCe();

            return NFeEnviarCCe.EnviarCCe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat,
                                 out msgResultado, chaveNFe, textoCorrecao, nSeqEvento, dataCorrecao, out nroProtocolo,
                                 out dhProtocolo, out xmlRetornoAutorizado, out msgRetGravacao, out statusGravacao, pathCompletoXMLAutorizado,
                                 proxy, usuario, senha, licenca, textoAcentuado);

        }

        /// <summary>
        /// This uses the same by-reference XML parameter convention as the other prorogation and
        /// number-voiding calls.
        /// </summary>
        public bool EnviarCancPedProrrog(ref string XmlvParams)
        {
            Garlerex.Servicos.NFe.EnviaCancPedProrrog EnviarCancPedProrroga = new Garlerex.Servicos.NFe.EnviaCancPedProrrog();
            return EnviarCancPedProrroga.EnviarCancPedProrrog(ref XmlvParams);
        }

        /// <summary>
        /// Every SMTP setting arrives as a string in this version. EnviarEmailV2 takes the port,
        /// encryption, HTML, confirmation and timeout as integers instead.
        /// </summary>
        public bool EnviarEmail(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto, string mensagem, string anexos,
                                   string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha, string HTML, string confirmacao,
                                   string timeOut, out int cStat, out string msgResultado)
        {
            Garlerex.Servicos.NFe.EnviaEmail NFeEnviarEmail = new Garlerex.Servicos.NFe.EnviaEmail();

            return NFeEnviarEmail.EnviarEmail(emailRemetente, nomeRemetente, emailsDestinatarios, emailBCCs, assunto, mensagem, anexos,
                                   SMTP, portaSMTP, SSL, SMTPUsuario, SMTPSenha, HTML, confirmacao,
                                   timeOut, out cStat, out msgResultado);

        }

        public bool EnviarEPEC(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, string pathCompletoXMLOrigem,
                                  string pathCompletoXMLDestino, string dhEvento, out string msgDados, out string msgRetWS,
                                  out string XMLEPEC, out int cStat, out string msgResultado, out string nProtocoloEPEC,
                                  out string dhProtocoloEPEC, out string listaChaveNFePendentes, out string msgRetGravacao,
                                  out int statusGravacao, string proxy, string usuario, string senha, string licenca)
        {

            Garlerex.Servicos.NFe.EnviaEPEC EnviarEPEC = new Garlerex.Servicos.NFe.EnviaEPEC();
            return EnviarEPEC.EnviarEPEC(siglaWS, tipoAmbiente, nomeCertificado, versao, pathCompletoXMLOrigem,
                                  pathCompletoXMLDestino, dhEvento, out msgDados, out msgRetWS,
                                  out XMLEPEC, out cStat, out msgResultado, out nProtocoloEPEC,
                                  out dhProtocoloEPEC, out listaChaveNFePendentes, out msgRetGravacao,
                                  out statusGravacao, proxy, usuario, senha, licenca);

        }


        public bool EnviarManDest(string siglaWS, int tipoAmbiente, string nomeCertificado, out string msgDados, out string msgRetWS, out string msgResultado,
                                 string chaveNFe, string CNPJAutor, string dhEvento, string tpEvento, string justificativa, out string nProtocolo, out string dhProtocolo,
                                 out string XMLRet, out string msgRetGravacao, out int statusGravacao, out int cStat, string versao,
                                 string proxy, string usuario, string senha, string licenca, string arquivoXMLRet = "", string arquivoXMLPedido = "")
        {
            Garlerex.Servicos.NFe.EnviaManDest EnviarManDest = new Garlerex.Servicos.NFe.EnviaManDest();
            return EnviarManDest.EnviarManDest(siglaWS, tipoAmbiente, nomeCertificado, out msgDados, out msgRetWS, out msgResultado,
                                 chaveNFe, CNPJAutor, dhEvento, tpEvento, justificativa, out nProtocolo, out dhProtocolo,
                                 out XMLRet, out msgRetGravacao, out statusGravacao, out cStat, versao,
                                 proxy, usuario, senha, licenca, arquivoXMLRet, arquivoXMLPedido);

        }

        public bool EnviarPedProrrog(ref string XmlvParams)
        {
            Garlerex.Servicos.NFe.EnviaPedProrrog EnviarPedProrroga = new Garlerex.Servicos.NFe.EnviaPedProrrog();
            return EnviarPedProrroga.EnviarPedProrrog(ref XmlvParams);
        }

        /// <summary>
        /// This builds one item entry for a prorogation request through a new EnviaPedProrrog
        /// instance, and it keeps no state between calls.
        /// </summary>
        public string itemPedProrrog(string numItem, string qtdeItens)
        {
            Garlerex.Servicos.NFe.EnviaPedProrrog EnviarPedProrroga = new Garlerex.Servicos.NFe.EnviaPedProrrog();
            return EnviarPedProrroga.itemPedido(numItem, qtdeItens);
        }

        public bool InutilizarNroNF(ref string XmlvParams)
        {
            Garlerex.Servicos.NFe.InutilizaNroNF InutilizaNF = new Garlerex.Servicos.NFe.InutilizaNroNF();
            return InutilizaNF.InutilizarNroNF(ref XmlvParams);


        }

        /// <summary>
        /// The certificate name is passed by reference, so the name found can be returned to the
        /// caller.
        /// </summary>
        public int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            Garlerex.Servicos.NFe.PegaNomeCertificado _NomeCert = new Garlerex.Servicos.NFe.PegaNomeCertificado();
            return _NomeCert.PegarNomeCertificado(ref nomeCertificado, out msgResultado);
        }

        public int PegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string Titular, out string CNPJ, out string numSerie,
                                            out string nomeEmissor, out string iniValidade, out string fimValidade)
        {
            Garlerex.Servicos.NFe.PegaDadosCertificado DadosCert = new Garlerex.Servicos.NFe.PegaDadosCertificado();
            return DadosCert.PegarDadosCertificado(ref nomeCertificado, out msgResultado, out Titular, out CNPJ, out numSerie,
                                            out nomeEmissor, out iniValidade, out fimValidade);
        }

        public bool Assinar(string tagAssinar, string nomeCertificado, out int cStat, out string msgResultado,
                               out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAssinar)
        {
            Garlerex.Servicos.NFe.Assina Assinar = new Garlerex.Servicos.NFe.Assina();
            return Assinar.Assinar(tagAssinar, nomeCertificado, out cStat, out msgResultado,
                               out xmlRetornoAssinado, out msgRetGravacao, out statusGravacao, pathCompletoXMLAssinar);
        }

        public bool GerarPdfDANFE(string arquivoXMLPathOrigem, string dadosEmissor, string quadroRecibo, string quadroFatura, string quadroISSQN, string DPEC,
                                     string separadorItem, string opcoesSaida, out int cStat, out string msgResultado)
        {
            Garlerex.Servicos.NFe.GeraPdfDANFE GerarDANFE = new Garlerex.Servicos.NFe.GeraPdfDANFE();
            return GerarDANFE.GerarPdfDANFE(arquivoXMLPathOrigem, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC, separadorItem, opcoesSaida, out cStat, out msgResultado);
        }

        public bool GerarHashCSRT(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT, string chaveNFes,
                                     out string msgResultado, out string XMLGrupoInformacao)
        {
            Garlerex.Servicos.NFe.GeraHashCSRT GerarHashCSRT = new Garlerex.Servicos.NFe.GeraHashCSRT();
            return GerarHashCSRT.GerarHashCSRT(CNPJ, xContato, email, fone, IdCSRT, CSRT, chaveNFes, out msgResultado, out XMLGrupoInformacao);
        }

        public bool ValidarAssinatura(string XML, out string msgResultado, out string titular, out string CNPJ, out string nroSerie,
                                         out string emissor, out string inicioValidade, out string fimValidade, out int cStat)
        {
            Garlerex.Servicos.NFe.ValidaAssinatura ValidaAssinatura = new Garlerex.Servicos.NFe.ValidaAssinatura();
            return ValidaAssinatura.ValidarAssinatura(XML, out msgResultado, out titular, out CNPJ, out nroSerie,
                                         out emissor, out inicioValidade, out fimValidade, out cStat);
        }

        public bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario, string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente,
                                     int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut, out int cStat,
                                     out string msgResultado)
        {
            Garlerex.Servicos.NFe.EnviaEmailV2 EnviaEmail = new Garlerex.Servicos.NFe.EnviaEmailV2();
            return EnviaEmail.EnviarEmailV2(emailRemetente, nomeRemetente, emailsDestinatario, emailsBCC, assunto, mensagem, anexo, smtpCliente,
                                     smtpPorta, smtpUsuario, smtpSenha, tipoCriptografia, HTML, confirmacao, timeOut, out cStat,
                                     out msgResultado);
        }

        public bool CriarProcNFe(string pathXMLNFeAssinado, out string protocolo, out string retCancNFe, out int cStat, string nomeCertificado, out string msgResultado,
                                    out string msgRetGravacao, out int statusGravacao, string proxy, string usuario, string senha, string pathXMLNFeProcNFe, string siglaWS, out string retXml)
        {
            Garlerex.Servicos.NFe.CriaProcNFe CriarProcNFe = new Garlerex.Servicos.NFe.CriaProcNFe();
            return CriarProcNFe.CriarProcNFe(pathXMLNFeAssinado, out protocolo, out retCancNFe, out cStat, nomeCertificado, out msgResultado,
                                    out msgRetGravacao, out statusGravacao, proxy, usuario, senha, pathXMLNFeProcNFe, siglaWS, out retXml);
        }

        public bool ValidarXML(int tipoXML, string arquivoPath, out string msgResultado, out int cStat, out string errosXML, out int qtdeErros)

        {
            Garlerex.Servicos.NFe.ValidaXML ValidaXML = new Garlerex.Servicos.NFe.ValidaXML();
            return ValidaXML.ValidarXML(tipoXML, arquivoPath, out msgResultado, out cStat, out errosXML, out qtdeErros);
        }

        public bool ConsultarGTIN(string nomeCertificado, string versao, String GTIN,
                                     out string msgDados, out string msgRetDadosWs, out int cStat, out string msgRetLiteral,
                                     out string dhResp, out string xProduto, out string NCM, out string CEST, out string CEST2, out string CEST3, string proxy, string usuarioProxy, string pwProxy, string cdLicenca)
        {
            Garlerex.Servicos.NFe.ConsultaGTIN NFeConsultaGTIN = new Garlerex.Servicos.NFe.ConsultaGTIN();
            return NFeConsultaGTIN.ConsultarGTIN(nomeCertificado, versao, GTIN, out msgDados, out msgRetDadosWs, out cStat,
                                     out msgRetLiteral, out dhResp, out xProduto, out NCM, out CEST, out CEST2, out CEST3, proxy, usuarioProxy, pwProxy, cdLicenca);



        }


        /// <summary>
        /// The file name is passed by reference and forwarded to PegaInfoArquivo, which comes from
        /// the Garlerex.Util import rather than the service namespace.
        /// </summary>
        public bool PegarInfoArquivo(ref string nomeArq, out string versaoArq, out string dataArquivo, out string dtUltAlteracao, out string msgResultado)
        {
            PegaInfoArquivo pegaInfoArq = new PegaInfoArquivo();
            return pegaInfoArq.PegarInfoArquivo(ref nomeArq, out versaoArq, out dataArquivo, out dtUltAlteracao, out msgResultado);
        }



    }


}
