/*
 * Runs an NFSe query for services taken, driven by a parameter XML string that serves as both
 * input and output. The string is parsed into the tParams struct and its number and dates are
 * normalized. A certificate name is looked up when none is given, the parties' CNPJ/CPF values are
 * checked and split, and the licence is checked before the NFSe utility is called. Every exit,
 * early or not, serializes the struct back over the caller's string, so status and messages travel
 * there while the return value carries only the reply. The reader and the writer use the same
 * element names, so the output XML can be fed back in as input.
 */
namespace Garlerex.Servicos.NFSe
{
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using Garlerex.Util;

    internal class ConsultaNFSeServicoTomado
    {
        /// <summary>
        /// The same instance serves the certificate-name lookup and the query call below.
        /// </summary>
        private NFSe_Util.Util nfse = new NFSe_Util.Util();

        /// <summary>
        /// Returns the web service reply, or an empty string on any validation, certificate or
        /// licence failure. XmlvParams is rewritten on every exit, so the caller also sees cStat
        /// and MsgResultado for those failures.
        /// </summary>
        internal string ConsultarNFSeServicoTomado(ref string XmlvParams)
        {
            // The validation step fills these from the combined CNPJCPF fields. For each party at
            // most one of the pair is non-empty, and both stay empty when the field is absent.
            string CNPJTomador;
            string CPFTomador;
            string CNPJConsulente;
            string CPFConsulente;
            string CNPJIntermediario;
            string CPFIntermediario;

            /**************************************************************************/
            // TRANSFORMAR O XML EM ESTRUTURA
            tParams Params;
            // The parameter element is the root; see TraformarStringXmlToStruct.
            Params = TraformarStringXmlToStruct(XmlvParams);
            /**************************************************************************/

            // A query by period alone may leave NumeroNfse out; it is then taken as empty.
            Params.NumeroNFSe = TrataDados.RetornaApenasNumeros(Params.NumeroNFSe ?? "");
            // Each date is reparsed and rewritten as yyyy-MM-dd, e.g. "05/03/2024" becomes
            // "2024-03-05". The dates are read as pt-BR (day first, or yyyy-MM-dd) on any machine,
            // and text that does not parse ends the call with cStat -1 and its message.
            CultureInfo culturaBR = new CultureInfo("pt-BR");
            // Holds the last date that failed to parse. The checks run emission start, emission
            // end, competência start, then competência end, so when several dates are bad the
            // message names the latest of them in that order. Valid dates are still rewritten, so
            // the returned XML mixes reformatted dates with the bad text left as given.
            string dataInvalida = null;
            if (!string.IsNullOrEmpty(Params.DataInicialEmissao))
            {
                DateTime dtIniEmiss;
                if (DateTime.TryParse(Params.DataInicialEmissao, culturaBR, DateTimeStyles.None, out dtIniEmiss))
                    Params.DataInicialEmissao = dtIniEmiss.ToString("yyyy-MM-dd");
                else
                    dataInvalida = Params.DataInicialEmissao;
            }
            if (!string.IsNullOrEmpty(Params.DataFinalEmissao))
            {
                DateTime dtFimEmiss;
                if (DateTime.TryParse(Params.DataFinalEmissao, culturaBR, DateTimeStyles.None, out dtFimEmiss))
                    Params.DataFinalEmissao = dtFimEmiss.ToString("yyyy-MM-dd");
                else
                    dataInvalida = Params.DataFinalEmissao;
            }
            if (!string.IsNullOrEmpty(Params.DataInicialCompetencia))
            {
                DateTime DtIniComp;
                if (DateTime.TryParse(Params.DataInicialCompetencia, culturaBR, DateTimeStyles.None, out DtIniComp))
                    Params.DataInicialCompetencia = DtIniComp.ToString("yyyy-MM-dd");
                else
                    dataInvalida = Params.DataInicialCompetencia;
            }
            if (!string.IsNullOrEmpty(Params.DataFinalCompetencia))
            {
                DateTime DtFimComp;
                if (DateTime.TryParse(Params.DataFinalCompetencia, culturaBR, DateTimeStyles.None, out DtFimComp))
                    Params.DataFinalCompetencia = DtFimComp.ToString("yyyy-MM-dd");
                else
                    dataInvalida = Params.DataFinalCompetencia;
            }
            // Returning here skips the certificate lookup, validation and licence check, so the
            // caller reads the -1 set by this step.
            if (dataInvalida != null)
            {
                Params.cStat = -1;
                Params.MsgResultado = "NFSeConsultarServicoTomado: a data '" + dataInvalida + "' não é válida.";
                XmlvParams = ConverteToXML(Params);
                return "";
            }

            // Only an empty name triggers the lookup; a name given by the caller is passed on as
            // is. The lookup writes its chosen name into Params.NomeCertificado through ref, so
            // that name also appears in the returned XML.
            if (string.IsNullOrEmpty(Params.NomeCertificado))
            {
                Params.cStat = nfse.PegaNomeCertificado(ref Params.NomeCertificado, out Params.MsgResultado);
                // Any status above 5402 stops the call and keeps the lookup's code and message;
                // 5402 or lower goes on. For example, 5402 continues and 5403 returns. On the path
                // that continues, the licence check and the query overwrite cStat and MsgResultado
                // again.
                if (Params.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(Params);
                    return "";
                }
            }

            //VALIDA OS DADOS
            if (ValidarConsultarNFSeServicoTomado("NFSeConsultarServicoTomado:", ref Params.MsgResultado, Params.CdMunicipio, Params.TipoAmbiente, Params.CNPJCPFPrestador, out string CNPJPrestador, out string CPFPrestador, Params.CNPJCPFTomador, out CNPJTomador, out CPFTomador, Params.CNPJCPFConsulente, out CNPJConsulente, out CPFConsulente, Params.CNPJCPFIntermediario, out CNPJIntermediario, out CPFIntermediario))
            {
                // The validator returns true on failure, after writing its message into
                // MsgResultado. It sets no status, so -1 is set here. The raw CNPJCPF fields in
                // Params stay as the caller wrote them; only the split values carry the cleaned
                // text.
                Params.cStat = -1;
                XmlvParams = ConverteToXML(Params);
                return "";
            }

            //VALIDA LICENCA
            if (!ValidaLicenca.ValidarLicenca(Params.Licenca, Params.TipoAmbiente, ValidaLicenca.Produto.NFSe, out Params.MsgResultado, out Params.cStat, (Params.CdMunicipio == "3501608") || (Params.CNPJCPFConsulente == "05164989000192") || (Params.CNPJCPFConsulente == "02449691000130")
                                                                                                                                           || (Params.CNPJCPFConsulente == "07728545000168"), Params.CNPJCPFConsulente))
            {
                // The licence check has already set cStat and the message through its out
                // arguments; only the function-name prefix is added here. Its fifth argument is
                // true for one fixed municipality code or for three fixed consulente numbers.
                // These are compared with the raw consulente text before any cleaning, so only an
                // exact match of that text counts.
                Params.MsgResultado = "NFSeConsultarServicoTomado: " + Params.MsgResultado;
                XmlvParams = ConverteToXML(Params);
                return "";
            }

            // The query receives the split CNPJ/CPF values rather than the raw fields. It writes
            // its status, message, data, list, next-page marker, return messages and SOAP texts
            // straight into Params, replacing anything the input XML held for those fields. Its
            // reply is returned whatever cStat it sets.
            string result = nfse.ConsultaNFSeServicoTomado_v2(Params.CdMunicipio,
                                                              Params.NomeCertificado,
                                                              Params.TipoAmbiente,
                                                              Params.Versao,
                                                              out Params.MsgDados,
                                                              out Params.cStat,
                                                              out Params.MsgResultado,
                                                              CNPJConsulente,
                                                              CPFConsulente,
                                                              Params.IMConsulente,
                                                              CNPJPrestador,
                                                              CPFPrestador,
                                                              Params.IMPrestador,
                                                              Params.NumeroNFSe,
                                                              Params.DataInicialEmissao,
                                                              Params.DataFinalEmissao,
                                                              Params.DataInicialCompetencia,
                                                              Params.DataFinalCompetencia,
                                                              CNPJTomador,
                                                              CPFTomador,
                                                              Params.IMTomador,
                                                              CNPJIntermediario,
                                                              CPFIntermediario,
                                                              Params.IMIntermediario,
                                                              Params.Pagina,
                                                              out Params.ListaNFSe,
                                                              out Params.ProximaPag,
                                                              out Params.ListaMensagemRetorno,
                                                              out Params.SoapMsgTx,
                                                              out Params.SoapMsgRx,
                                                              Params.Proxy,
                                                              Params.Usuario,
                                                              Params.Senha,
                                                              Params.Licenca);

            // Serialized only after the call, so the returned XML holds the query's outputs next
            // to the inputs echoed back.
            XmlvParams = ConverteToXML(Params);

            return result;
        }

        /// <summary>
        /// Returns true when a parameter is wrong, with msgResultado set to NOME_FUNCAO plus the
        /// reason, and false when all pass. Checks run municipality, environment, then prestador,
        /// tomador, consulente and intermediário, and the first failure stops the rest. The
        /// municipality is checked only for presence, not for its form.
        /// </summary>
        private bool ValidarConsultarNFSeServicoTomado(string NOME_FUNCAO, ref string msgResultado, string cMunicipio, int tipoAmbiente,
                                                       string CNPJCPFPrestador, out string CNPJPrestador, out string CPFPrestador,
                                                       string CNPJCPFTomador, out string CNPJTomador, out string CPFTomador,
                                                       string CNPJCPFConsulente, out string CNPJConsulente, out string CPFConsulente,
                                                       string CNPJCPFIntermediario, out string CNPJIntermediario, out string CPFIntermediario)
        {
            //Parametros necessários para montar a uri do web service
            CNPJPrestador = "";
            // All out values are cleared up front because each early return leaves the later
            // parties unset, and C# requires every out argument to be assigned.
            CPFPrestador = "";
            CNPJTomador = "";
            CPFTomador = "";
            CNPJConsulente = "";
            CPFConsulente = "";
            CNPJIntermediario = "";
            CPFIntermediario = "";

            if (string.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = NOME_FUNCAO + " o parâmetro 'sCdMunicípio' deve conter o código do IBGE do município que será consultado.";
                return true;
            }
            // Only 1 and 2 pass. A missing or non-numeric TipoAmbiente is read as 0 and is
            // rejected here.
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }
            if (!string.IsNullOrEmpty(CNPJCPFPrestador))
            {
                // An empty party is skipped. Otherwise TratarCNPJCPF's result decides: an empty
                // string is treated as invalid, and a non-empty one is sorted by length below.
                CNPJCPFPrestador = TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
                if (CNPJCPFPrestador == "")
                {
                    msgResultado = NOME_FUNCAO + " o CNPJ/CPF do prestador não é válido.";
                    return true;
                }
                else
                {
                    // A 14-character result becomes the CNPJ and an 11-character one the CPF. Any
                    // other non-empty length, such as 12, leaves both empty and passes without an
                    // error. The same rule holds for the three parties that follow.
                    if (CNPJCPFPrestador.Length == 14)
                    {
                        CNPJPrestador = CNPJCPFPrestador;
                    }
                    else if (CNPJCPFPrestador.Length == 11)
                    {
                        CPFPrestador = CNPJCPFPrestador;
                    }
                }
            }
            if (!string.IsNullOrEmpty(CNPJCPFTomador))
            {
                CNPJCPFTomador = TrataDados.TratarCNPJCPF(CNPJCPFTomador);
                if (CNPJCPFTomador == "")
                {
                    msgResultado = NOME_FUNCAO + " o CNPJ/CPF do tomador não é válido.";
                    return true;
                }
                else
                {
                    if (CNPJCPFTomador.Length == 14)
                    {
                        CNPJTomador = CNPJCPFTomador;
                    }
                    else if (CNPJCPFTomador.Length == 11)
                    {
                        CPFTomador = CNPJCPFTomador;
                    }
                }
            }
            if (!string.IsNullOrEmpty(CNPJCPFConsulente))
            {
                // The cleaned consulente value feeds only the query; the licence check in the
                // caller uses the raw field instead.
                CNPJCPFConsulente = TrataDados.TratarCNPJCPF(CNPJCPFConsulente);
                if (CNPJCPFConsulente == "")
                {
                    msgResultado = NOME_FUNCAO + " o CNPJ/CPF do consulente não é válido.";
                    return true;
                }
                else
                {
                    if (CNPJCPFConsulente.Length == 14)
                    {
                        CNPJConsulente = CNPJCPFConsulente;
                    }
                    else if (CNPJCPFConsulente.Length == 11)
                    {
                        CPFConsulente = CNPJCPFConsulente;
                    }
                }
            }
            if (!string.IsNullOrEmpty(CNPJCPFIntermediario))
            {
                CNPJCPFIntermediario = TrataDados.TratarCNPJCPF(CNPJCPFIntermediario);
                if (CNPJCPFIntermediario == "")
                {
                    msgResultado = NOME_FUNCAO + " o CNPJ/CPF do Intermediário não é válido.";
                    return true;
                }
                else
                {
                    if (CNPJCPFIntermediario.Length == 14)
                    {
                        CNPJIntermediario = CNPJCPFIntermediario;
                    }
                    else if (CNPJCPFIntermediario.Length == 11)
                    {
                        CPFIntermediario = CNPJCPFIntermediario;
                    }
                }
            }

            // Reached only when every party that is present has passed; absent parties leave their
            // pair empty.
            return false;
        }

        /// <summary>
        /// Reads the root element's children by element name. Unknown names are ignored, and
        /// repeated names keep the last value. Text is trimmed, and a non-numeric TipoAmbiente is
        /// left at 0.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            string Key;
            string Value;
            int valInt;
            // The struct starts with null strings and zero numbers, so any element missing from
            // the XML stays null. cStat and MsgDados have no case below, so they always start at 0
            // and null, whatever the input holds.
            tParams Params = new tParams();
            // With whitespace preserved, the text between elements also becomes child nodes. Their
            // names start with '#', match no case and are skipped.
            XmlDocument xmlDoc = new XmlDocument
            {
                PreserveWhitespace = true
            };
            // Malformed XML makes LoadXml throw. Nothing here catches it, so the exception leaves
            // the public method before XmlvParams is rewritten.
            xmlDoc.LoadXml(paramsXml);
            // The root element is the parameter element, whatever comes before it.
            XmlNode TagParam = xmlDoc.DocumentElement;

            // Only the root's direct children are read. An element with nested children
            // contributes their joined text as its value.
            for (int i = 0; i < TagParam.ChildNodes.Count; i++)
            {
                Key = TagParam.ChildNodes[i].Name;
                Value = TagParam.ChildNodes[i].InnerText.Trim();
                // Names match exactly, case included. The element is 'NumeroNfse', the same
                // spelling ConverteToXML writes, although the field is named NumeroNFSe.
                switch (Key)
                {
                    case "CdMunicipio":
                        Params.CdMunicipio = Value;
                        break;
                    case "NomeCertificado":
                        Params.NomeCertificado = Value;
                        break;
                    case "TipoAmbiente":
                        if (int.TryParse(Value, out valInt))
                        {
                            Params.TipoAmbiente = valInt;
                        }
                        break;
                    case "Versao":
                        Params.Versao = Value;
                        break;
                    case "MsgResultado":
                        Params.MsgResultado = Value;
                        break;
                    case "CNPJCPFConsulente":
                        Params.CNPJCPFConsulente = Value;
                        break;
                    case "IMConsulente":
                        Params.IMConsulente = Value;
                        break;
                    case "CNPJCPFPrestador":
                        Params.CNPJCPFPrestador = Value;
                        break;
                    case "IMPrestador":
                        Params.IMPrestador = Value;
                        break;
                    case "NumeroNfse":
                        Params.NumeroNFSe = Value;
                        break;
                    case "DataInicialEmissao":
                        Params.DataInicialEmissao = Value;
                        break;
                    case "DataFinalEmissao":
                        Params.DataFinalEmissao = Value;
                        break;
                    case "DataInicialCompetencia":
                        Params.DataInicialCompetencia = Value;
                        break;
                    case "DataFinalCompetencia":
                        Params.DataFinalCompetencia = Value;
                        break;
                    case "CNPJCPFTomador":
                        Params.CNPJCPFTomador = Value;
                        break;
                    case "IMTomador":
                        Params.IMTomador = Value;
                        break;
                    case "CNPJCPFIntermediario":
                        Params.CNPJCPFIntermediario = Value;
                        break;
                    case "IMIntermediario":
                        Params.IMIntermediario = Value;
                        break;
                    case "Pagina":
                        Params.Pagina = Value;
                        break;
                    // Output fields are read as well, so an echoed XML loads cleanly. On the
                    // success path the query overwrites them, while early exits write back what
                    // was read.
                    case "ListaNFSe":
                        Params.ListaNFSe = Value;
                        break;
                    case "ProximaPag":
                        Params.ProximaPag = Value;
                        break;
                    case "ListaMensagemRetorno":
                        Params.ListaMensagemRetorno = Value;
                        break;
                    case "SoapMsgTx":
                        Params.SoapMsgTx = Value;
                        break;
                    case "SoapMsgRx":
                        Params.SoapMsgRx = Value;
                        break;
                    case "Proxy":
                        Params.Proxy = Value;
                        break;
                    case "Usuario":
                        Params.Usuario = Value;
                        break;
                    case "Senha":
                        Params.Senha = Value;
                        break;
                    case "Licenca":
                        Params.Licenca = Value;
                        break;
                }
            }
            return Params;
        }

        /// <summary>
        /// Writes every struct field as one child of a Param root, in a fixed order, including
        /// outputs such as MsgDados and cStat. Null strings become empty elements and ints are
        /// written in decimal. XElement escapes the text, so a value containing '&lt;' or '&amp;'
        /// round-trips through TraformarStringXmlToStruct.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            XDocument Xdoc = new XDocument(
                new XElement("Param",
                    new XElement("CdMunicipio", vParams.CdMunicipio),
                    new XElement("NomeCertificado", vParams.NomeCertificado),
                    new XElement("TipoAmbiente", vParams.TipoAmbiente),
                    new XElement("Versao", vParams.Versao),
                    new XElement("MsgDados", vParams.MsgDados),
                    new XElement("cStat", vParams.cStat),
                    new XElement("MsgResultado", vParams.MsgResultado),
                    new XElement("CNPJCPFConsulente", vParams.CNPJCPFConsulente),
                    new XElement("IMConsulente", vParams.IMConsulente),
                    new XElement("CNPJCPFPrestador", vParams.CNPJCPFPrestador),
                    new XElement("IMPrestador", vParams.IMPrestador),
                    new XElement("NumeroNfse", vParams.NumeroNFSe),
                    new XElement("DataInicialEmissao", vParams.DataInicialEmissao),
                    new XElement("DataFinalEmissao", vParams.DataFinalEmissao),
                    new XElement("DataInicialCompetencia", vParams.DataInicialCompetencia),
                    new XElement("DataFinalCompetencia", vParams.DataFinalCompetencia),
                    new XElement("CNPJCPFTomador", vParams.CNPJCPFTomador),
                    new XElement("IMTomador", vParams.IMTomador),
                     new XElement("CNPJCPFIntermediario", vParams.CNPJCPFIntermediario),
                    new XElement("IMIntermediario", vParams.IMIntermediario),
                    new XElement("Pagina", vParams.Pagina),
                    new XElement("ListaNFSe", vParams.ListaNFSe),
                    new XElement("ProximaPag", vParams.ProximaPag),
                    new XElement("ListaMensagemRetorno", vParams.ListaMensagemRetorno),
                    new XElement("SoapMsgTx", vParams.SoapMsgTx),
                    new XElement("SoapMsgRx", vParams.SoapMsgRx),
                    new XElement("Proxy", vParams.Proxy),
                    new XElement("Usuario", vParams.Usuario),
                    new XElement("Senha", vParams.Senha),
                    new XElement("Licenca", vParams.Licenca)
                ));
            // XDocument.ToString returns indented XML with no declaration.
            return Xdoc.ToString();
        }

        /// <summary>
        /// A value type whose fields go straight into out and ref arguments on the local copy in
        /// ConsultarNFSeServicoTomado, which properties could not do. ConverteToXML receives its
        /// own copy.
        /// </summary>
        private struct tParams
        {
            public string CdMunicipio;
            public string NomeCertificado;
            /// <summary>
            /// Stays 0 when the element is missing or is not a number.
            /// </summary>
            public int TipoAmbiente;
            public string Versao;
            public string MsgDados;
            /// <summary>
            /// Set on each exit: -1 for local validation errors, otherwise the code from the
            /// certificate lookup, the licence check or the query.
            /// </summary>
            public int cStat;
            public string MsgResultado;
            public string CNPJCPFConsulente;
            public string IMConsulente;
            public string CNPJCPFPrestador;
            public string IMPrestador;
            /// <summary>
            /// Serialized and read under the element name NumeroNfse.
            /// </summary>
            public string NumeroNFSe;
            public string DataInicialEmissao;
            public string DataFinalEmissao;
            public string DataInicialCompetencia;
            public string DataFinalCompetencia;
            public string CNPJCPFTomador;
            public string IMTomador;
            public string CNPJCPFIntermediario;
            public string IMIntermediario;
            public string Pagina;
            public string ListaNFSe;
            public string ProximaPag;
            public string ListaMensagemRetorno;
            public string SoapMsgTx;
            public string SoapMsgRx;
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
        }
    }
}
