/*
 * Handles one request passed as an XML string. It parses the string into a tParams struct,
 * normalizes both CNPJ/CPF fields, validates, finds a certificate when none is named, checks the
 * licence and calls EnviaAtorInter on NFe_Util_2G. Each stop point serializes the struct back into
 * the same string before returning false. When the library returns cStat 128, the XML it returned
 * is written to pathArquivoXML and cStatGravaArq records the outcome. Node names here are
 * capitalized, unlike those read by InutilizaNroNF, so the two request formats cannot be swapped.
 */
using Garlerex.Util;
using global::Util;
using NFe_Util_2G;
using System;
using System.Xml;
using System.Xml.Linq;

namespace Garlerex.Servicos.NFe
{
    class NFeEnviaAtorInter
    {
        /// <summary>
        /// Each instance holds one library object, and every call below goes through it.
        /// </summary>
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
        /// <summary>
        /// Holds the request fields and the library's outputs for one call. Fields are passed by
        /// ref directly into the library, and the whole struct is rewritten as XML at the end. As a
        /// value type it is copied into ConverteToXML, which only reads it.
        /// </summary>
        struct tParams
        {
            public string siglaWS;
            public int tipoAmbiente;
            public string nomeCertificado;
            public string versao;
            public string msgDados;
            public string msgRetWS;
            public int cStat;
            public string msgResultado;

            public string chaveNFe;
            public string CNPJCPFAutor;
            public string dhEvento;
            public string orgaoAutor;
            /// <summary>
            /// The checks accept only 1 to 3, so a missing or non-numeric node leaves 0, which
            /// fails.
            /// </summary>
            public int tpAutor;
            public string verAplic;
            public string CNPJCPFAutorizado;
            /// <summary>
            /// Must be 0 or 1. Since 0 is also the default when the node is absent, an omitted
            /// value passes as 0.
            /// </summary>
            public int tpAutorizacao;
            /// <summary>
            /// No range check is made on nroSeqEvento; it goes to the library as parsed, or as 0 if
            /// absent.
            /// </summary>
            public int nroSeqEvento;

            public string nroProtocolo;
            public string dhProtocolo;

            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
            public string retXMLProtocoloAutorizado;
            /// <summary>
            /// Holds 0 when cStat was not 128, 1 when the file was written and -1 when writing
            /// failed.
            /// </summary>
            public int cStatGravaArq;
            public string msgRetResultGravaArq;
            public string pathArquivoXML;
        };
        /// <summary>
        /// XmlvParams is rewritten on every exit, so the caller also sees msgResultado for the
        /// failures.
        /// </summary>
        public bool NFeEnviarAtorInter(ref string XmlvParams)
        {
            // Returns false when a check, the certificate lookup or the licence stops the flow,
            // and true once the library was called, whatever cStat it gave.
            tParams oParams = TraformarStringXmlToStruct(XmlvParams);
             
            // Both CNPJ/CPF values are normalized before the checks, so a value that is empty
            // after normalizing is reported as invalid.
            oParams.CNPJCPFAutor = TrataDados.RetornaApenasNumeros(oParams.CNPJCPFAutor);
            oParams.CNPJCPFAutorizado = TrataDados.RetornaApenasNumeros(oParams.CNPJCPFAutorizado);

            if (!ValidarEnviarAtorInter("NFeEnviarAtorInter:", ref oParams.msgResultado, oParams.versao, oParams.tipoAmbiente,
                                        oParams.CNPJCPFAutor, oParams.chaveNFe, oParams.CNPJCPFAutorizado, oParams.tpAutor, oParams.tpAutorizacao))
            {
                XmlvParams = ConverteToXML(oParams);
                return false;
            }

            // The lookup's return code is not stored. Anything above 5402 stops the flow with
            // msgResultado set and cStat still as parsed from the request.
            if (string.IsNullOrEmpty(oParams.nomeCertificado))
            {
                /* Tratativa para encontrar o certificado digital instalado no windows do cliente*/
                if (nfe.PegaNomeCertificado(ref oParams.nomeCertificado, ref oParams.msgResultado) > 5402)
                {
                    XmlvParams = ConverteToXML(oParams);
                    return false;
                }
            }

            string licenca = oParams.licenca;
            int TipoAmbiente = oParams.tipoAmbiente;
            int produtoLicenca = (int)ValidaLicenca.Produto.NFeLibrary;

            // Here the licence comes after the certificate lookup. The fifth argument is true only
            // for the three listed CNPJCPFAutor values. cStat and msgResultado are overwritten,
            // and a failing message gets the function prefix.
            if (!ValidaLicenca.ValidarLicenca(licenca, TipoAmbiente, (ValidaLicenca.Produto)produtoLicenca, out oParams.msgResultado, out oParams.cStat, oParams.CNPJCPFAutor == "05164989000192" || oParams.CNPJCPFAutor == "02449691000130" || oParams.CNPJCPFAutor == "07728545000168", oParams.CNPJCPFAutor))
            {
                oParams.msgResultado = "NFeEnviarAtorInter: " + oParams.msgResultado;
                XmlvParams = ConverteToXML(oParams);
                return false;
            }

            // The library's return value is kept as the authorized XML, and nroProtocolo and
            // dhProtocolo are filled by ref.
            oParams.retXMLProtocoloAutorizado = nfe.EnviaAtorInter(oParams.siglaWS, oParams.tipoAmbiente, oParams.nomeCertificado, oParams.versao, ref oParams.msgDados,
                ref oParams.msgRetWS, ref oParams.cStat, ref oParams.msgResultado, oParams.chaveNFe, oParams.CNPJCPFAutor, oParams.dhEvento, oParams.orgaoAutor,
                oParams.tpAutor, oParams.verAplic, oParams.CNPJCPFAutorizado, oParams.tpAutorizacao, oParams.nroSeqEvento, ref oParams.nroProtocolo,
                ref oParams.dhProtocolo, oParams.proxy, oParams.usuario, oParams.senha, oParams.licenca);

            // Only cStat 128 triggers the save. The path comes from PathArquivoXML in the request
            // and is not checked beforehand.
            if (oParams.cStat == 128)
            {
                if (!ManipulaArquivo.gravarArquivo(out oParams.msgRetResultGravaArq, oParams.retXMLProtocoloAutorizado, oParams.pathArquivoXML))
                {
                    oParams.cStatGravaArq = -1;
                }
                else
                {
                    oParams.cStatGravaArq = 1;
                }
            }

            // This point is reached after the library call whatever cStat is. The output carries
            // the library's messages, the protocol fields and the save outcome.
            XmlvParams = ConverteToXML(oParams);

            return true;
        }

        /// <summary>
        /// Checks run in the order shown and stop at the first failure, with a message led by
        /// NOME_FUNCAO; true means all passed. Because the key is checked before tipoAmbiente, a
        /// request with no key and a bad ambiente reports the key.
        /// </summary>
        private bool ValidarEnviarAtorInter(string NOME_FUNCAO, ref string msgResultado, string versao, int tipoAmbiente, 
                                            string CNPJCPFAutor, string chaveNFe, string CNPJCPFAutorizado, int tpAutor, int tpAutorizacao)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a versão.";
                return false;
            }

            // Only emptiness is checked for the key, not its length or content.
            if (string.IsNullOrEmpty(chaveNFe))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a chave da NF-e.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = NOME_FUNCAO + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(CNPJCPFAutor))
            {
                msgResultado = NOME_FUNCAO + " CNPJ/CPF do autor informado não é válido.";
                return false;
            }

            // Both parties are required, but neither is checked for length, only for being empty
            // after normalization.
            if (string.IsNullOrEmpty(CNPJCPFAutorizado))
            {
                msgResultado = NOME_FUNCAO + " CNPJ/CPF do autorizado informado não é válido.";
                return false;
            }

            // Only 1 to 3 are accepted, as the message lists.
            if (tpAutor < 1 || tpAutor > 3)
            {
                msgResultado = NOME_FUNCAO + " Tipo de autor informado não é válido. As opções são: 1-Geração do Evento pelo Emitente, 2-Geração do Evento pelo Destinatário ou 3-Geração do Evento pelo Transportador Contratado.";
                return false;
            }

            // 0 is valid here, so unlike tpAutor, an absent TpAutorizacao node passes.
            if (tpAutorizacao < 0 || tpAutorizacao > 1)
            {
                msgResultado = NOME_FUNCAO + " Tipo de autorização informado não é válido. As opções são: 0–Não permite ou 1–Permite o transportador autorizado pelo emitente ou destinatário autorizar outros transportadores para ter acesso ao download da NF-e.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps each child of the root by exact, case-sensitive name. "cStat" and "cStatGravaArq"
        /// start lower-case while the rest are capitalized, so names such as "CStat" or "senha" are
        /// ignored. Absent nodes leave defaults, repeated nodes overwrite earlier ones, and LoadXml
        /// throws XmlException on malformed XML.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            string vNomeNode;
            string vInnerText;

            int intVal;

            XmlDocument oXmlCmdRet;
            XmlNode oXmlNodeCmdRet;

            tParams vParams = new tParams();

            // Carregar XML do arquivo de comandos
            oXmlCmdRet = new XmlDocument();
            // With whitespace kept, the root's children can include whitespace nodes between
            // elements. Their name matches no case, so the loop skips them.
            oXmlCmdRet.PreserveWhitespace = true;
            oXmlCmdRet.LoadXml(paramsXml);

            // pega o node Param (ignora o cabeçalho)
            oXmlNodeCmdRet = oXmlCmdRet.DocumentElement;


            for (int x = 0; x < oXmlNodeCmdRet.ChildNodes.Count; x++)
            {
                vNomeNode = oXmlNodeCmdRet.ChildNodes[x].Name;
                // Trimmed once here; every field except Senha takes this text.
                vInnerText = oXmlNodeCmdRet.ChildNodes[x].InnerText.Trim();

                switch (vNomeNode)
                {
                    case "SiglaWS":
                        vParams.siglaWS = vInnerText.Trim();
                        break;
                    case "TipoAmbiente":
                        // Only text that parses as an int is taken; otherwise the field keeps its
                        // prior value, which is 0 at first.
                        if (int.TryParse(vInnerText, out intVal))
                        {
                            vParams.tipoAmbiente = intVal;
                        }
                        break;
                    case "NomeCertificado":
                        vParams.nomeCertificado = vInnerText.Trim();
                        break;
                    case "Versao":
                        vParams.versao = vInnerText.Trim();
                        break;
                    case "MsgDados":
                        vParams.msgDados = vInnerText.Trim();
                        break;
                    case "MsgRetWS":
                        vParams.msgRetWS = vInnerText.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(vInnerText, out intVal))
                        {
                            vParams.cStat = intVal;
                        }
                        break;
                    case "MsgResultado":
                        vParams.msgResultado = vInnerText.Trim();
                        break;
                    case "ChaveNFe":
                        vParams.chaveNFe = vInnerText.Trim();
                        break;
                    case "CNPJCPFAutor":
                        vParams.CNPJCPFAutor = vInnerText.Trim();
                        break;
                    case "DhEvento":
                        vParams.dhEvento = vInnerText.Trim();
                        break;
                    case "OrgaoAutor":
                        vParams.orgaoAutor = vInnerText.Trim();
                        break;
                    case "TpAutor":
                        if (int.TryParse(vInnerText, out intVal))
                        {
                            vParams.tpAutor = intVal;
                        }
                        break;
                    case "VerAplic":
                        vParams.verAplic = vInnerText.Trim();
                        break;
                    case "CNPJCPFAutorizado":
                        vParams.CNPJCPFAutorizado = vInnerText.Trim();
                        break;
                    case "TpAutorizacao":
                        if (int.TryParse(vInnerText, out intVal))
                        {
                            vParams.tpAutorizacao = intVal;
                        }
                        break;
                    case "NroSeqEvento":
                        if (int.TryParse(vInnerText, out intVal))
                        {
                            vParams.nroSeqEvento = intVal;
                        }
                        break;
                    case "NroProtocolo":
                        vParams.nroProtocolo = vInnerText.Trim();
                        break;
                    case "DhProtocolo":
                        vParams.dhProtocolo = vInnerText.Trim();
                        break;
                    case "Proxy":
                        vParams.proxy = vInnerText.Trim();
                        break;
                    case "Usuario":
                        vParams.usuario = vInnerText.Trim();
                        break;
                    case "Senha":
                        vParams.senha = oXmlNodeCmdRet.ChildNodes[x].InnerText; // LIMPEZA ANTERIOR: .Trim(); <- Quando o usuário possuia padrão de senha com um espaço no final, não permitia o acesso da mesma.
                        break;
                    case "Licenca":
                        vParams.licenca = vInnerText.Trim();
                        break;
                    case "RetXMLProtocoloAutorizado":
                        vParams.retXMLProtocoloAutorizado = vInnerText.Trim();
                        break;
                    case "cStatGravaArq":
                        if (int.TryParse(vInnerText, out intVal))
                        {
                            vParams.cStatGravaArq = intVal;
                        }
                        break;
                    case "MsgRetResultGravaArq":
                        vParams.msgRetResultGravaArq = vInnerText.Trim();
                        break;
                    case "PathArquivoXML":
                        vParams.pathArquivoXML = vInnerText.Trim();
                        break;

                }
            }

            return vParams;
        }

        private string ConverteToXML(tParams vParams)
        {
            XDocument xOutXml;

            // The output uses the same node names the parser reads, so a returned string can be
            // fed back in. Null strings become empty elements and so come back as empty strings
            // rather than null, while Senha is written untrimmed, as it was read.
            xOutXml = new XDocument(

                    new XElement("Param",

                        new XElement("SiglaWS", vParams.siglaWS),
                        new XElement("TipoAmbiente", vParams.tipoAmbiente),
                        new XElement("NomeCertificado", vParams.nomeCertificado),
                        new XElement("Versao", vParams.versao),
                        new XElement("MsgDados", vParams.msgDados),
                        new XElement("MsgRetWS", vParams.msgRetWS),
                        new XElement("cStat", vParams.cStat),
                        new XElement("MsgResultado", vParams.msgResultado),
                        new XElement("ChaveNFe", vParams.chaveNFe),
                        new XElement("CNPJCPFAutor", vParams.CNPJCPFAutor),
                        new XElement("DhEvento", vParams.dhEvento),
                        new XElement("OrgaoAutor", vParams.orgaoAutor),
                        new XElement("TpAutor", vParams.tpAutor),
                        new XElement("VerAplic", vParams.verAplic),
                        new XElement("CNPJCPFAutorizado", vParams.CNPJCPFAutorizado),
                        new XElement("TpAutorizacao", vParams.tpAutorizacao),
                        new XElement("NroSeqEvento", vParams.nroSeqEvento),

                        new XElement("NroProtocolo", vParams.nroProtocolo),
                        new XElement("DhProtocolo", vParams.dhProtocolo),

                        new XElement("Proxy", vParams.proxy),
                        new XElement("Usuario", vParams.usuario),
                        new XElement("Senha", vParams.senha),
                        new XElement("Licenca", vParams.licenca),
                        new XElement("RetXMLProtocoloAutorizado", vParams.retXMLProtocoloAutorizado),
                        new XElement("cStatGravaArq", vParams.cStatGravaArq),
                        new XElement("MsgRetResultGravaArq", vParams.msgRetResultGravaArq),
                        new XElement("PathArquivoXML", vParams.pathArquivoXML)

                    )
                    );

            return xOutXml.ToString();
        }
    }
}
