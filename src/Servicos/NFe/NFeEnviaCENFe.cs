/*
 * Sends a CE event for an NF-e carrying delivery data (date, document, name, GPS position) and a
 * proof file. All inputs and outputs travel in one XML string: the string is parsed into a tParams
 * struct, validated, and given a certificate name if blank. The proof file is then Base64-encoded
 * and hashed together with the key, and the event goes to EnviaCENFE. On every exit the struct is
 * serialized back into the same ref string, so the caller reads cStat, MsgResultado and the
 * protocol data from it. Only a status-135 reply that is also saved to PathArqXMLRetorno returns
 * the event XML; every other path returns an empty string.
 */
using Garlerex.Util;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Garlerex.Servicos.NFe
{
    class NFeEnviaCENFe
    {
        /// <summary>
        /// Mutable value type holding every input and output of one call. Fields are read by
        /// element name and written back under the same names, so a new field needs a case in
        /// TraformarStringXmlToStruct and an element in ConverteToXML.
        /// </summary>
        struct tParams
        {
            public string SiglaWS;
            /// <summary>
            /// Must be 1 or 2 to pass validation; a missing or non-numeric element leaves 0, which
            /// fails.
            /// </summary>
            public int TipoAmbiente;
            public string NomeCertificado;
            public string Versao;
            public string MsgDados;
            public string MsgRetWS;
            /// <summary>
            /// Status of the latest step. It is passed by ref to encodeBase64 and the send call and
            /// checked right after each one.
            /// </summary>
            public int cStat;
            public string MsgResultado;
            public string ChaveNFe;
            public string DhEvento;
            /// <summary>
            /// Event sequence number. Zero, which is also the value when the element is missing or
            /// not numeric, fails validation.
            /// </summary>
            public int NroCENFe;
            public string VerAplic;
            public string DhEntrega;
            public string NDoc;
            public string xNome;
            /// <summary>
            /// An unparsable value leaves 0 here, and so does LongGPS.
            /// </summary>
            public double LatGPS;
            public double LongGPS;
            /// <summary>
            /// Path of the file whose Base64 text goes into the hash.
            /// </summary>
            public string PathComprovante;
            public string NroProtocolo;
            public string DhProtocolo;
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
            /// <summary>
            /// Where the returned event XML is written; its directory must already exist.
            /// </summary>
            public string PathArqXMLRetorno;
        }

        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Takes the parameter XML and returns it updated through the same ref string, while the
        /// method's return value is the event XML or empty.
        /// </summary>
        internal string NFeEnviarCENFE(ref string XmlvParams)
        {
            // LoadXml throws on malformed input, and that exception leaves this method before any
            // write-back.
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);

            // The struct field is passed by ref, so the validator's message lands in vParams and
            // travels back in the XML.
            if (!ValidarNFeEnviarCENFE(ref vParams.MsgResultado, vParams.Versao, vParams.TipoAmbiente, vParams.SiglaWS, vParams.ChaveNFe, vParams.NroCENFe, vParams.PathArqXMLRetorno))
            {
                XmlvParams = ConverteToXML(vParams);
                return "";
            }

            if (String.IsNullOrEmpty(vParams.NomeCertificado))
            {
                if (nfe.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.MsgResultado) > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return "";
                }
            }

            // encodeBase64 receives a path rather than content. Only status 7340 lets the call
            // continue.
            string encoded = nfe.encodeBase64(vParams.PathComprovante, ref vParams.cStat, ref vParams.MsgResultado);

            if (vParams.cStat != 7340)
            {
                XmlvParams = ConverteToXML(vParams);
                return "";
            }

            // The hash input is the 44-character key followed directly by the Base64 text, with no
            // separator. For a key K and text 'QUJD', calcSha1 receives K + 'QUJD'.
            string hashEntrega = vParams.ChaveNFe + encoded;
            hashEntrega = nfe.calcSha1(hashEntrega);

            // Local clock time plus its UTC offset, such as -03:00, giving a 25-character string
            // that is sent alongside the hash.
            string dataHoraString = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

            // Every ref field of the struct receives its part of the reply, including message
            // data, status, result text, protocol number and protocol time.
            string arquivoAutorizadoCE = nfe.EnviaCENFE(vParams.SiglaWS, vParams.TipoAmbiente, vParams.NomeCertificado,
                vParams.Versao, ref vParams.MsgDados, ref vParams.MsgRetWS, ref vParams.cStat, ref vParams.MsgResultado,
                vParams.ChaveNFe, vParams.DhEvento, vParams.NroCENFe, vParams.VerAplic, vParams.DhEntrega,
                vParams.NDoc, vParams.xNome, vParams.LatGPS, vParams.LongGPS, hashEntrega, dataHoraString,
                ref vParams.NroProtocolo, ref vParams.DhProtocolo, vParams.Proxy, vParams.Usuario, vParams.Senha,
                vParams.Licenca);


            // Any status other than 135 returns empty, with the reply details already in vParams.
            if (vParams.cStat != 135)
            {
                XmlvParams = ConverteToXML(vParams);
                return "";
            }

            string msgGravacao;
            // gravarArquivo belongs to the Util class in the global namespace, not to
            // Garlerex.Util. A write failure keeps the earlier message and appends its own after a
            // '|', as in 'reply|write error'.
            if (!global::Util.ManipulaArquivo.gravarArquivo(out msgGravacao, arquivoAutorizadoCE, vParams.PathArqXMLRetorno))
            {
                vParams.MsgResultado = string.Join("|", new string[] { vParams.MsgResultado, msgGravacao });
                XmlvParams = ConverteToXML(vParams);
                return "";
            }

            // Written back before returning, so the caller also sees the protocol number and date
            // on success.
            XmlvParams = ConverteToXML(vParams);
            return arquivoAutorizadoCE;
        }

        /// <summary>
        /// Returns true only when all checks pass; the first failing check sets the message. For
        /// the event number, only zero is rejected.
        /// </summary>
        private bool ValidarNFeEnviarCENFE(ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, 
                                           string chaveNFe, int nroCENFe, string pathArqXMLRetorno)
        {
            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCEe: obrigatório informar a versão.";
                return false;
            }

            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCEe: obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }

            if (String.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCEe: obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }

            if ((tipoAmbiente < 1) || (tipoAmbiente > 2))
            {
                msgResultado = "NFeEnviaCEe: o tipo de ambiente informado não é válido! " +
                                "Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (nroCENFe == 0)
            {
                msgResultado = "NFeEnviaCEe: obrigatório informar o número sequencial do evento nroCENFe.";
                return false;
            }

            if (String.IsNullOrEmpty(pathArqXMLRetorno))
            {
                msgResultado = "NFeEnviaCEe: local onde o arquivo XML será salvo não foi informado.";
                return false;
            }

            // Path.GetDirectoryName of a bare file name gives an empty string and Directory.Exists
            // of that is false, so a path with no folder is rejected.
            if (!Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = "NFeEnviaCEe: o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) +
                               "' informado não foi localizado.";
                return false;

            }
            return true;
        }
        /// <summary>
        /// Reads each direct child of the root by element name. Unknown names are ignored, and
        /// missing ones keep their defaults: null strings and zero numbers.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            string nodeNome;
            string nodeValor;
            int intVal;
            double doubleVal;
            tParams rParams = new tParams();


            System.Xml.XmlDocument docParams = new System.Xml.XmlDocument();
            // Kept whitespace becomes #whitespace child nodes, which match no case below and are
            // skipped.
            docParams.PreserveWhitespace = true;
            docParams.LoadXml(paramsXml);

            // Takes the root element, whether or not a declaration or a line break comes first.
            System.Xml.XmlNode nodeRaiz = docParams.DocumentElement;

            for (int i = 0; i < nodeRaiz.ChildNodes.Count; i++)
            {

                nodeNome = nodeRaiz.ChildNodes[i].Name;
                nodeValor = nodeRaiz.ChildNodes[i].InnerText.Trim();



                // When an element name repeats, the later element overwrites the earlier value.
                switch (nodeNome)
                {

                    case "SiglaWS":
                        rParams.SiglaWS = nodeValor.Trim();
                        break;

                    // LatGPS and LongGPS take a comma or a period as the decimal separator,
                    // whatever the machine settings.
                    case "TipoAmbiente":
                        // An invalid number leaves the field unchanged, which is 0 unless the
                        // element appeared earlier.
                        if (int.TryParse(nodeValor, out intVal))
                        {
                            rParams.TipoAmbiente = intVal;
                        }
                        break;

                    case "NomeCertificado":
                        rParams.NomeCertificado = nodeValor.Trim();
                        break;

                    case "Versao":
                        rParams.Versao = nodeValor.Trim();
                        break;

                    case "MsgDados":
                        rParams.MsgDados = nodeValor.Trim();
                        break;

                    case "MsgRetWS":
                        rParams.MsgRetWS = nodeValor.Trim();
                        break;

                    case "cStat":
                        if (int.TryParse(nodeValor, out intVal))
                        {
                            rParams.cStat = intVal;
                        }
                        break;

                    case "MsgResultado":
                        rParams.MsgResultado = nodeValor.Trim();
                        break;

                    case "ChaveNFe":
                        rParams.ChaveNFe = nodeValor.Trim();
                        break;

                    case "DhEvento":
                        rParams.DhEvento = nodeValor.Trim();
                        break;

                    case "NroCENFe":
                        if (int.TryParse(nodeValor, out intVal))
                        {
                            rParams.NroCENFe = intVal;
                        }
                        break;

                    case "VerAplic":
                        rParams.VerAplic = nodeValor.Trim();
                        break;

                    case "DhEntrega":
                        rParams.DhEntrega = nodeValor.Trim();
                        break;

                    case "NDoc":
                        rParams.NDoc = nodeValor.Trim();
                        break;

                    case "xNome":
                        rParams.xNome = nodeValor.Trim();
                        break;

                    case "LatGPS":
                        // NumberStyles.Float also accepts exponents, so '-2,35E1' becomes
                        // '-2.35E1' and parses as -23.5.
                        if (double.TryParse(nodeValor.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out doubleVal))
                        {
                            rParams.LatGPS = doubleVal;
                        }
                        break;

                    case "LongGPS":
                        if (double.TryParse(nodeValor.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out doubleVal))
                        {
                            rParams.LongGPS = doubleVal;
                        }
                        break;

                    case "PathComprovante":
                        rParams.PathComprovante = nodeValor.Trim();
                        break;

                    case "NroProtocolo":
                        rParams.NroProtocolo = nodeValor.Trim();
                        break;

                    case "DhProtocolo":
                        rParams.DhProtocolo = nodeValor.Trim();
                        break;

                    case "Proxy":
                        rParams.Proxy = nodeValor.Trim();
                        break;

                    case "Usuario":
                        rParams.Usuario = nodeValor.Trim();
                        break;

                    case "Senha":
                        // Senha is the only value taken untrimmed, so leading or trailing spaces
                        // in the password are kept.
                        rParams.Senha = nodeRaiz.ChildNodes[i].InnerText;
                        break;

                    case "Licenca":
                        rParams.Licenca = nodeValor.Trim();
                        break;

                    case "PathArqXMLRetorno":
                        rParams.PathArqXMLRetorno = nodeValor.Trim();
                        break;


                }
            }

            // Returned by value, so the caller works on its own copy.
            return rParams;
        }
        /// <summary>
        /// Rebuilds the XML under a Param root with every field in a fixed order. XElement escapes
        /// the text, and null strings become empty elements. Numbers are written with invariant
        /// formatting, such as 0.5 rather than 0,5, which the reader parses back.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            return new System.Xml.Linq.XDocument(
                   new System.Xml.Linq.XElement("Param",
                      new System.Xml.Linq.XElement("SiglaWS", vParams.SiglaWS),
                      new System.Xml.Linq.XElement("TipoAmbiente", vParams.TipoAmbiente),
                      new System.Xml.Linq.XElement("NomeCertificado", vParams.NomeCertificado),
                      new System.Xml.Linq.XElement("Versao", vParams.Versao),
                      new System.Xml.Linq.XElement("MsgDados", vParams.MsgDados),
                      new System.Xml.Linq.XElement("MsgRetWS", vParams.MsgRetWS),
                      new System.Xml.Linq.XElement("cStat", vParams.cStat),
                      new System.Xml.Linq.XElement("MsgResultado", vParams.MsgResultado),
                      new System.Xml.Linq.XElement("ChaveNFe", vParams.ChaveNFe),
                      new System.Xml.Linq.XElement("DhEvento", vParams.DhEvento),
                      new System.Xml.Linq.XElement("NroCENFe", vParams.NroCENFe),
                      new System.Xml.Linq.XElement("VerAplic", vParams.VerAplic),
                      new System.Xml.Linq.XElement("DhEntrega", vParams.DhEntrega),
                      new System.Xml.Linq.XElement("NDoc", vParams.NDoc),
                      new System.Xml.Linq.XElement("xNome", vParams.xNome),
                      new System.Xml.Linq.XElement("LatGPS", vParams.LatGPS),
                      new System.Xml.Linq.XElement("LongGPS", vParams.LongGPS),
                      new System.Xml.Linq.XElement("PathComprovante", vParams.PathComprovante),
                      new System.Xml.Linq.XElement("NroProtocolo", vParams.NroProtocolo),
                      new System.Xml.Linq.XElement("DhProtocolo", vParams.DhProtocolo),
                      new System.Xml.Linq.XElement("Proxy", vParams.Proxy),
                      new System.Xml.Linq.XElement("Usuario", vParams.Usuario),
                      new System.Xml.Linq.XElement("Senha", vParams.Senha),
                      new System.Xml.Linq.XElement("Licenca", vParams.Licenca),
                      new System.Xml.Linq.XElement("PathArqXMLRetorno", vParams.PathArqXMLRetorno)
                    )
                ).ToString(); 
        }
    }
}
