/*
 * Sends a CT-e delivery-attempt event to SEFAZ, taking every input and returning every output
 * through one XML string. CTeEnviarIE parses that string into a tParams struct, validates it,
 * resolves the certificate and checks the licence against the CNPJ inside the CT-e key. It then
 * builds the delivered-documents group and, when an image path is given, hashes the key together
 * with the image's Base64 text. After EnviaIECTe answers, a 135 reply is written to the
 * destination file. Each return first serialises the struct back into the same ref string through
 * ConverteToXML.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Util;

namespace Garlerex.Servicos.CTe
{
    internal class EnviarIE
    {
        CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// On entry XmlvParams holds the parameters; on each return it holds the result XML with
        /// root Param. False marks a failure in validation, the certificate, the licence, the
        /// delivery group, the image, or a cStat of 27 or 15. Any other reply returns true, so the
        /// real outcome must be read from cStat in the result.
        /// </summary>
        internal bool CTeEnviarIE(ref string XmlvParams)
        {
            string hashEntrega = ""; tParams vParams;
            // If the input is malformed, LoadXml throws inside the parser and XmlvParams is left
            // unchanged.
            vParams = TraformarStringXmlToStruct(XmlvParams);

            // ValidaParametros returns true on a failed check and sets msgResultado, and for most
            // checks cStat, inside the struct by ref.
            if (ValidaParametros("CTeEnviarIE:", vParams.arquivoDestino, vParams.siglaWS, vParams.versao, vParams.tipoAmbiente, vParams.chCTe, vParams.tpMotivo, vParams.xJustMotivo, vParams.pathImageTentativaEntregaHash, vParams.chsNFeEntrega, ref vParams.msgResultado, vParams.nProtCTe, ref vParams.cStat))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // A certificate lookup code above 1 stops the call, and its message is returned inside
            // the XML.
            if (string.IsNullOrEmpty(vParams.NomeCertificado))
                if (cte.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.msgResultado) > 1)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }

            ////------------------------------------------------------
            //// Validando licenca
            ////------------------------------------------------------
            string cnpjLicenca = vParams.chCTe.Substring(6, 14);

            // consultaWS is always true here, whatever the CNPJ is.
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licenca: vParams.licenca, tipoAmbiente: vParams.tipoAmbiente, libraryOrigem: Garlerex.Util.ValidaLicenca.Produto.CTeLibrary, msgRetLiteral: out vParams.msgResultado, cStat: out vParams.cStat, consultaWS: true, cnpjCpf: cnpjLicenca))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }


            ////------------------------------------------------------
            //// Verificando ID da entrega
            ////------------------------------------------------------
            GrupoInfEntrega entrega = new GrupoInfEntrega();
            string infEntregaDocumentos = ""; 

            // InfEntrega overwrites msgResultado and cStat even when it succeeds. Only -99 is
            // treated as failure, and any other cStat is later replaced by EnviaIECTe.
            infEntregaDocumentos = entrega.InfEntrega("CTeEnviarIE:", vParams.chsNFeEntrega, out vParams.msgResultado, out vParams.cStat);

            if (vParams.cStat == -99)
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // The image is optional; without it, hashEntrega stays empty and
            // dhHashTentativaEntrega is passed on as parsed.
            if (!string.IsNullOrEmpty(vParams.pathImageTentativaEntregaHash))
            {
                //Encode em base 64
                string vPathImgTentativaEntrega64 = cte.encodeBase64(vParams.pathImageTentativaEntregaHash, ref vParams.cStat, ref vParams.msgResultado);
                // encodeBase64 signals success with cStat 7340. Any other value ends the call
                // here, with the result written back into XmlvParams.
                if (vParams.cStat != 7340) { XmlvParams = ConverteToXML(vParams); return false; }

                //Gerando hash
                hashEntrega = cte.calcSha1(vParams.chCTe + vPathImgTentativaEntrega64);

                // The hash covers the CT-e key followed by the Base64 image text, in that order.
                // An empty timestamp defaults to local now in the form yyyy-MM-ddTHH:mm:ss±hh:mm.
                // Only an empty string triggers the default; a tag never sent leaves the field
                // null, which does not.
                if (vParams.dhHashTentativaEntrega == "")
                    vParams.dhHashTentativaEntrega = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
            }

            ////------------------------------------------------------
            //// Enviando dados para a SEFAZ
            ////------------------------------------------------------
            vParams.retornoXML = cte.EnviaIECTe(vParams.siglaWS, vParams.tipoAmbiente, vParams.NomeCertificado, vParams.versao, ref vParams.msgDados, ref vParams.msgRetWS, ref vParams.cStat, ref vParams.msgResultado,
                                                vParams.nroSeqIECTe, vParams.chCTe, vParams.nProtCTe, vParams.dhTentativaEntrega, vParams.nroTentativaEntrega, vParams.tpMotivo, vParams.xJustMotivo, vParams.latitude, vParams.longitude,
                                                hashEntrega, vParams.dhHashTentativaEntrega, infEntregaDocumentos, vParams.dhEvento,
                                                ref vParams.nProtocolo, ref vParams.dtProtocolo, vParams.proxy, vParams.usuario, vParams.senha, vParams.licenca);

            // 27 and 15 end the call as failures; every other code, rejections included, continues
            // and returns true.
            if (vParams.cStat == 27 || vParams.cStat == 15)
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            ////------------------------------------------------------
            //// Gravando retorno em XML
            ////------------------------------------------------------
            if (vParams.cStat == 135)
            {
                // retornoXML is saved only for cStat 135 and non-empty text. Otherwise
                // cStatSalvaArq and msgResultSalvaArq keep their defaults, which serialise as 0
                // and an empty element.
                if (!string.IsNullOrEmpty(vParams.retornoXML))
                {
                    vParams.cStatSalvaArq = 0;

                    // A failed write sets cStatSalvaArq to -999 but changes neither the return
                    // value nor cStat.
                    if (!ManipulaArquivo.gravarArquivo(out vParams.msgResultSalvaArq, vParams.retornoXML, vParams.arquivoDestino))
                        vParams.cStatSalvaArq = -999;
                }
            }

            XmlvParams = ConverteToXML(vParams);
            return true;
        }

        /// <summary>
        /// Returns true at the first failed check and writes the reason to msgResultado. All checks
        /// except the version and environment ones also put a negative code in cStat: -3 for paths,
        /// -4 for the WS code, -6 for the key, -7 for the motive type, -8 for the justification,
        /// -10 for the NF-e keys and -11 for the protocol.
        /// </summary>
        private bool ValidaParametros(string NOME_FUNCAO, string arqRetorno, string siglaWS, string versao, int tpAmbiente, string chaveCTe,
                                      int tpMotivo, string xJustMotivo, string pathArqGerarhashTentativaEntrega, string chsNFeEntrega,
                                      ref string msgResultado, string nProtCTe, ref int cStat)
        {
            // The destination is optional: an empty value skips both path checks, and when one is
            // given its folder must already exist.
            if (!string.IsNullOrEmpty(arqRetorno) && !Directory.Exists(Path.GetDirectoryName(arqRetorno)))
            {
                msgResultado = string.Concat(NOME_FUNCAO, " impossível criar o arquivo ", arqRetorno, ". Verifique se o caminho é válido e/ou se tem permissão de gravação!");
                cStat = -3;
                return true;
            }

            // A trailing backslash names a folder rather than a file, so it is rejected even when
            // that folder exists.
            if (!string.IsNullOrEmpty(arqRetorno) && arqRetorno.EndsWith(@"\"))
            {
                msgResultado = string.Concat(NOME_FUNCAO, " nome do arquivo ", arqRetorno, " não é válido.");
                cStat = -3;
                return true;
            }

            if (!string.IsNullOrEmpty(pathArqGerarhashTentativaEntrega) && !File.Exists(pathArqGerarhashTentativaEntrega))
            {
                msgResultado = NOME_FUNCAO + " aquivo com a imagem da tentativa de entrega não existe (" + pathArqGerarhashTentativaEntrega + ").";
                cStat = -3;
                return true;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
                cStat = -4;
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Esta função está disponível a partir da versão 4.00 do CT-e.";
                return true;
            }

            // Only 1 or 2 is accepted; a missing or non-numeric tipoAmbiente tag leaves 0 and
            // fails here.
            if (tpAmbiente != 1 && tpAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
                return true;
            }

            if (string.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave do CTe não é válida ou não foi informada. A chave deve ter exatos 44 dígitos.";
                cStat = -6;
                return true;
            }

            // Motive types run from 1 to 4; a missing or non-numeric tpMotivo parses to 0 and
            // fails.
            if (tpMotivo < 1 || tpMotivo > 4)
            {
                msgResultado = NOME_FUNCAO + " o tipo do motivo não é válida ou não foi informada. Informe: 1-Recebedor não encontrado, 2-Recusa do recebedor, 3-Endereço inexistente ou 4-Outros";
                cStat = -7;
                return true;
            }

            // Type 4 also needs a justification of at least 25 characters, counted after the trim
            // done while parsing; 24 characters fails with cStat -8.
            if (tpMotivo == 4)
            {
                if (string.IsNullOrEmpty(xJustMotivo))
                {
                    msgResultado = NOME_FUNCAO + " obrigatório informar o parâmetro sxJustMotivo quando informado 4-Outros no parâmetro iTpMotivo.";
                    cStat = -8;
                    return true;
                }

                if (xJustMotivo.Length < 25)
                {
                    msgResultado = NOME_FUNCAO + " o parâmetro sxJustMotivo deve ter no mínimo 25 caracteres.";
                    cStat = -8;
                    return true;
                }
            }

            // Only a minimum of 44 characters is enforced, so text longer than one key passes here
            // and is left to InfEntrega.
            if (string.IsNullOrEmpty(chsNFeEntrega) || chsNFeEntrega.Length < 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NFe não é válida ou não foi informada.";
                cStat = -10;
                return true;
            }


            if (string.IsNullOrEmpty(nProtCTe))
            {
                msgResultado = NOME_FUNCAO + " o protocolo de autorização do CT-e não foi informado.";
                cStat = -11;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Holds the parsed inputs and the outputs together. As a value type it is updated through
        /// ref and out on the one local copy, and only nine of its fields are serialised back.
        /// </summary>
        private struct tParams
        {
            public string siglaWS;
            public int tipoAmbiente;
            public string NomeCertificado;
            public string versao;
            public string arquivoDestino;
            public string msgDados;
            public string msgRetWS;
            public int cStat;
            public int cStatSalvaArq;
            public string msgResultado;
            public string msgResultSalvaArq;
            public int nroSeqIECTe;
            public string chCTe;
            public string nProtCTe;
            public string dhTentativaEntrega;
            public int nroTentativaEntrega;
            public int tpMotivo;
            public string xJustMotivo;
            public double latitude;
            public double longitude;
            public string pathImageTentativaEntregaHash;
            public string dhHashTentativaEntrega;
            public string chsNFeEntrega;
            public string dhEvento;
            public string nProtocolo;
            public string dtProtocolo;
            public string retornoXML;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
        }

        /// <summary>
        /// Reads the children of the root element, whether or not a declaration or a line break
        /// comes first. Unknown tags are ignored. Numeric tags that fail to parse leave the field
        /// at 0.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            tParams vParams = new tParams(); string tag;
            double vDouble; string node_value = ""; int iRet;

            XmlDocument xmlDoc = new XmlDocument();
            // With whitespace preserved, indentation between tags appears as #whitespace child
            // nodes; their names match no case and are skipped.
            xmlDoc.PreserveWhitespace = true;

            // Only direct children of the root are examined. The InnerText of a child that
            // contains nested elements is taken as a whole.
            xmlDoc.LoadXml(paramsXml);
            XmlNode raiz = xmlDoc.DocumentElement;

            // Children are read in order, so a tag that appears twice keeps its last value.
            for (int i = 0; i < raiz.ChildNodes.Count; i++)
            {
                tag = raiz.ChildNodes[i].Name;
                node_value = raiz.ChildNodes[i].InnerText.Trim();

                switch (tag)
                {
                    case "siglaWS":
                        vParams.siglaWS = node_value.Trim();
                        break;
                    case "tipoAmbiente":
                        if (int.TryParse(node_value, out iRet))
                            vParams.tipoAmbiente = iRet;
                        break;
                    case "nomeCertificado":
                        vParams.NomeCertificado = node_value.Trim();
                        break;
                    case "versao":
                        vParams.versao = node_value.Trim();
                        break;
                    case "arquivoDestino":
                        vParams.arquivoDestino = node_value.Trim();
                        break;
                    case "nroSeqIECTe":
                        if (int.TryParse(node_value, out iRet))
                            vParams.nroSeqIECTe = iRet;
                        break;
                    case "chaveCTe":
                        vParams.chCTe = node_value.Trim();
                        break;
                    case "protocoloCTe":
                        vParams.nProtCTe = node_value.Trim();
                        break;
                    case "dhTentativaEntrega":
                        vParams.dhTentativaEntrega = node_value.Trim();
                        break;
                    case "nroTentativaEntrega":
                        if (int.TryParse(node_value, out iRet))
                            vParams.nroTentativaEntrega = iRet;
                        break;
                    case "tpMotivo":
                        if (int.TryParse(node_value, out iRet))
                            vParams.tpMotivo = iRet;
                        break;
                    case "xJustMotivo":
                        vParams.xJustMotivo = node_value.Trim();
                        break;
                    case "latitude":
                        // A comma or a period is taken as the decimal separator, so "-23,5" and
                        // "-23.5" both give -23.5 under any culture.
                        if (double.TryParse(node_value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out vDouble))
                            vParams.latitude = vDouble;
                        break;
                    case "longitude":
                        if (double.TryParse(node_value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out vDouble))
                            vParams.longitude = vDouble;
                        break;
                    case "arqTentativaEntrega":
                        vParams.pathImageTentativaEntregaHash = node_value.Trim();
                        break;
                    case "dhHashTentativaEntrega":
                        vParams.dhHashTentativaEntrega = node_value.Trim();
                        break;
                    case "chavesNFeEntrega":
                        vParams.chsNFeEntrega = node_value.Trim();
                        break;
                    case "dhEvento":
                        vParams.dhEvento = node_value.Trim();
                        break;
                    case "proxy":
                        vParams.proxy = node_value.Trim();
                        break;
                    case "usuario":
                        vParams.usuario = node_value.Trim();
                        break;
                    case "senha":
                        vParams.senha = node_value.Trim();
                        break;
                    case "licenca":
                        vParams.licenca = node_value.Trim();
                        break;
                }
            }

            return vParams;
        }

        /// <summary>
        /// Each output field becomes a child of Param: null strings become empty elements and ints
        /// are written as invariant text. XDocument.ToString adds no XML declaration, and
        /// retornoXML is embedded as escaped text rather than as child markup.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            return new XDocument(
                new XElement("Param",
                    new XElement("msgDados", vParams.msgDados),
                    new XElement("msgRetWS", vParams.msgRetWS),
                    new XElement("cStat", vParams.cStat),
                    new XElement("msgResultado", vParams.msgResultado),
                    new XElement("cStatSalvaArq", vParams.cStatSalvaArq),
                    new XElement("msgResultSalvaArq", vParams.msgResultSalvaArq),
                    new XElement("nProtocolo", vParams.nProtocolo),
                    new XElement("dtProtocolo", vParams.dtProtocolo),
                    new XElement("retornoXML", vParams.retornoXML)
                    )
                ).ToString();
        }
    }
}
