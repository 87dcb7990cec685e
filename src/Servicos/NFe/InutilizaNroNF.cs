/*
 * Takes a request as an XML string of named nodes, turns it into a tParams struct, runs checks and
 * calls InutilizaNroNF2G on NFe_Util_2G. The struct is then written back into the same string as
 * the reply. Each step that stops the flow (parameter checks, licence, certificate lookup) still
 * rewrites the string, so the caller reads the outcome from cStat and msgResultado inside it. When
 * the library returns cStat 102, the XML it returned is saved to a file whose name is built from
 * the request fields inside diretorioXML.
 */
using Garlerex.Util;
using NFe_Util_2G;
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.Linq;

namespace Garlerex.Servicos.NFe
{
    class InutilizaNroNF
    {
        /// <summary>
        /// Each instance creates its own library object, and every library call in this class goes
        /// through it.
        /// </summary>
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Carries every input and output of one request. The parser fills it, the flow updates its
        /// fields (several are passed by ref straight into library calls), and ConverteToXML
        /// serializes it. Being a struct, it is copied when passed by value, so changes must be
        /// made on oParams itself.
        /// </summary>
        struct tParams
        {
            public string siglaWS;
            public int tipoAmbiente;
            public string nomeCertificado;
            public string cdEstado;
            public string ano;
            public string cnpj;
            public string modelo;
            public string serie;
            public string nrNFIni;
            public string nrNFFim;
            public string justificativa;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
            public string diretorioXML;
            public string versao;
            public string msgCabec;
            public string msgDados;
            public string msgRetWS;
            public string msgResultado;
            public string nProtocoloInut;
            public string dProtocoloInut;
            /// <summary>
            /// cStat is overwritten at each stage: first 0 or -1 from the checks, then the licence
            /// result, the certificate lookup code and finally the library code.
            /// </summary>
            public int cStat;
            public string xmlRetorno;
            /// <summary>
            /// Stays 0 unless saving the returned XML fails, which sets -1; no path here sets a
            /// success value.
            /// </summary>
            public int statusGravacao;
            public string msgRetGravacao;
        }

        /// <summary>
        /// Returns false when a check, the licence or the certificate lookup stops the flow, and
        /// true once the library call was made, whatever cStat it produced. In every case
        /// XmlvParams is replaced by the serialized struct.
        /// </summary>
        internal bool InutilizarNroNF(ref string XmlvParams)
        {
            tParams oParams = TraformarStringXmlToStruct(XmlvParams);

            // The check method returns true when something is wrong, so this branch is the failure
            // path; it has already filled msgResultado and set cStat to -1.
            if (ValidarInutilizarNroNF(ref oParams.msgResultado, oParams.siglaWS, oParams.tipoAmbiente, oParams.diretorioXML,
                                        oParams.justificativa, oParams.ano, oParams.serie, oParams.cnpj,
                                        oParams.versao, out oParams.cStat, "NFeInutilizar:") == true)
            {
                XmlvParams = ConverteToXML(oParams);
                return false;
            }

            string licenca = oParams.licenca;
            int TipoAmbiente = oParams.tipoAmbiente;
            int produtoLicenca = (int)ValidaLicenca.Produto.NFeLibrary;

            // The fifth argument is true only when the cnpj equals one of the three listed values,
            // and the cnpj is also passed on. cStat and msgResultado come straight from the
            // licence check.
            if (!ValidaLicenca.ValidarLicenca(licenca, TipoAmbiente, (ValidaLicenca.Produto)produtoLicenca, out oParams.msgResultado, out oParams.cStat, oParams.cnpj == "05164989000192" || oParams.cnpj == "02449691000130" || oParams.cnpj == "07728545000168", oParams.cnpj))
            {
                XmlvParams = ConverteToXML(oParams);
                return false;
            }

            // This runs after the checks, which tested diretorioXML as an existing directory; from
            // here on the field holds a file path instead, with a backslash added if missing.
            if (!string.IsNullOrEmpty(oParams.diretorioXML))
            {
                if (oParams.diretorioXML.Last() != '\\') oParams.diretorioXML += @"\";
                // The file name is ano + cnpj + modelo + serie + both numbers padded to nine
                // digits + "-inu.xml". For example, ano 24, modelo 55, serie 1 and range 10 to 20
                // give 24, the cnpj, 551, 000000010, 000000020, then -inu.xml. PadLeft never
                // truncates, so numbers longer than nine digits are kept whole.
                oParams.diretorioXML += oParams.ano + oParams.cnpj + oParams.modelo + oParams.serie + oParams.nrNFIni.PadLeft(9, '0') + oParams.nrNFFim.PadLeft(9, '0') + "-inu.xml";
            }

            if (string.IsNullOrEmpty(oParams.nomeCertificado))
            {
                // Here the lookup code is kept in cStat, so a failure above 5402 reaches the
                // caller with that code in the reply.
                oParams.cStat = nfe.PegaNomeCertificado(ref oParams.nomeCertificado, ref oParams.msgResultado);
                if (oParams.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(oParams);
                    return false;
                }
            }

            oParams.xmlRetorno = nfe.InutilizaNroNF2G(oParams.siglaWS, oParams.tipoAmbiente, oParams.nomeCertificado, oParams.versao, ref oParams.msgDados,
                                            ref oParams.msgRetWS, ref oParams.cStat, ref oParams.msgResultado, oParams.cdEstado, oParams.ano,
                                            oParams.cnpj, oParams.modelo, oParams.serie, oParams.nrNFIni, oParams.nrNFFim,
                                            oParams.justificativa, ref oParams.nProtocoloInut, ref oParams.dProtocoloInut, oParams.proxy,
                                            oParams.usuario, oParams.senha, oParams.licenca);

            // The returned XML is saved only when cStat is 102. For any other code no file is
            // written and statusGravacao stays 0.
            if (oParams.cStat == 102)
            {
                if (!ManipulaArquivos.GravarArquivo(out oParams.msgRetGravacao, oParams.xmlRetorno, oParams.diretorioXML))
                {
                    oParams.statusGravacao = -1;
                }
            }

            XmlvParams = ConverteToXML(oParams);

            return true;
        }

        /// <summary>
        /// Returns true at the first failing check, in the order shown, with a message led by
        /// NOME_FUNCAO and cStat -1; false means every check passed. Only a non-empty
        /// diretorioXMLRet must name an existing directory, and an empty one is allowed.
        /// </summary>
        private bool ValidarInutilizarNroNF(ref string msgResultado, string siglaWS, int tipoAmbiente, string diretorioXMLRet, 
                                                string justificativa, string ano, string serie, string CNPJAutor, 
                                                string versao, out int cStat, string NOME_FUNCAO)
        {
            cStat = 0;

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                cStat = -1;
                return true;
            }

            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                cStat = -1;
                return true;
            }

            if (!String.IsNullOrEmpty(diretorioXMLRet) && !Directory.Exists(diretorioXMLRet))
            {
                msgResultado = NOME_FUNCAO + " o diretorio informado no parâmetro 'sDiretorioXML' não é válido.";
                cStat = -1;
                return true;
            }


            // justificativa, ano, serie and versao come through the parser; if their node is
            // absent they are null, which fails the checks below.
            if (justificativa == null || justificativa.Length < 15)
            {
                msgResultado = NOME_FUNCAO + " a justificativa da inutilização deve ter pelo menos 15 caracteres.";
                cStat = -1;
                return true;
            }

            // "2024" fails and "24" passes. The value was trimmed by the parser, so surrounding
            // spaces don't count toward the two characters.
            if (ano == null || ano.Length != 2)
            {
                msgResultado = NOME_FUNCAO + " o ano deve ser passado com 2 dígitos.";
                cStat = -1;
                return true;
            }

            if (string.IsNullOrEmpty(serie))
            {
                msgResultado = NOME_FUNCAO + " a série é obrigatória. Informe '0' caso não haja série.";
                cStat = -1;
                return true;
            }

            if (string.IsNullOrEmpty(CNPJAutor))
            {
                msgResultado = NOME_FUNCAO + " o CNPJ/CPF é inválido, ou está em branco.";
                cStat = -1;
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                cStat = -1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads every child of the root element, whatever the root's name, and matches each child
        /// name case-sensitively. Unknown names are skipped, including the whitespace nodes kept by
        /// PreserveWhitespace. A missing node leaves the field at its default (null or 0), and a
        /// repeated node overwrites the earlier value. LoadXml throws XmlException on malformed
        /// input.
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
            oXmlCmdRet.PreserveWhitespace = true;
            oXmlCmdRet.LoadXml(paramsXml);

            // pega o node Param (ignora o cabeçalho)
            oXmlNodeCmdRet = oXmlCmdRet.DocumentElement;


            for (int x = 0; x < oXmlNodeCmdRet.ChildNodes.Count; x++)
            {
                vNomeNode = oXmlNodeCmdRet.ChildNodes[x].Name;
                // The text is trimmed here, so the further Trim calls below change nothing.
                vInnerText = oXmlNodeCmdRet.ChildNodes[x].InnerText.Trim();

                switch (vNomeNode)
                {
                    case "siglaWS":
                        vParams.siglaWS = vInnerText.Trim();
                        break;
                    case "tipoAmbiente":
                        // Non-numeric text is ignored, which leaves tipoAmbiente at 0 unless an
                        // earlier node set it; 0 then fails the ambiente check.
                        if (int.TryParse(vInnerText, out intVal))
                        {
                            vParams.tipoAmbiente = intVal;
                        }
                        break;
                    case "nomeCertificado":
                        vParams.nomeCertificado = vInnerText.Trim();
                        break;
                    case "cdEstado":
                        vParams.cdEstado = vInnerText.Trim();
                        break;
                    case "ano":
                        vParams.ano = vInnerText.Trim();
                        break;
                    case "cnpj":
                        // Only the cnpj goes through TrataDados.TratarCNPJCPF, and its result is
                        // what the checks, the licence test and the file name use.
                        vParams.cnpj = ((TrataDados.TratarCNPJCPF(vInnerText)));
                        break;
                    case "modelo":
                        vParams.modelo = vInnerText.Trim();
                        break;
                    case "serie":
                        vParams.serie = vInnerText.Trim();
                        break;
                    case "nrNFIni":
                        vParams.nrNFIni = vInnerText.Trim();
                        break;
                    case "nrNFFim":
                        vParams.nrNFFim = vInnerText.Trim();
                        break;
                    case "justificativa":
                        vParams.justificativa = vInnerText.Trim();
                        break;
                    case "proxy":
                        vParams.proxy = vInnerText.Trim();
                        break;
                    case "usuario":
                        vParams.usuario = vInnerText.Trim();
                        break;
                    case "senha":
                        vParams.senha = vInnerText.Trim();
                        break;
                    case "licenca":
                        vParams.licenca = vInnerText.Trim();
                        break;
                    case "diretorioXML":
                        vParams.diretorioXML = vInnerText.Trim();
                        break;
                    case "versao":
                        vParams.versao = vInnerText.Trim();
                        break;
                    case "msgCabec":
                        vParams.msgCabec = vInnerText.Trim();
                        break;
                    case "msgDados":
                        vParams.msgDados = vInnerText.Trim();
                        break;
                    case "msgRetWS":
                        vParams.msgRetWS = vInnerText.Trim();
                        break;
                    case "msgResultado":
                        vParams.msgResultado = vInnerText.Trim();
                        break;
                    case "nProtocoloInut":
                        vParams.nProtocoloInut = vInnerText.Trim();
                        break;
                    case "dProtocoloInut":
                        vParams.dProtocoloInut = vInnerText.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(vInnerText, out intVal))
                        {
                            vParams.cStat = intVal;
                        }
                        break;
                }
            }

            return vParams;
        }

        /// <summary>
        /// Node names written here match the ones read in.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            XDocument xOutXml;

            // Builds a Param root with one child per field, in a fixed order. Null strings become
            // empty elements, so they parse back as empty strings rather than null. xmlRetorno,
            // statusGravacao and msgRetGravacao are written, but the parser has no case for them,
            // so they are not read back.
            xOutXml = new XDocument(
                    new XElement("Param",

                        new XElement("siglaWS", vParams.siglaWS),
                        new XElement("tipoAmbiente", vParams.tipoAmbiente),
                        new XElement("nomeCertificado", vParams.nomeCertificado),
                        new XElement("cdEstado", vParams.cdEstado),
                        new XElement("ano", vParams.ano),
                        new XElement("cnpj", vParams.cnpj),
                        new XElement("modelo", vParams.modelo),
                        new XElement("serie", vParams.serie),
                        new XElement("nrNFIni", vParams.nrNFIni),
                        new XElement("nrNFFim", vParams.nrNFFim),
                        new XElement("justificativa", vParams.justificativa),
                        new XElement("proxy", vParams.proxy),
                        new XElement("usuario", vParams.usuario),
                        new XElement("senha", vParams.senha),
                        new XElement("licenca", vParams.licenca),
                        new XElement("diretorioXML", vParams.diretorioXML),
                        new XElement("versao", vParams.versao),
                        new XElement("msgCabec", vParams.msgCabec),
                        new XElement("msgDados", vParams.msgDados),
                        new XElement("msgRetWS", vParams.msgRetWS),
                        new XElement("msgResultado", vParams.msgResultado),
                        new XElement("nProtocoloInut", vParams.nProtocoloInut),
                        new XElement("dProtocoloInut", vParams.dProtocoloInut),
                        new XElement("cStat", vParams.cStat),
                        new XElement("xmlRetorno", vParams.xmlRetorno),
                        new XElement("statusGravacao", vParams.statusGravacao),
                        new XElement("msgRetGravacao", vParams.msgRetGravacao)
                    )
                    );

            return xOutXml.ToString();
        }
    }
}
