/*
 * Queries São Paulo's municipal NFSe web service for notes received in a date range, then splits
 * the answer into notes, alerts and errors. ConsultarNFSeRecebidasSP normalizes the dates, loads a
 * certificate from the store, and validates the licence for production and the required
 * parameters. It builds the request with GerarXmlPedidoConsulta, signs it with NFSe_Util.Util, and
 * sends it through the LoteNFe client with the certificate attached. TrataRetorno parses the
 * response, and its flag becomes the method's return value.
 */
using Garlerex.br.gov.sp.prefeitura.nfe;
using NFSe_Util;
using Garlerex.Util;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;

namespace Garlerex.Servicos.NFSe
{
    class ConsultaNFSeRecebidasSaoPaulo
    {
        /// <summary>
        /// One library instance per object does the signing for every query made through that
        /// object.
        /// </summary>
        private NFSe_Util.Util nfse = new NFSe_Util.Util();     
        
        /// <summary>
        /// Returns false on any failed step before the web call. After the call it returns the
        /// header flag parsed from the response, and it sets cStat to -1 in both the success and
        /// failure branches, so cStat does not tell them apart there.
        /// </summary>
        internal bool ConsultarNFSeRecebidasSP(
            string versaoXml,
            string cnpjCpfRemetente,
            string cnpjCpfTomadorEmissor,
            string inscrMunicTomadorPrestador,
            string dtInicio,
            string dtFim,
            int pagina,
            string licenca,
            out int cStat,
            out string retNFes,
            out string retAlertas,
            out string retErros,
            out string retMsgResultado)
        {

            // This name stays empty and is the only selector handed to the certificate lookup
            // below.
            string cnpjCpfCertificado = "";
            retNFes = "";
            retAlertas = "";
            retErros = "";
            cStat = 0;
            retMsgResultado = "";
            versaoXml = versaoXml.Trim();
            cnpjCpfRemetente = Garlerex.Util.TrataDados.RetornaApenasNumeros(cnpjCpfRemetente);
            cnpjCpfTomadorEmissor = Garlerex.Util.TrataDados.RetornaApenasNumeros(cnpjCpfTomadorEmissor);
            inscrMunicTomadorPrestador = inscrMunicTomadorPrestador.Trim();
            dtInicio = dtInicio.Trim();
            // Convert.ToDateTime uses the current culture and throws on text it cannot parse, so
            // bad dates raise instead of returning false. Example: a parsed date of 5 March 2024
            // becomes "2024-03-05". An empty date is left for the checks below.
            if (dtInicio != "")
            {
                DateTime dIni = System.Convert.ToDateTime(dtInicio);
                dtInicio = String.Format("{0:yyyy-MM-dd}", dIni);
            }
            dtFim = dtFim.Trim();
            if (dtFim != "")
            {
                DateTime dfim = System.Convert.ToDateTime(dtFim);
                dtFim = String.Format("{0:yyyy-MM-dd}", dfim);
            }
            licenca = licenca.Trim();
            //=================================================================
            // INICIO DO TRATAMENTO DO CERTIFICADO.
            //=================================================================

            X509Certificate2 x509 = Garlerex.Util.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out retMsgResultado, out cStat, cnpjCpfCertificado);
            // A null certificate aborts before the licence check, and the lookup's message is kept
            // after the function-name prefix.
            if (x509 == null)
            {
                retMsgResultado = "ConsultarNFSeRecebidasSP: "+retMsgResultado;
                return false;
            }

            // VALIDA A LICENÇA DE USO DA BIBLIOTECA ===============================================

            string cdLicenca = licenca;
            ValidaLicenca.Ambiente amb = ValidaLicenca.Ambiente.Producao;
            ValidaLicenca.Produto prod = ValidaLicenca.Produto.NFSeLibrary;
            // Unlike the other NFSe services here, this check always uses the production
            // environment and always passes true as the flag, keyed on the tomador/emissor
            // document.
            if (!ValidaLicenca.ValidarLicenca(cdLicenca, amb, prod, out retMsgResultado, out cStat, true, cnpjCpfTomadorEmissor))
            {
                retMsgResultado = "ConsultarNFSeRecebidasSP:  " + retMsgResultado;
                return false;
            }

            //=================================================================
            // FIM DO TRATAMENTO DO CERTIFICADO.
            //=================================================================

            if (pagina < 1)
            {
                // Page numbers below 1 are clamped, so 0 or -3 both request page 1.
                pagina = 1;
            }

            // Required parameters are checked after certificate and licence, so a missing value is
            // reported only once those succeed. An empty date reaching here comes from blank
            // input, since non-empty ones were already converted.
            if (ValidarConsultarNFSeRecebidasSP(ref retMsgResultado, versaoXml, cnpjCpfRemetente, cnpjCpfTomadorEmissor, dtInicio, dtFim, "ConsultarNFSeRecebidasSP: "))
            {
                return false;
            }

            XDocument xltPedido = GerarXmlPedidoConsulta(versaoXml, cnpjCpfRemetente, cnpjCpfTomadorEmissor, inscrMunicTomadorPrestador, dtInicio, dtFim, pagina);

            // The whole request is signed with an empty tag and attribute, and the certificate is
            // identified by its Subject. Any cStat other than 5300 returns false with the
            // library's message.
            string resultadoAssinado = nfse.Assinar(xltPedido.ToString(), "", "", x509.Subject, out cStat, out retMsgResultado);
            if (cStat != 5300)
            {
                return false;
            }

            LoteNFe servicoLoteNFe = new LoteNFe();
            // The certificate that signed the XML is also attached as the client certificate of
            // the web service call.
            servicoLoteNFe.ClientCertificates.Add(x509);
            string resultado = servicoLoteNFe.ConsultaNFeRecebidas(1, resultadoAssinado.ToString());

            // A malformed response makes TrataRetorno throw rather than return false.
            bool isOkRetorno = TrataRetorno(resultado, out retNFes, out retAlertas, out retErros);

            if (isOkRetorno)
            {
                cStat = -1;
                retMsgResultado = "Consulta realizada com sucesso.";
                return isOkRetorno;
            }
            else
            {
                cStat = -1;
                retMsgResultado = "Falha ao realizar a consulta.";
                return isOkRetorno;
            }
        }
    
        /// <summary>
        /// Gera o XML do pedido de consulta de NFSe recebidas por período.
        /// </summary>
        /// <param name="versaoXml">Versao do XML.</param>
        /// <param name="cnpjCpfRemetente">CNPJ/CPF do Remetente.</param>
        /// <param name="cnpjCpfTomadorEmissor">CNPJ/CPF do Tomador/Emissor.</param>
        /// <param name="inscrMunicTomadorPrestador">Inscrição Municipal Tomador/Prestador.</param>
        /// <param name="dtInicio">Data Inicial.</param>
        /// <param name="dtFim">Data Final.</param>
        /// <param name="pagina">Número da Página.</param>
        /// <returns>System.Xml.Linq.XDocument.</returns>
        private XDocument GerarXmlPedidoConsulta(
            string versaoXml,
            string cnpjCpfRemetente,
            string cnpjCpfTomadorEmissor,
            string inscrMunicTomadorPrestador,
            string dtInicio,
            string dtFim,
            int pagina)
        {
            // The two branches differ only in the Inscricao element, which is inserted after
            // CPFCNPJ when inscrMunicTomadorPrestador is non-empty. Both document numbers always
            // go into CNPJ elements, whatever their length.
            XNamespace ns = "http://www.prefeitura.sp.gov.br/nfe";

            XDocument xltPedido = null;
            if (string.IsNullOrEmpty(inscrMunicTomadorPrestador))
            {
                xltPedido = new XDocument(
                    new XElement(ns + "PedidoConsultaNFePeriodo",
                        new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                        new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                        new XAttribute("xmlns", "http://www.prefeitura.sp.gov.br/nfe"),
                        new XElement("Cabecalho",
                            new XAttribute("Versao", versaoXml),
                            new XElement("CPFCNPJRemetente",
                                new XElement("CNPJ", cnpjCpfRemetente)),
                            new XElement("CPFCNPJ",
                                new XElement("CNPJ", cnpjCpfTomadorEmissor)),
                            new XElement("dtInicio", dtInicio),
                            new XElement("dtFim", dtFim),
                            new XElement("NumeroPagina", pagina))));
            }
            else
            {
                xltPedido = new XDocument(
                    new XElement(ns + "PedidoConsultaNFePeriodo",
                        new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                        new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                        new XAttribute("xmlns", "http://www.prefeitura.sp.gov.br/nfe"),
                        new XElement("Cabecalho",
                            new XAttribute("Versao", versaoXml),
                            new XElement("CPFCNPJRemetente",
                                new XElement("CNPJ", cnpjCpfRemetente)),
                            new XElement("CPFCNPJ",
                                new XElement("CNPJ", cnpjCpfTomadorEmissor)),
                            new XElement("Inscricao", inscrMunicTomadorPrestador),
                            new XElement("dtInicio", dtInicio),
                            new XElement("dtFim", dtFim),
                            new XElement("NumeroPagina", pagina))));
            }
            return xltPedido;
        }

        /// <summary>
        /// Trata o XML de retorno da Consulta de NFSe Recebidas.
        /// </summary>
        /// <param name="xmlret">XML de Retorno.</param>
        /// <param name="retNFes">XML NFSe Retorno.</param>
        /// <param name="retAlertas">Alertas Retorno.</param>
        /// <param name="retErros">Erros Retorno.</param>
        /// <returns>True/False.</returns>
        private bool TrataRetorno(string xmlret, out string retNFes, out string retAlertas, out string retErros)
        {
            retNFes = "";
            retAlertas = "";
            retErros = "";

            bool retorno = false;
            XmlDocument xmlDocument = new XmlDocument();

            // LoadXml throws XmlException on malformed text, and the exception propagates out of
            // ConsultarNFSeRecebidasSP.
            xmlDocument.LoadXml(xmlret);

            // Only direct children of the root are examined, and elements with other names are
            // ignored. Repeated NFe, Erro or Alerta elements are concatenated with no separator;
            // for example, two NFe nodes yield their two OuterXml strings back to back.
            foreach (System.Xml.XmlElement item in xmlDocument.DocumentElement.ChildNodes)
            {
                if (item.Name == "Cabecalho")
                {
                    // bool.Parse needs the whole text of Cabecalho to read true or false, ignoring
                    // case and surrounding white space, and throws FormatException otherwise. If
                    // there is no Cabecalho the result stays false.
                    retorno = bool.Parse(item.InnerText);
                }
                else if (item.Name == "NFe")
                {
                    retNFes = retNFes + item.OuterXml;
                }
                else if (item.Name == "Erro")
                {
                    retErros = retErros + item.OuterXml;
                }
                else if (item.Name == "Alerta")
                {
                    retAlertas = retAlertas + item.OuterXml;
                }
            }
            return retorno;
        }

        /// <summary>
        /// Returns true at the first missing required value and names it in msgResultado. The
        /// municipal inscription and the page are not checked here.
        /// </summary>
        private bool ValidarConsultarNFSeRecebidasSP(ref string msgResultado, string versaoXml, string cnpjCpfRemetente, string cnpjCpfTomadorEmissor, string dtInicio, string dtFim, string NOME_FUNCAO)
        {
            #region Valida parametro 'sVersao'

            if (string.IsNullOrEmpty(versaoXml))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'sVersao' é obrigatório.";
                return true;
            }

            #endregion

            #region Valida parametro 'sCnpjCpfRemetente'

            if (string.IsNullOrEmpty(cnpjCpfRemetente))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'sCnpjCpfRemetente' é obrigatório.";
                return true;
            }

            #endregion

            #region Valida parametro 'sCnpjCpfTomadorEmissor'

            if (string.IsNullOrEmpty(cnpjCpfTomadorEmissor))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'sCnpjCpfTomadorEmissor' é obrigatório.";
                return true;
            }

            #endregion

            #region Valida parametro 'sDtInicio'

            if (string.IsNullOrEmpty(dtInicio))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'sDtInicio' é obrigatório.";
                return true;
            }

            #endregion


            #region Valida parametro 'dDtFim'

            if (string.IsNullOrEmpty(dtFim))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'dDtFim' é obrigatório.";
                return true;
            }


            #endregion

            return false;
        }
    }
}
