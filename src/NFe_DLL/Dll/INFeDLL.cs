/*
 * Fixes, under its own Guid, the COM contract through which clients call NFeDLL. Inputs are passed
 * by value, results come back as out strings and ints, and a few ref strings are read and written
 * back. Outcome is reported in cStat or statusGravacao plus message strings, while the return type
 * varies between bool, int and string. Several members end with default values. Order and
 * signatures form the binary contract, so changing them breaks compiled COM clients.
 */
using System;
using System.Runtime.InteropServices;

namespace NFe_DLL.Dll
{
    /// <summary>
    /// Interface COM da classe NFeDLL: declara cada método público da classe, na mesma forma.
    /// </summary>
    [ComVisible(true)]
    [Guid("901AED98-7480-4733-947C-5BB41A80363D")]
    public interface INFeDLL
    {
        /// <summary>
        /// assincrono defaults to false. C# callers that omit it get the value compiled into their
        /// own code, so changing the default affects only callers rebuilt afterwards.
        /// </summary>
        string NFeEnviar(string siglaWS, string arquivoXML, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                out string msgResultado, out string nroRecibo, out string dhRecbto, out string tMed,
                                string proxy, string usuarioProxy, string senha, string licenca, string arquivoAutorizado, string nomeCertificado, bool assincrono = false);

        /// <summary>
        /// A single ref string carries all arguments in and any results back out, and the method
        /// returns bool.
        /// </summary>
        bool NFeEnviarAtorInter(ref string XmlvParams);

        /// <summary>
        /// Same single ref string form as NFeEnviarAtorInter, but returns a string.
        /// </summary>
        string NFeEnviarCENFE(ref string XmlvParams);

        /// <summary>
        /// The XML path is the third argument, and nroRecibo, dhRecibo and tEstProc come out.
        /// BuscarGNRE takes a nroRecibo as input.
        /// </summary>
        bool EnviarGNRE(int tipoAmbiente, string nomeCertificado, string pathNomeArquivoXML, string versao, string licenca, out string msgDados, out string msgRetWS, out string msgResultado, out int cStat, out string nroRecibo, out string dhRecibo, out string tEstProc, string proxy, string usuario, string senha);

        /// <summary>
        /// The trailing default lets callers omit nomeCompletoArqRetornoXML. msgRetWSTxt is an
        /// extra out not present in EnviarGNRE.
        /// </summary>
        bool BuscarGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS, out string msgRetWSTxt, string nroRecibo,
                                     out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "");

        /// <summary>
        /// UF and codReceita sit between the outs, and it has the same trailing default as
        /// BuscarGNRE.
        /// </summary>
        bool ConsultarConfigGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS,
                                string UF, string codReceita, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "");

        /// <summary>
        /// consultarNSU is a bool switch among the inputs, and qtdeDocto, NSUXML and schemaXML all
        /// come back alongside the string return.
        /// </summary>
        string NFeDistribuirDFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                          out string msgResultado, string CNPJ, string cUF, string NSU, out string verAplic, out string dhResp, out string ultNSU,
                                          out string maxNSU, out string NSUXML, out string schemaXML, out int qtdeDocto, bool consultarNSU, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Repeats the NSUXML and schemaXML outs of NFeDistribuirDFe, but takes chaveNFe instead of
        /// an NSU.
        /// </summary>
        string NFeConsultarChNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                           out string msgResultado, string CNPJ, string chaveNFe, out string verAplic,
                                           out string NSUXML, out string schemaXML, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// nroCENFe is an int, and pathArqXMLRetorno is the last argument.
        /// </summary>
        string NFeEnviarCancCENFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                           out string msgResultado, string chaveNFe, string dhEvento, int nroCENFe, string verAplic, string nProtEvento, out string nroProtocolo,
                                           out string dhProtocolo, string proxy, string usuario, string senha, string licenca, string pathArqXMLRetorno);

        /// <summary>
        /// Has no licence argument, and sArquivoXML comes last, after the proxy credentials.
        /// </summary>
        string NFeBuscarLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out int cStat,
                                           out string msgResultado, string nroRecibo, out string cMsg, out string xMsg,
                                           string proxy, string usuario, string senha, string sArquivoXML);

        /// <summary>
        /// Takes no proxy or licence. xmlAssinado, lote and urlNFCe come back as outs besides
        /// cStat.
        /// </summary>
        bool AssinarNFCE400(string arquivoXMLPathOrigem, string NomeCertificado, string idToken, string CSC, string versaoQRCode, string URLConsulta,
                                      string urlChave, string indSinc, out string xmlAssinado, out int cStat, out string msgResultado, out string lote, out string urlNFCe);

        /// <summary>
        /// msgDados is ref, so callers must initialize it. The three trailing defaults can only be
        /// omitted from the end, so passing a later one while skipping pathXMLAutorizado needs
        /// named arguments in C#.
        /// </summary>
        bool CancelarNFeEv(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, out string msgRetWS,
                                     out int cStat, out string msgResultado, string chaveNFe, string nProtocolo,
                                     string justificativa, string dhEvento, out string nProtocoloCanc, out string dProtocoloCanc,
                                     string proxy, string usuario, string senha, string licenca, out string XMLRet,
                                     string pathXMLAutorizado = "", string pathXMLPedido = "", string DataHoraAutorizacao = "");

        /// <summary>
        /// tipoDocumento is an int. Returns bool plus cStat, and takes no licence argument.
        /// </summary>
        bool ConsultarCadastro(string siglaWS, int tipoAmbiente, int tipoDocumento, string documento, string nomeCertificado,
                                             string versao, out int cStat, out string msgDados, out string msgRetWS,
                                             out string msgResultado, string proxy, string usuario, string senha);

        /// <summary>
        /// Has no licence argument, and returns the status through cStat alongside the bool.
        /// </summary>
        bool ConsultarNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao,
                                    out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string chaveNFe, string proxy,
                                    string usuario, string senha);

        /// <summary>
        /// Same argument order as the CTe class's CTeConsultarStatus, with siglaUF in place of UF.
        /// </summary>
        bool ConsultarStatus(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao,
                                       out int cStat, out string msgDados, out string msgRetWS,
                                       out string msgResultado, string proxy, string usuario, string senha);

        /// <summary>
        /// textoAcentuado is the last argument and an int. statusGravacao and msgRetGravacao form a
        /// second status pair next to cStat.
        /// </summary>
        bool EnviarCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat,
                                 out string msgResultado, string chaveNFe, string textoCorrecao, int nSeqEvento, string dataCorrecao, out string nroProtocolo,
                                 out string dhProtocolo, out string xmlRetornoAutorizado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAutorizado,
                                 string proxy, string usuario, string senha, string licenca, int textoAcentuado);

        bool EnviarCancPedProrrog(ref string XmlvParams);

        /// <summary>
        /// Port, SSL, HTML, confirmacao and timeOut are strings here, while EnviarEmailV2 takes the
        /// numeric ones as ints.
        /// </summary>
        bool EnviarEmail(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto, string mensagem, string anexos,
                                   string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha, string HTML, string confirmacao,
                                   string timeOut, out int cStat, out string msgResultado);

        /// <summary>
        /// Both the origin and destination paths are inputs, and listaChaveNFePendentes returns as
        /// one string.
        /// </summary>
        bool EnviarEPEC(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, string pathCompletoXMLOrigem,
                                  string pathCompletoXMLDestino, string dhEvento, out string msgDados, out string msgRetWS,
                                  out string XMLEPEC, out int cStat, out string msgResultado, out string nProtocoloEPEC,
                                  out string dhProtocoloEPEC, out string listaChaveNFePendentes, out string msgRetGravacao,
                                  out int statusGravacao, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// versao comes after cStat here, not after nomeCertificado as in ConsultarNFe, and the two
        /// file paths default at the end.
        /// </summary>
        bool EnviarManDest(string siglaWS, int tipoAmbiente, string nomeCertificado, out string msgDados, out string msgRetWS, out string msgResultado,
                                 string chaveNFe, string CNPJAutor, string dhEvento, string tpEvento, string justificativa, out string nProtocolo, out string dhProtocolo,
                                 out string XMLRet, out string msgRetGravacao, out int statusGravacao, out int cStat, string versao,
                                 string proxy, string usuario, string senha, string licenca, string arquivoXMLRet = "", string arquivoXMLPedido = "");

        /// <summary>
        /// Same single ref string form as NFeEnviarAtorInter.
        /// </summary>
        bool EnviarPedProrrog(ref string XmlvParams);

        /// <summary>
        /// Takes both numbers as strings and returns a string, with no status outs.
        /// </summary>
        string itemPedProrrog(string numItem, string qtdeItens);

        /// <summary>
        /// One ref string carries every argument in and any result back.
        /// </summary>
        bool InutilizarNroNF(ref string XmlvParams);

        /// <summary>
        /// The example program passes the name left in nomeCertificado on to PegarDadosCertificado.
        /// </summary>
        int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado);

        /// <summary>
        /// Every certificate field, both validity dates included, comes back as a string next to
        /// the int return.
        /// </summary>
        int PegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string Titular, out string CNPJ, out string numSerie,
                                            out string nomeEmissor, out string iniValidade, out string fimValidade);

        /// <summary>
        /// tagAssinar is first and pathCompletoXMLAssinar comes last, after the outs.
        /// </summary>
        bool Assinar(string tagAssinar, string nomeCertificado, out int cStat, out string msgResultado,
                               out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAssinar);

        /// <summary>
        /// opcoesSaida and the quadro options are strings, unlike the bool options of the CTe
        /// class's CTeGerarDACTe.
        /// </summary>
        bool GerarPdfDANFE(string arquivoXMLPathOrigem, string dadosEmissor, string quadroRecibo, string quadroFatura, string quadroISSQN, string DPEC,
                                     string separadorItem, string opcoesSaida, out int cStat, out string msgResultado);

        /// <summary>
        /// Returns only bool and msgResultado besides the XML group, with no cStat. chaveNFes is a
        /// single string.
        /// </summary>
        bool GerarHashCSRT(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT, string chaveNFes,
                                     out string msgResultado, out string XMLGrupoInformacao);

        /// <summary>
        /// Reports the same certificate fields as PegarDadosCertificado, but from an XML string
        /// instead of a certificate name, and adds cStat.
        /// </summary>
        bool ValidarAssinatura(string XML, out string msgResultado, out string titular, out string CNPJ, out string nroSerie,
                                         out string emissor, out string inicioValidade, out string fimValidade, out int cStat);

        /// <summary>
        /// Has exactly the parameter list of the NFSe class's EnviarEmailV2.
        /// </summary>
        bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario, string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente,
                                     int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut, out int cStat,
                                     out string msgResultado);

        /// <summary>
        /// siglaWS and retXml come after the proxy credentials and the output path.
        /// </summary>
        bool CriarProcNFe(string pathXMLNFeAssinado, out string protocolo, out string retCancNFe, out int cStat, string nomeCertificado, out string msgResultado,
                                    out string msgRetGravacao, out int statusGravacao, string proxy, string usuario, string senha, string pathXMLNFeProcNFe, string siglaWS, out string retXml);

        /// <summary>
        /// tipoXML comes before the path, the reverse of the CTe class's CTeValidarSchemaXML.
        /// </summary>
        bool ValidarXML(int tipoXML, string arquivoPath, out string msgResultado, out int cStat, out string errosXML, out int qtdeErros);

        /// <summary>
        /// Has no siglaWS or ambiente argument. The product data comes back split across xProduto,
        /// NCM and three CEST outs.
        /// </summary>
        bool ConsultarGTIN(string nomeCertificado, string versao, String GTIN,
                                     out string msgDados, out string msgRetDadosWs, out int cStat, out string msgRetLiteral,
                                     out string dhResp, out string xProduto, out string NCM, out string CEST, out string CEST2, out string CEST3, string proxy, string usuarioProxy, string pwProxy, string cdLicenca);

        /// <summary>
        /// Same signature as PegaInfoArquivo.PegarInfoArquivo, which trims nomeArq and hands the
        /// trimmed name back through the ref.
        /// </summary>
        bool PegarInfoArquivo(ref string nomeArq, out string versaoArq, out string dataArquivo, out string dtUltAlteracao, out string msgResultado);
    }
}
