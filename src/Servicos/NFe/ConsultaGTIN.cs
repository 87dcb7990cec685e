/*
 * Queries a product's GTIN at the SEFAZ service by building a consGTIN request and calling the
 * ccgConsGTIN client directly. ConsultarGTIN trims and validates the inputs, optionally installs a
 * proxy, loads the certificate from the store and checks the licence. It then posts the request
 * over TLS 1.2 and reads cStat and xMotivo from the reply. The product fields are filled only when
 * the reply code is 9490. Proxy and TLS settings are written to process-wide static properties, so
 * they also affect other web requests in the same process.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Garlerex.Util;
using Garlerex.br.gov.rs.svrs.dfe.servico;

namespace Garlerex.Servicos.NFe
{
    /* Descrição: Classe para fazer a consulta de um código GTIN na Sefaz */
    internal class ConsultaGTIN
    {

        /// <summary>
        /// Talks to the GTIN web service directly rather than through the helper. Any exception
        /// inside returns false with its message in msgRetLiteral and the other outputs left as
        /// set so far.
        /// </summary>
        internal bool ConsultarGTIN(string nomeCertificado, string versao,
             string GTIN, out string msgDados, out string msgRetDadosWs, out Int32 cStat, out string msgRetLiteral,
            out string dhResp, out string xProduto, out string NCM, out string CEST, out string CEST2, out string CEST3, string proxy, string usuarioProxy, string pwProxy, string cdLicenca)
        {
            msgDados = "";
            msgRetDadosWs = "";
            cStat = 0;
            msgRetLiteral = "";
            dhResp = "";
            xProduto = "";
            NCM = "";
            CEST = "";
            CEST2 = "";
            CEST3 = "";
            try
            {
                nomeCertificado = nomeCertificado.Trim();
                versao = versao.Trim();
                GTIN = GTIN.Trim();

                // Because trimming comes first, a GTIN with surrounding spaces still passes the
                // length check; the validator returns true on an invalid value.
                if (ValidarConsultarGTIN(ref msgRetLiteral, versao, GTIN)) return false;

                // WebRequest.DefaultWebProxy stays set after this call, so later calls that pass
                // no proxy keep using the last one; the true argument bypasses the proxy for local
                // addresses.
                if (!String.IsNullOrEmpty(proxy))
                {
                    //Configura o proxy caso ele tenha sido passado
                    WebRequest.DefaultWebProxy = new WebProxy(proxy, true) { Credentials = new NetworkCredential(usuarioProxy, pwProxy) };
                }

                //Pega o certificado digita
                var certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgRetLiteral, out cStat, nomeCertificado);

                //Se não achar o cert.digital sai da função.
                if (certificado == null) { msgRetLiteral = "NFeConsultarGTIN: " + msgRetLiteral; return false; }

                // The licence is checked with environment code 1 fixed, and only after the
                // certificate is found; its outputs overwrite cStat and msgRetLiteral.
                if (!ValidaLicenca.ValidarLicenca(cdLicenca, 1, ValidaLicenca.Produto.NFeLibrary, out msgRetLiteral, out cStat, false))
                {
                    return false;
                }

                //Montagem do XML de envio:
                XmlDocument oXml = new XmlDocument();
                // LoadXml throws if the inserted version or GTIN make the text malformed, and the
                // outer catch reports that as a false return.
                oXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?> 
                            <consGTIN versao=""" + versao + @""" xmlns=""http://www.portalfiscal.inf.br/nfe"">
                                <GTIN>" + GTIN + @"</GTIN>
                            </consGTIN>");

                // msgDados keeps the request XML even when the call below fails.
                msgDados = oXml.OuterXml;

                var cliRecepcao = new ccgConsGTIN();
                cliRecepcao.ClientCertificates.Add(certificado);// Recebe o certificado digital

                //Força o uso do protocolo de segurança SSL/TLS
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                XmlNode xmlRetorno = null;
                try
                {
                    // Any failure of the remote call is replaced by a fixed connection message, so
                    // the exception's own text is not returned.
                    xmlRetorno = cliRecepcao.CallccgConsGTIN(oXml);
                }
                catch (Exception)
                {
                    msgRetLiteral = "NFeConsultarGTIN: NFeConsultaGTIN: Não foi possível acessar o servidor da SEFAZ. Possiveis causas são:\n- Problema na conexão com a internet.\n- Serviço indisponível no momneto.";
                    return false;
                }

                // InnerXml holds only the children of the returned node, not its own tags.
                msgRetDadosWs = xmlRetorno.InnerXml;

                XmlDocument retorno = new XmlDocument();
                // With no resolver set, external references in the reply are not fetched while
                // loading.
                retorno.XmlResolver = null;
                retorno.LoadXml(xmlRetorno.OuterXml);

                XmlNodeList n = retorno.GetElementsByTagName("cStat");
                // Only the first cStat element is read. If it is absent, the access throws and the
                // outer catch returns false.
                cStat = Int32.Parse(n[0].InnerText);

                n = retorno.GetElementsByTagName("xMotivo");
                msgRetLiteral = n[0].InnerText;

                // Any other code still returns true, with only cStat and xMotivo filled.
                if (cStat == 9490)//Consulta realizada com sucesso
                {
                    n = retorno.GetElementsByTagName("dhResp");
                    dhResp = n[0].InnerText;

                    n = retorno.GetElementsByTagName("xProd");
                    xProduto = n[0].InnerText;

                    n = retorno.GetElementsByTagName("NCM");
                    NCM = n[0].InnerText;

                    // Up to three CEST elements are copied in document order. Further ones are
                    // ignored, and missing ones leave their outputs empty.
                    int idx = 0;
                    n = retorno.GetElementsByTagName("CEST");
                    foreach (XmlNode noCest in n)
                    {
                        if (idx == 0) CEST = noCest.InnerText;
                        if (idx == 1) CEST2 = noCest.InnerText;
                        if (idx == 2) CEST3 = noCest.InnerText;
                        idx++;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The message also goes to the console before it is returned with the prefix.
                Console.Write(ex.Message);
                msgRetLiteral = "NFeConsultarGTIN: " + ex.Message;
                return false;
            }
        }

        private bool ValidarConsultarGTIN(ref string msgResultado, string versao, string GTIN)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultarGTIN: parâmetro 'versão' é obrigatório.";
                return true;
            }
            // Lengths 8, 12, 13 and 14 pass. For example, 11 is below 12 and is not 8, so it is
            // rejected. Only the count is checked, not the characters.
            if ((GTIN.Length < 12 || GTIN.Length > 14) && GTIN.Length != 8)
            {
                msgResultado = "NFeConsultarGTIN: o código GTIN está em branco ou não é válido. O código é formado por 8, 12, 13 ou 14 digitos.";
                return true;
            }

            return false;
        }

    }
}
