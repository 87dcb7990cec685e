/*
 * Runs an NFe_Util_2G.Util.EnviaPedProrrog request whose inputs and outputs travel as one XML
 * string. EnviarPedProrrog parses the string into a tParams struct with
 * TraformarStringXmlToStruct, then validates it, resolves a certificate name if needed, sends the
 * request and saves the return XML on cStat 135. On every exit path it rebuilds the string with
 * ConverteToXML, so the caller always reads results from the same parameter. The returned bool
 * only tells whether the send was attempted; itemPedido is a separate pass-through to the library.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    class EnviaPedProrrog
    {
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// XmlvParams is both input and output. It must be well-formed XML, since LoadXml throws
        /// otherwise, and on return it holds a new Param document with every field, including ones
        /// the caller never sent.
        /// </summary>
        internal bool EnviarPedProrrog(ref string XmlvParams)
        {
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);

            // ValidarEnviarPedProrrog returns true on failure without touching cStat, so cStat
            // keeps whatever the input XML carried, or 0. The message goes back inside the XML.
            if (ValidarEnviarPedProrrog(ref vParams.msgResultado, vParams.siglaWS, vParams.versao, vParams.tipoAmbiente, vParams.arquivoRetorno, vParams.chaveNFe,
                                        vParams.tpEvento, vParams.nroSeq, vParams.textoAcentuado, vParams.nProt, vParams.itensPedido))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // A blank certificate name is resolved by the library. A cStat above 5402 from that
            // lookup stops the request, and the XML returned carries that cStat.
            if(string.IsNullOrEmpty(vParams.nomeCertificado))
            {
                vParams.cStat = nfe.PegaNomeCertificado(ref vParams.nomeCertificado, ref vParams.msgResultado);
                if (vParams.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }

            // The library fills msgDados, msgRetWS, cStat, msgResultado and the two ret fields
            // through ref arguments on the struct's fields; this works because vParams is a local
            // variable.
            vParams.xmlRetornoAutorizado = nfe.EnviaPedProrrog(
                      vParams.siglaWS,
                      vParams.tipoAmbiente,
                      vParams.nomeCertificado,
                      vParams.versao,
                      ref vParams.msgDados,
                      ref vParams.msgRetWS,
                      ref vParams.cStat,
                      ref vParams.msgResultado,
                      vParams.chaveNFe,
                      vParams.nProt,
                      vParams.itensPedido,  // itens do pedido
                      vParams.tpEvento,
                      vParams.textoAcentuado,
                      vParams.nroSeq,
                      vParams.dataEvento,
                      ref vParams.retNroProtocolo,
                      ref vParams.retDhProtocolo,
                      vParams.proxy, vParams.usuario, vParams.senha, vParams.licenca);

            // Only cStat 135 with a non-empty return is saved, to arquivoRetorno, whose folder
            // validation already confirmed. A failed write sets statusGravacao to -1, but the
            // method still returns true.
            if (vParams.cStat == 135 && vParams.xmlRetornoAutorizado != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out vParams.msgRetGravacao, vParams.xmlRetornoAutorizado, vParams.arquivoRetorno))
                    vParams.statusGravacao = -1;
            }

            XmlvParams = ConverteToXML(vParams);
            return true;
        }

        /// <summary>
        /// Returns true at the first failed check, with a message but without setting cStat. Unlike
        /// EnviaManDest, the return-file path is mandatory here.
        /// </summary>
        private bool ValidarEnviarPedProrrog(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string pathXMLAutorizado,
                        string chaveNFe, string tpEvento, int nSeqEvento, int textoAcentuado, string nProt, string itensPedido)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaPedProrrog: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaPedProrrog: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (!(tipoAmbiente == 1 || tipoAmbiente == 2))
            {
                msgResultado = "NFeEnviaPedProrrog: o código de tipo de ambiente não é válida.";
                return true;
            }

            // A path with no folder part gives an empty GetDirectoryName, which Directory.Exists
            // rejects.
            if (string.IsNullOrEmpty(pathXMLAutorizado) || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLAutorizado)))
            {
                msgResultado = "NFeEnviaPedProrrog: o diretorio informado no parâmetro 'sArquivoRetorno' não é válido ou não foi informado.";
                return true;
            }

            if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaPedProrrog: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            if (string.IsNullOrEmpty(tpEvento))
            {
                msgResultado = "NFeEnviaPedProrrog:o parâmetro sTpEvento não foi informado.";
                return true;
            }

            // Accepted sequence numbers are 1 to 20 inclusive; a missing or non-numeric nroSeq
            // parses to 0 and fails here.
            if ((nSeqEvento < 1) || (nSeqEvento > 20))
            {
                msgResultado = "NFeEnviaPedProrrog: o número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }

            // A missing textoAcentuado defaults to 0, which passes this check as unaccented text.
            if ((textoAcentuado < 0) || (textoAcentuado > 1))
            {
                msgResultado = "NFeEnviaPedProrrog: o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                return true;
            }

            // nProt must be exactly 15 characters; its content is not checked.
            if (string.IsNullOrEmpty(nProt) || nProt.Length != 15)
            {
                msgResultado = "NFeEnviaPedProrrog: a parâmetro snProt está em branco, ou não possui 15 caracteres.";
                return true;
            }
            
            // itensPedido is empty when parsing found no matching item span, so this check also
            // catches a malformed item list.
            if (string.IsNullOrEmpty(itensPedido))
            {
                msgResultado = "NFeEnviaPedProrrog: nenhum item informado para prorrogação.";
                return true;
            }
            return false;
        }


        /// <summary>
        /// Passes its two strings straight to the library's itemPedido and returns that result
        /// unchanged.
        /// </summary>
        internal string itemPedido(string numItem, string qtdeItens)
        {
            return nfe.itemPedido(numItem, qtdeItens);
        }

        /// <summary>
        /// Builds tParams from the child elements of the root, whatever the root is named. Unknown
        /// tags fall through the switch, and so do whitespace nodes, which PreserveWhitespace keeps
        /// as children named #whitespace. A repeated tag overwrites the earlier value; a missing
        /// tag leaves a string null or an int 0, and an integer tag that fails TryParse also leaves
        /// 0.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            string tagName, tagText;
            int varInt;

            tParams vParams = new tParams();


            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.PreserveWhitespace = true;
            xmlDocument.LoadXml(paramsXml);

            // The root element is taken whatever comes before it: a declaration, a line break or
            // nothing.
            XmlNode xmlRoot = xmlDocument.DocumentElement;


            for (int i = 0; i < xmlRoot.ChildNodes.Count; i++)
            {
                tagName = xmlRoot.ChildNodes[i].Name;
                // Text is trimmed once here for every tag; senha below reads InnerText again, so
                // its surrounding spaces are kept.
                tagText = xmlRoot.ChildNodes[i].InnerText.Trim();

                switch (tagName)
                {
                    case "siglaWS": vParams.siglaWS = tagText.Trim(); break;
                    case "tipoAmbiente": if (int.TryParse(tagText, out varInt)) vParams.tipoAmbiente = varInt; break;
                    case "nomeCertificado": vParams.nomeCertificado = tagText.Trim(); break;
                    case "versao": vParams.versao = tagText.Trim(); break;
                    case "msgDados": vParams.msgDados = tagText.Trim(); break;
                    case "msgRetWS": vParams.msgRetWS = tagText.Trim(); break;
                    case "cStat": if (int.TryParse(tagText, out varInt)) vParams.cStat = varInt; break;
                    case "msgResultado": vParams.msgResultado = tagText.Trim(); break;
                    case "chaveNFe": vParams.chaveNFe = tagText.Trim(); break;
                    case "nProtocolo": vParams.nProt = tagText.Trim(); break;
                    // Keeps raw markup from the first "<itemPedido " to the end of the last
                    // "</itemPedido>"; 13 is the length of that closing tag. Without items it is
                    // left empty, for the validation to report.
                    case "itensPedido":
                        vParams.itensPedido = xmlRoot.ChildNodes[i].OuterXml;
                        // Only an opening tag followed by a space matches, so items written as
                        // <itemPedido> with no attributes are not found.
                        int start = vParams.itensPedido.IndexOf("<itemPedido ");
                        int end = vParams.itensPedido.LastIndexOf("</itemPedido>");//+13
                        // Example: with start at 13 and the last closing tag at 60, Substring(13,
                        // 60) runs up to index 72, the final '>' of that tag.
                        vParams.itensPedido = start > -1 && end > start ? vParams.itensPedido.Substring(start, end - start + 13) : ""; break;
                    case "tpEvento": vParams.tpEvento = tagText.Trim(); break;
                    case "textoAcentuado": if (int.TryParse(tagText, out varInt)) vParams.textoAcentuado = varInt; break;
                    case "nroSeq": if (int.TryParse(tagText, out varInt)) vParams.nroSeq = varInt; break;
                    case "dataEvento": vParams.dataEvento = tagText.Trim(); break;
                    case "retNroProtocolo": vParams.retNroProtocolo = tagText.Trim(); break;
                    case "retDhProtocolo": vParams.retDhProtocolo = tagText.Trim(); break;
                    case "xmlRetornoAutorizado": vParams.xmlRetornoAutorizado = tagText.Trim(); break;
                    case "msgRetGravacao": vParams.msgRetGravacao = tagText.Trim(); break;
                    case "statusGravacao": if (int.TryParse(tagText, out varInt)) vParams.statusGravacao = varInt; break;
                    case "arquivoRetorno": vParams.arquivoRetorno = tagText.Trim(); break;
                    case "proxy": vParams.proxy = tagText.Trim(); break;
                    case "usuario": vParams.usuario = tagText.Trim(); break;
                    case "senha": vParams.senha = xmlRoot.ChildNodes[i].InnerText; break;
                    case "licenca": vParams.licenca = tagText.Trim(); break;
                } //Switch

            }  //For

            return vParams;
        }

        /// <summary>
        /// Serializes every tParams field back under a Param root in a fixed order. XElement writes
        /// a null string as an empty element and an int as decimal text. The itensPedido string is
        /// stored as text content, so its markup is escaped, and ToString gives indented XML
        /// without a declaration.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            return new XDocument(new XElement("Param",
                            new XElement("siglaWS", vParams.siglaWS),
                            new XElement("tipoAmbiente", vParams.tipoAmbiente),
                            new XElement("nomeCertificado", vParams.nomeCertificado),
                            new XElement("versao", vParams.versao),
                            new XElement("msgDados", vParams.msgDados),
                            new XElement("msgRetWS", vParams.msgRetWS),
                            new XElement("cStat", vParams.cStat),
                            new XElement("msgResultado", vParams.msgResultado),
                            new XElement("chaveNFe", vParams.chaveNFe),
                            new XElement("nProtocolo", vParams.nProt),
                            new XElement("itensPedido", vParams.itensPedido),
                            new XElement("tpEvento", vParams.tpEvento),
                            new XElement("textoAcentuado", vParams.textoAcentuado),
                            new XElement("nroSeq", vParams.nroSeq),
                            new XElement("dataEvento", vParams.dataEvento),
                            new XElement("retNroProtocolo", vParams.retNroProtocolo),
                            new XElement("retDhProtocolo", vParams.retDhProtocolo),
                            new XElement("xmlRetornoAutorizado", vParams.xmlRetornoAutorizado),
                            new XElement("msgRetGravacao", vParams.msgRetGravacao),
                            new XElement("statusGravacao", vParams.statusGravacao),
                            new XElement("arquivoRetorno", vParams.arquivoRetorno),
                            new XElement("proxy", vParams.proxy),
                            new XElement("usuario", vParams.usuario),
                            new XElement("senha", vParams.senha),
                            new XElement("licenca", vParams.licenca))).ToString();
        }

        /// <summary>
        /// Holds every input and output of the request as mutable fields. Being a struct, it is
        /// copied when passed to ConverteToXML, so only the local in EnviarPedProrrog receives the
        /// library's ref updates.
        /// </summary>
        struct tParams
        {
            //Entrada de dados
            public string siglaWS;
            public int tipoAmbiente;
            public string nomeCertificado;
            public string versao;

            /// <summary>
            /// Written by the validation, certificate and send steps, and echoed back in the output
            /// XML.
            /// </summary>
            public string msgDados;
            public string msgRetWS;
            public int cStat;
            public string msgResultado;

            public string chaveNFe;
            public string nProt;
            public string itensPedido;

            public string tpEvento;
            public int textoAcentuado;
            public int nroSeq;
            public string dataEvento;

            /// <summary>
            /// Filled by the send; xmlRetornoAutorizado is also the content saved to
            /// arquivoRetorno.
            /// </summary>
            public string retNroProtocolo;
            public string retDhProtocolo;
            public string xmlRetornoAutorizado;
            //---------------------


            public string msgRetGravacao;
            /// <summary>
            /// Keeps its parsed input value unless saving the return XML fails, which sets -1.
            /// </summary>
            public int statusGravacao;
            public string arquivoRetorno;

            /// <summary>
            /// Passed unchanged to the library; senha alone is not trimmed.
            /// </summary>
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
        }
    }
}
