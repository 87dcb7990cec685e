/*
 * Takes an XML string of named parameters for a request that cancels an NF-e extension request and
 * parses it into a tParams struct. It validates the fields and fills in the certificate name when
 * it is blank. It then hands the fields to nfe.EnviaCancPedProrrog, passing several of them by ref
 * so the call can update them in the struct. When the answer is status 135 with a non-empty return
 * XML, that XML is written to ArquivoRetorno. Every exit after parsing writes the struct back into
 * the same ref string through ConverteToXML, so callers read results, messages and status codes
 * from the Param XML they passed in.
 */
using Garlerex.Util;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Envia o pedido de cancelamento de prorrogação de NF-e.
    /// </summary>
    /// <remarks>
    /// Esse evento não possui validação do schema xsd.</remarks>
    internal class EnviaCancPedProrrog
    {
        /// <summary>
        /// Returns false when validation or the certificate lookup stops the request. Returns true
        /// once the web-service call has been made, whatever cStat it produced. In both cases
        /// XmlvParams is replaced with the full serialized struct, so input fields such as Senha
        /// come back in the output too.
        /// </summary>
        internal bool EnviarCancPedProrrog(ref string XmlvParams)
        {
            // LoadXml throws on malformed input and nothing here catches it, so a bad string
            // leaves this method as an exception rather than as a false result.
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);

            // The validator returns true on failure, so a true result here means rejection. It has
            // already written the reason into vParams.MsgResultado, which ConverteToXML carries
            // back. cStat keeps whatever value was parsed from the input, since the validator does
            // not set it.
            if (ValidarEnviarCancPedProrrog(ref vParams.MsgResultado, vParams.SiglaWS, vParams.Versao, vParams.TipoAmbiente, vParams.ArquivoRetorno, vParams.ChaveNFe, vParams.TpEvento, vParams.NroSeq, vParams.IdPedidoCancelado, vParams.TextoAcentuado, vParams.nProt))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // Only a blank certificate name triggers the lookup; a name passed in is used as
            // given.
            if (string.IsNullOrEmpty(vParams.NomeCertificado))
            {
                // The lookup receives NomeCertificado and MsgResultado by ref, and its return code
                // is stored in cStat so that it reaches the caller in the output XML.
                vParams.cStat = nfe.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.MsgResultado);

                // A code above 5402 ends the call with false; 5402 or lower lets the request
                // continue with the name that was found.
                if (vParams.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }

            // Most fields go by value, while MsgDados, MsgRetWS, cStat, MsgResultado,
            // RetNroProtocolo and RetDhProtocolo go by ref so the call can update them in vParams.
            // DataEvento, Proxy, Usuario, Senha and Licenca are passed without any check here.
            vParams.XMLRetorno = nfe.EnviaCancPedProrrog(vParams.SiglaWS, vParams.TipoAmbiente, vParams.NomeCertificado, vParams.Versao, ref vParams.MsgDados, ref vParams.MsgRetWS, ref vParams.cStat, ref vParams.MsgResultado, vParams.ChaveNFe, vParams.TpEvento, vParams.IdPedidoCancelado, vParams.nProt, vParams.TextoAcentuado, vParams.NroSeq, vParams.DataEvento, ref vParams.RetNroProtocolo, ref vParams.RetDhProtocolo, vParams.Proxy, vParams.Usuario, vParams.Senha, vParams.Licenca);

            // Only status 135 with a non-empty return XML leads to a file write. Any other status
            // returns true without writing, and StatusGravacao keeps the parsed input value, which
            // is 0 when the tag is absent or not an integer.
            if (vParams.cStat == 135 && vParams.XMLRetorno != "")
            {
                // GravarArquivo puts its message in MsgRetGravacao. On failure StatusGravacao
                // becomes -1, but the method still returns true.
                if (!ManipulaArquivos.GravarArquivo(out vParams.MsgRetGravacao, vParams.XMLRetorno, vParams.ArquivoRetorno))
                {
                    vParams.StatusGravacao = -1;
                }
            }

            XmlvParams = ConverteToXML(vParams);
            return true;
        }

        /// <summary>
        /// Realiza todas as validações antes de realizar qualquer tratamento interno
        /// </summary>
        /// <param name="msgResultado">Variável de retorno</param>
        /// <returns>TRUE = Ocorreu um erro nas validações</returns>
        private bool ValidarEnviarCancPedProrrog(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string pathXMLAutorizado, string chaveNFe, string tpEvento, int nSeqEvento, string idPedidoCancelado, int textoAcentuado, string nProt)
        {
            // Checks run in a fixed order, and the first failing one sets msgResultado and returns
            // true, so a caller sees one problem at a time. Example: SiglaWS "SP", Versao "1.00"
            // and TipoAmbiente 3 stop at the ambiente check without the key or protocol being
            // examined.
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCancPedProrrog: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCancPedProrrog: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeEnviaCancPedProrrog: o código de tipo de ambiente não é válida.";
                return true;
            }
            // Only the directory part of ArquivoRetorno has to exist already; the file itself need
            // not. A bare name such as "ret.xml" yields an empty directory name, which
            // Directory.Exists reports as missing, so that input is rejected.
            if (string.IsNullOrEmpty(pathXMLAutorizado) || !Directory.Exists(Path.GetDirectoryName(pathXMLAutorizado)))
            {
                msgResultado = "NFeEnviaCancPedProrrog: o diretorio informado no parâmetro 'sArquivoRetorno' não é válido ou não foi informado.";
                return true;
            }
            // Only the length is checked, so any 44-character string passes whether or not it is
            // all digits.
            if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCancPedProrrog: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            // se o evento não for informado
            if (string.IsNullOrEmpty(tpEvento))
            {
                msgResultado = "NFeEnviaCancPedProrrog:o parâmetro sTpEvento não foi informado.";
                return true;
            }

            // The sequence must be 1 through 20 inclusive. 0, which NroSeq holds when its tag is
            // missing or not an integer, fails here.
            if (nSeqEvento < 1 || nSeqEvento > 20)
            {
                msgResultado = "NFeEnviaCancPedProrrog: o número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }
            if (string.IsNullOrEmpty(idPedidoCancelado))
            {
                msgResultado = "NFeEnviaCancPedProrrog: o parâmetro sIdPedidoCancelado não foi informado.";
                return true;
            }
            // Only 0 or 1 is accepted. An absent TextoAcentuado tag leaves the default 0, which
            // passes.
            if (textoAcentuado < 0 || textoAcentuado > 1)
            {
                msgResultado = "NFeEnviaCancPedProrrog: o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                return true;
            }
            // The protocol number must be exactly 15 characters long; its content is not checked.
            if (string.IsNullOrEmpty(nProt) || nProt.Length != 15)
            {
                msgResultado = "NFeEnviaCancPedProrrog: a parâmetro snProt está em branco, ou não possui 15 caracteres.";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills a fresh tParams. Each direct child of the root is matched by exact, case-sensitive
        /// element name, unknown names are ignored, and a repeated tag overwrites the earlier
        /// value. Fields whose tag is absent keep their defaults: null for strings and 0 for ints.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            tParams vParams = new tParams();
            string _conteudo;
            string _nomeTag;

            int vInt;

            XmlDocument _xmlParams = new XmlDocument();
            // With whitespace preserved, formatting between elements becomes whitespace nodes
            // among the children. Their names match no case in the switch, so the loop passes over
            // them.
            _xmlParams.PreserveWhitespace = true;
            _xmlParams.LoadXml(paramsXml);

            // The root element is taken whatever comes before it: a declaration, a line break or
            // nothing.
            XmlNode _raiz = _xmlParams.DocumentElement;

            for (int i = 0; i < _raiz.ChildNodes.Count; i++)
            {
                _nomeTag = _raiz.ChildNodes[i].Name;
                // InnerText is already trimmed here, so the later Trim calls change nothing. Senha
                // is read from the node itself, untrimmed.
                _conteudo = _raiz.ChildNodes[i].InnerText.Trim();
                switch (_nomeTag)
                {
                    case "SiglaWS":
                        vParams.SiglaWS = _conteudo.Trim();
                        break;
                    case "TipoAmbiente":
                        // A value that is not a valid integer, such as "2a" or an empty element,
                        // leaves the field at 0 and raises no error. TipoAmbiente 0 is then
                        // rejected by validation.
                        if (!int.TryParse(_conteudo, out vInt))
                        {
                            break;
                        }
                        vParams.TipoAmbiente = vInt;
                        break;
                    case "NomeCertificado":
                        vParams.NomeCertificado = _conteudo.Trim();
                        break;
                    case "Versao":
                        vParams.Versao = _conteudo.Trim();
                        break;
                    case "MsgDados":
                        vParams.MsgDados = _conteudo.Trim();
                        break;
                    case "MsgRetWS":
                        vParams.MsgRetWS = _conteudo.Trim();
                        break;
                    case "cStat":
                        if (!int.TryParse(_conteudo, out vInt))
                        {
                            break;
                        }
                        vParams.cStat = vInt;
                        break;
                    case "MsgResultado":
                        vParams.MsgResultado = _conteudo.Trim();
                        break;
                    case "ChaveNFe":
                        vParams.ChaveNFe = _conteudo.Trim();
                        break;
                    case "TpEvento":
                        vParams.TpEvento = _conteudo.Trim();
                        break;
                    case "IdPedidoCancelado":
                        vParams.IdPedidoCancelado = _conteudo.Trim();
                        break;
                    // The element is named nProtocolo but fills nProt. ConverteToXML writes it
                    // back under nProtocolo, so the round trip keeps the value.
                    case "nProtocolo":
                        vParams.nProt = _conteudo.Trim();
                        break;
                    case "TextoAcentuado":
                        if (!int.TryParse(_conteudo, out vInt))
                        {
                            break;
                        }
                        vParams.TextoAcentuado = vInt;
                        break;
                    case "NroSeq":
                        if (!int.TryParse(_conteudo, out vInt))
                        {
                            break;
                        }
                        vParams.NroSeq = vInt;
                        break;
                    case "DataEvento":
                        vParams.DataEvento = _conteudo.Trim();
                        break;
                    case "RetNroProtocolo":
                        vParams.RetNroProtocolo = _conteudo.Trim();
                        break;
                    case "RetDhProtocolo":
                        vParams.RetDhProtocolo = _conteudo.Trim();
                        break;
                    case "XMLRetorno":
                        vParams.XMLRetorno = _conteudo.Trim();
                        break;
                    case "MsgRetGravacao":
                        vParams.MsgRetGravacao = _conteudo.Trim();
                        break;
                    case "StatusGravacao":
                        if (!int.TryParse(_conteudo, out vInt))
                        {
                            break;
                        }
                        vParams.StatusGravacao = vInt;
                        break;
                    case "ArquivoRetorno":
                        vParams.ArquivoRetorno = _conteudo.Trim();
                        break;
                    case "Proxy":
                        vParams.Proxy = _conteudo.Trim();
                        break;
                    case "Usuario":
                        vParams.Usuario = _conteudo.Trim();
                        break;
                    case "Senha":
                        vParams.Senha = _raiz.ChildNodes[i].InnerText;
                        break;
                    case "Licenca":
                        vParams.Licenca = _conteudo.Trim();
                        break;
                }
            }
            return vParams;
        }

        /// <summary>
        /// Writes every field back under a Param root, using the element names the parser reads, so
        /// the output can be parsed again by TraformarStringXmlToStruct. Null strings become empty
        /// elements and ints are written as text. XMLRetorno is stored as escaped text inside its
        /// element, not as child XML.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            XDocument xml = new XDocument(
            new XElement("Param",
                new XElement("SiglaWS", vParams.SiglaWS),
                new XElement("TipoAmbiente", vParams.TipoAmbiente),
                new XElement("NomeCertificado", vParams.NomeCertificado),
                new XElement("Versao", vParams.Versao),
                new XElement("MsgDados", vParams.MsgDados),
                new XElement("MsgRetWS", vParams.MsgRetWS),
                new XElement("cStat", vParams.cStat),
                new XElement("MsgResultado", vParams.MsgResultado),
                new XElement("ChaveNFe", vParams.ChaveNFe),
                new XElement("TpEvento", vParams.TpEvento),
                new XElement("IdPedidoCancelado", vParams.IdPedidoCancelado),
                new XElement("nProtocolo", vParams.nProt),
                new XElement("TextoAcentuado", vParams.TextoAcentuado),
                new XElement("NroSeq", vParams.NroSeq),
                new XElement("DataEvento", vParams.DataEvento),
                new XElement("RetNroProtocolo", vParams.RetNroProtocolo),
                new XElement("RetDhProtocolo", vParams.RetDhProtocolo),
                new XElement("XMLRetorno", vParams.XMLRetorno),
                new XElement("MsgRetGravacao", vParams.MsgRetGravacao),
                new XElement("StatusGravacao", vParams.StatusGravacao),
                new XElement("ArquivoRetorno", vParams.ArquivoRetorno),
                new XElement("Proxy", vParams.Proxy),
                new XElement("Usuario", vParams.Usuario),
                new XElement("Senha", vParams.Senha),
                new XElement("Licenca", vParams.Licenca)));

            // XDocument.ToString omits the XML declaration and indents the elements.
            return xml.ToString();
        }

        /// <summary>
        /// As a struct, tParams is copied on assignment. The methods above pass fields of the local
        /// vParams by ref, so updates land in that single copy before it is serialized.
        /// </summary>
        private struct tParams
        {
            public string SiglaWS;
            public int TipoAmbiente;
            public string NomeCertificado;
            public string Versao;
            public string MsgDados;
            public string MsgRetWS;
            public int cStat;
            public string MsgResultado;
            public string ChaveNFe;
            public string TpEvento;
            public string IdPedidoCancelado;
            public string nProt;
            public int TextoAcentuado;
            public int NroSeq;
            public string DataEvento;
            public string RetNroProtocolo;
            public string RetDhProtocolo;
            public string XMLRetorno;
            public string MsgRetGravacao;
            public int StatusGravacao;
            public string ArquivoRetorno;
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
        }

        /// <summary>
        /// One Util instance per EnviaCancPedProrrog object serves both the certificate lookup and
        /// the send.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
    }
}
