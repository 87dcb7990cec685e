/*
 * Fixes, under a constant interface Guid, the method set COM clients use to call CTeDLL. Each
 * member mixes inputs passed by value, out results and a few ref arguments that are read and
 * written back. Results arrive through status codes such as cStat or cdRetorno, through message
 * strings, and through a return whose type varies between bool, int and string. COM clients bind
 * by member order and signature, so adding, removing or reordering members or parameters breaks
 * clients built against this Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace CTe_DLL.DLL
{
    /// <summary>
    /// Interface COM da classe CTeDLL: declara cada método público da classe, na mesma forma.
    /// </summary>
    [ComVisible(true)]
    [Guid("24DCA392-9358-4B05-91D7-EC1116BCBB72")]
    public interface ICTeDLL
    {
        /// <summary>
        /// Status comes back three ways: the bool result, cdRetorno and msgResultado. Every out
        /// value, such as nrReciboEnvio, must be assigned on each normal return, including failing
        /// ones.
        /// </summary>
        bool CTeEnviar(string arquivoXMLPath, string siglaWS, out string nrReciboEnvio, string nomeCertificado, string proxy, string usuario, string senha, string licencaDLL, out string msgResultado, out int cdRetorno, out string retDhProtocolo, string versao, out string msgDados, bool assincrono, string arquivoAutorizado);

        /// <summary>
        /// String and string are the same type, so the mixed spelling changes nothing in the COM
        /// signature.
        /// </summary>
        bool CTeOSEnviar(string ArquivoXMLEnvio, String ArquivoXMLAutorizado, String siglaWS, String versao, String nomeCertificado,
                              out String retMsgDados, out String retMsgRetWS, out int cStat, out String retMsgResultado,
                              out String retXMLAssinado, out String retNumProtocolo, out String retDataProtocolo, String proxy, String usuario, String senha, String licencaDLL);

        /// <summary>
        /// The source and destination XML paths come last, after the proxy and licence arguments,
        /// unlike CTeOSEnviar where the files come first.
        /// </summary>
        bool CTeGTVeEnviar(string siglaWS, string versao, string nomeCertificado, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, out string retGTVeAssinado, out string retNProtocolo, out string retDProtocolo, string proxy, string usuario, string senha, string licenca, string arquivoXMLPathOrigem, string arquivoXMLPathDestino);

        /// <summary>
        /// The protocol XML is the first argument and an out, so callers must supply a variable for
        /// it before any input argument.
        /// </summary>
        bool CTeOsEnviarGTV(out String RetXMLProtocolo, String siglaWS, int tipoAmbiente, String nomeCertificado, String versao, out String retMsgDados, out String retMsgRetWS,
                                  out int cStat, out String retMsgResultado, String chaveCTe, int nroInfGTV, String dhEvento, out String retNProtocolo, out String retDProtocolo,
                                  String proxy, String usuario, String senha, String licenca, String arquivoXMLInfGTV, String arquivoXMLPath);

        /// <summary>
        /// Returns a string while also reporting cStat and msgResultado, so callers must read the
        /// status from the outs rather than from the return.
        /// </summary>
        string CTeEnviarPrestDesacordo(String siglaWS, int ambiente, String nomeCertificado, String versao, String arquivoDestino,
                       out String msgDadosXml, out String msgRetWSXml, out int cStat, out String msgResultado,
                       String chaveCTe, String CNPJTomador, String xObs, String dhEvento, out String nProtocolo, out String retDhProtocolo,
                       String proxy, String usuario, String senha, String licencaDLL);

        /// <summary>
        /// Both file paths are ref: callers must pass initialized strings and may find them changed
        /// after the call.
        /// </summary>
        bool CTeCriarProc(String siglaWS, ref String arquivoXMLPathOrigem, out String protocolo, out int cStat, String nomeCertificado, out String msgResultado,
                         out String procCTe, ref String arquivoXMLPathDestino, String proxy, String usuario, String senha);

        /// <summary>
        /// Boolean is the same type as bool. The signed XML comes back in XMLAssinado, since there
        /// is no destination path argument.
        /// </summary>
        Boolean CTeAssinar(String arquivoXMLPathOrigem, out int cStat, out String msgResultado, out String XMLAssinado, String nomeCertificado);

        /// <summary>
        /// Takes neither certificate nor network arguments, and reports both through the bool
        /// result and through codigoRetorno.
        /// </summary>
        bool CTeValidarSchemaXML(String arquivoXMLPathOrigem, int tipoXML, out String msgResultado, out int qtdeErros, out String txtMsgErros, out int codigoRetorno);

        /// <summary>
        /// Returns int and has no cStat out, so the status is the return value itself.
        /// </summary>
        int CTeConsultarCTe(String siglaWS, String siglaUF, int tipoAmbiente, String nomeCertificado, String versao,
                                  out String msgDados, out String msgRetWS, out String msgResultado, String chaveCTe,
                                  String proxy, string usuario, string senha);

        /// <summary>
        /// Int32 is the same type as int. nrReciboEnvio goes in, and nrProtAutorizacao and
        /// dtAutorizacao come out.
        /// </summary>
        bool CTeBuscar(String arquivoXML, String siglaWS, Int32 tpAmbiente, String UF, String nrReciboEnvio, out String nrProtAutorizacao,
                                     out String dtAutorizacao, String nomeCertificado, String versaoXML, out String msgDados, out String msgRetWS,
                                     out String msgResultado, out int cStat, String proxy, String usuario, String senha, String licencaDLL);

        /// <summary>
        /// diretorio is ref, so the implementation may hand back a different folder than the one
        /// passed.
        /// </summary>
        bool CTeCancelar(String siglaWS, String UF, int tpAmbiente, String nomeCertificado, String versaoXML, out String msgDados,
                                                out String msgRetWS, String chaveCTe, String nrProtAutorizacao, String justificativa, ref String diretorio,
                                                String dhEvento, out String dhProtCancelamento, out String nrProtCancelamento, out String XMLCancelamento,
                                                out String msgResultado, out int cStat, String proxy, String usuario, String senha, String licenca);

        bool CTeConsultarStatus(String siglaWS, String UF, int tpAmbiente, String nomeCertificado, String versao,
                                       out int cStat, out String msgDados, out String msgRetWS, out String msgResultado, String proxy, String usuario, String senha);

        /// <summary>
        /// Differs from CTeDistribuirNSUDFe by returning NSUXML and schemaXML instead of qtdeDocto.
        /// The NSU is passed as a string.
        /// </summary>
        bool CTeDistribuirDFe(String siglaWS, String UF, String NSU, int tpAmbiente, String nomeCertificado,
                                            String versao, string CNPJ, out String msgDados, out String msgRetWS, out int cStat,
                                            out String msgResultado, out String verAplic, out String dhResp, out String ultNSU,
                                            out String maxNSU, out String NSUXML, out String schemaXML, out String XMLRet,
                                            String proxy, String usuario, String senha, String licencaDLL);

        bool CTeDistribuirNSUDFe(String siglaWS, String UF, String ultNSURecebido, int tpAmbiente,
                                        String nomeCertificado, String versao, String CNPJ, out String msgDados,
                                        out String msgRetWS, out int cStat, out String msgResultado, out String verAplic,
                                        out String dhResp, out String ultNSU, out String maxNSU, out String XMLRet,
                                        out int qtdeDocto, String proxy, String usuario, String senha, String licencaDLL);

        /// <summary>
        /// nroCancCE is an int, while both protocol numbers and dhEvento are strings.
        /// </summary>
        bool CTeEnviarCancCE(String siglaWS, int tpAmbiente, String nomeCertificado, String versao,
                                    String arqRetorno, out String msgDados, out String msgRetWS, out int cStat,
                                    out String msgResultado, int nroCancCE, String chaveCTe, String nProtCTe,
                                    String nProtCE, String dhEvento, out String nProtocolo, out String dhProtocolo,
                                    out String retXML, String proxy, String usuario, String senha, String licenca);

        /// <summary>
        /// All arguments travel in one ref string, which the method may rewrite before returning,
        /// so callers read results back from it.
        /// </summary>
        bool CTeEnviarIE(ref string XmlvParams);

        /// <summary>
        /// Returns two status pairs, cStat with msgResultado and cStatSalvaArq with
        /// msgResultSalvaArq, and each must be checked on its own.
        /// </summary>
        bool CTeEnviarCancIE(String siglaWS, int tipoAmbiente, String NomeCertificado, String versao, String arquivoDestino,
                       out String msgDados, out String msgRetWS, out int cStat, out int cStatSalvaArq,
                       out String msgResultado, out String msgResultSalvaArq, int nroSeqCancIECTe, String chCTe, String nProtCTe,
                       String nProtIE, String dhEvento, out String nProtocolo, out String dtProtocolo, out String retornoXML,
                       String proxy, String usuario, String senha, String licenca);

         /// <summary>
         /// Like CTeEnviarCancIE, it returns a second status pair, here cStatSalvarArq with
         /// msgResultadoSalvarArq. textoAcentuado is an int, not a bool.
         /// </summary>
         bool CTeEnviarCCe(String siglaWS, int tipoAmbiente, String nomeCertificado, String versao,
                                      out String msgDados, out String msgRetWS, out int cStat, out String msgResultado, out int cStatSalvarArq, out String msgResultadoSalvarArq,
                                      String chaveCTe, String XMLCorrecao, int textoAcentuado, int nroCorrecao, String dataCorrecao,
                                      out String nroProtocolo, out String dhProtocolo, out String XMLRetorno,
                                      String retArqXMLPathCompleto, String proxy, String usuario, String senha, String licenca);

        /// <summary>
        /// Same single ref string form as CTeEnviarIE.
        /// </summary>
        bool CTeEnviarCE(ref string XmlvParams);

        /// <summary>
        /// None of its 22 parameters has a default, so COM clients must pass every option
        /// positionally. retMsgResultado is the only out.
        /// </summary>
        Int32 CTeGerarDACTe(String arquivoXMLCTe, String dadosEmissor, String quadroRecibo, String visualizar,
            String nomeArquivoPDF, String pastaPDF, String rodape, Int32 copias, bool comFatura,
            String textoMensagem, bool semQuadroEmitente, bool sumatraPDF, String mensagemRecibo,
            String marcaDaguaXML, Int32 altQuadroRecibo, String dadosEmissorXML,
            bool obsContribuinte, bool obsFisco, bool mostrarDadosToma, String EPEC, String caractereCRLF,
            out String retMsgResultado);

        /// <summary>
        /// The example program reads nomeCertificado back after this call and feeds it to
        /// CTePegarDadosCertificado.
        /// </summary>
        int CTePegarNomeCertificado(ref String nomeCertificado, out String mensagem);

        /// <summary>
        /// Returns int like CTePegarNomeCertificado, and every certificate field, both validity
        /// dates included, comes back as a string.
        /// </summary>
        int CTePegarDadosCertificado(ref String nomeCertificado, out String msgResultado, out String titular,
                                      out String CNPJ, out String nroSerie, out String emissor, out String dtInicioValidade, out String dtFimValidade);
    }
}
