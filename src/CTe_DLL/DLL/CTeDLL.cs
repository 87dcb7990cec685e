/*
 * Exposes the CT-e services to COM callers through one class. Each public method builds a new
 * worker object from Garlerex.Servicos.CTe and passes its arguments straight through, then returns
 * the worker's result and out values unchanged. This class keeps no fields, so calls share no
 * state here, and each call gets a fresh worker. Only CTeOsEnviarGTV changes an argument before
 * forwarding it: it supplies a default schema version.
 */
using System;
using System.Runtime.InteropServices;
using Garlerex.Servicos.CTe;

namespace CTe_DLL.DLL {
    
    /// <summary>
    /// The fixed Guid gives the class the same CLSID at every registration. ClassInterfaceType.None
    /// means no class interface is generated, so COM clients reach these methods only through
    /// ICTeDLL. Every signature must match that interface, so adding, removing or reordering a
    /// parameter here also changes the COM contract.
    /// </summary>
    [Guid("0DA6B48B-9C70-42DC-A728-7C31AA891F1F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CTeDLL : ICTeDLL
    {
        /// <summary>
        /// Delegates to Enviar.EnviarCTe and returns its bool. nrReciboEnvio, msgResultado,
        /// cdRetorno, retDhProtocolo and msgDados are filled only by the worker.
        /// </summary>
        public bool CTeEnviar(string arquivoXMLPath, string siglaWS, out string nrReciboEnvio, string nomeCertificado, string proxy, string usuario, string senha, string licencaDLL, out string msgResultado, out int cdRetorno, out string retDhProtocolo, string versao, out string msgDados, bool assincrono, string arquivoAutorizado)
        {
            var c = new Enviar();
            return c.EnviarCTe(arquivoXMLPath, siglaWS, out nrReciboEnvio, nomeCertificado, proxy, usuario, senha, licencaDLL, out msgResultado, out cdRetorno, out retDhProtocolo, versao, out msgDados, assincrono, arquivoAutorizado);
        }

        /// <summary>
        /// Forwards to EnviarOS.EnviarCTeOS. That method trims the two paths, siglaWS and
        /// licencaDLL before its checks, so none of them may be null. It rejects a missing send
        /// file, a missing folder for the authorized file, the same path for both files (compared
        /// case-insensitively), an empty siglaWS and an empty versao. It then reads tpAmb and the
        /// emitter CNPJ from the XML and checks the licence. After that it sends the document and
        /// returns true only when cStat is 100 and the authorized XML has been written.
        /// </summary>
        public bool CTeOSEnviar(string ArquivoXMLEnvio, String ArquivoXMLAutorizado, String siglaWS, String versao, String nomeCertificado,
                              out String retMsgDados, out String retMsgRetWS, out int cStat, out String retMsgResultado,
                              out String retXMLAssinado, out String retNumProtocolo, out String retDataProtocolo, String proxy, String usuario, String senha, String licencaDLL)
        {
            var c = new EnviarOS();
            return c.EnviarCTeOS(ArquivoXMLEnvio, ArquivoXMLAutorizado, siglaWS, versao, nomeCertificado, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado, out retXMLAssinado, out retNumProtocolo, out retDataProtocolo, proxy, usuario, senha, licencaDLL);
        }

        /// <summary>
        /// Delegates to EnviarGTVe.EnviarCTeGTVe with the same arguments in the same order. The
        /// source and destination XML paths come last in the list.
        /// </summary>
        public bool CTeGTVeEnviar(string siglaWS, string versao, string nomeCertificado, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, out string retGTVeAssinado, out string retNProtocolo, out string retDProtocolo, string proxy, string usuario, string senha, string licenca, string arquivoXMLPathOrigem, string arquivoXMLPathDestino)
        {
            var c = new EnviarGTVe();
            return c.EnviarCTeGTVe(siglaWS, versao, nomeCertificado, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado, out retGTVeAssinado, out retNProtocolo, out retDProtocolo, proxy, usuario, senha, licenca, arquivoXMLPathOrigem, arquivoXMLPathDestino);
        }

        /// <summary>
        /// Unlike the other methods, the first parameter here is an out value. This follows the
        /// worker's parameter order and the interface's order, so it must stay first.
        /// </summary>
        public bool CTeOsEnviarGTV(out String RetXMLProtocolo, String siglaWS, int tipoAmbiente, String nomeCertificado, String versao, out String retMsgDados, out String retMsgRetWS,
                                  out int cStat, out String retMsgResultado, String chaveCTe, int nroInfGTV, String dhEvento, out String retNProtocolo, out String retDProtocolo,
                                  String proxy, String usuario, String senha, String licenca, String arquivoXMLInfGTV, String arquivoXMLPath)
        {
            // Only null or "" get the default. Passing "4.00" forwards "4.00". A string of spaces
            // is not empty, so it is forwarded unchanged.
            if (string.IsNullOrEmpty(versao))
            {
                versao = "3.00";
            }

            // This is the only wrapper that forwards a value it changed: versao may now be "3.00"
            // instead of the caller's empty string.
            EnviarOSGTV e = new EnviarOSGTV();
            return e.EnviarOsCTeGTV(out RetXMLProtocolo, siglaWS, tipoAmbiente, nomeCertificado, versao, out retMsgDados, out retMsgRetWS,
                                    out cStat, out retMsgResultado, chaveCTe, nroInfGTV, dhEvento, out retNProtocolo, out retDProtocolo,
                                    proxy, usuario, senha, licenca, arquivoXMLInfGTV, arquivoXMLPath);
        }

        /// <summary>
        /// Returns a string rather than a bool. Success and failure reach the caller only through
        /// that string and the cStat and msgResultado out values that EnviarPrestDesacordoCTe sets.
        /// </summary>
        public string CTeEnviarPrestDesacordo(String siglaWS, int ambiente, String nomeCertificado, String versao, String arquivoDestino,
                       out String msgDadosXml, out String msgRetWSXml, out int cStat, out String msgResultado,
                       String chaveCTe, String CNPJTomador, String xObs, String dhEvento, out String nProtocolo, out String retDhProtocolo,
                       String proxy, String usuario, String senha, String licencaDLL)
        {
            EnviarPrestDesacordo e = new EnviarPrestDesacordo();
            return e.EnviarPrestDesacordoCTe(siglaWS, ambiente, nomeCertificado, versao, arquivoDestino,
                                out msgDadosXml, out msgRetWSXml, out cStat, out msgResultado,
                                chaveCTe, CNPJTomador, xObs, dhEvento, out nProtocolo, out retDhProtocolo,
                                proxy, usuario, senha, licencaDLL);
        }

        /// <summary>
        /// Both XML paths are passed by ref, so any path CriarProcCTeLocal assigns is copied back
        /// to the COM caller when the call returns.
        /// </summary>
        public bool CTeCriarProc(String siglaWS, ref String arquivoXMLPathOrigem, out String protocolo, out int cStat, String nomeCertificado, out String msgResultado,
                         out String procCTe, ref String arquivoXMLPathDestino, String proxy, String usuario, String senha)
        {
            Garlerex.Servicos.CTe.CriarProcCTe cPC = new CriarProcCTe();
            return cPC.CriarProcCTeLocal(siglaWS, ref arquivoXMLPathOrigem, out protocolo, out cStat, nomeCertificado, out msgResultado,
                                                   out procCTe, ref arquivoXMLPathDestino, proxy, usuario, senha);
        }

        /// <summary>
        /// Signs the XML file at arquivoXMLPathOrigem with the named certificate through
        /// Assinar.CTeAssinar. The signed XML comes back in XMLAssinado, and the status comes back
        /// in cStat and msgResultado.
        /// </summary>
        public Boolean CTeAssinar(String arquivoXMLPathOrigem, out int cStat, out String msgResultado, out String XMLAssinado, String nomeCertificado)
        {
            var a = new Assinar();
            return a.CTeAssinar(arquivoXMLPathOrigem, out cStat, out msgResultado, out XMLAssinado, nomeCertificado);
        }

        /// <summary>
        /// The worker checks only that the file exists. Then it reads the whole file and returns
        /// true only when the validator's code is 0. For example, a code of 2 gives false with
        /// qtdeErros and txtMsgErros filled. A missing file also gives false but leaves
        /// codigoRetorno at 0, so callers must check the bool and not the code alone.
        /// </summary>
        public bool CTeValidarSchemaXML(String arquivoXMLPathOrigem, int tipoXML, out String msgResultado, out int qtdeErros, out String txtMsgErros, out int codigoRetorno)
        {
            var v = new ValidarSchemaXML();
            return v.CTeValidarSchemaXML(arquivoXMLPathOrigem, tipoXML, out msgResultado, out qtdeErros, out txtMsgErros, out codigoRetorno);
        }

        /// <summary>
        /// Returns the int produced by ConsultarCTe.ConsultaCTe rather than a bool. Any text detail
        /// comes back through msgDados, msgRetWS and msgResultado.
        /// </summary>
        public int CTeConsultarCTe(String siglaWS, String siglaUF, int tipoAmbiente, String nomeCertificado, String versao,
                                  out String msgDados, out String msgRetWS, out String msgResultado, String chaveCTe,
                                  String proxy, string usuario, string senha)
        {
            ConsultarCTe cCTe = new ConsultarCTe();
            return cCTe.ConsultaCTe(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao,
            out msgDados, out msgRetWS, out msgResultado, chaveCTe, proxy, usuario, senha);
        }

        /// <summary>
        /// Queries by the receipt number obtained on sending. The authorization protocol and its
        /// date come back through out values set by Buscar.CTeBuscar.
        /// </summary>
        public bool CTeBuscar(String arquivoXML, String siglaWS, Int32 tpAmbiente, String UF, String nrReciboEnvio, out String nrProtAutorizacao,
                                     out String dtAutorizacao, String nomeCertificado, String versaoXML, out String msgDados, out String msgRetWS,
                                     out String msgResultado, out int cStat, String proxy, String usuario, String senha, String licencaDLL)
        {
            var c = new Buscar();
            return c.CTeBuscar(arquivoXML, siglaWS, tpAmbiente, UF, nrReciboEnvio, out nrProtAutorizacao, out dtAutorizacao, nomeCertificado, versaoXML,
                                          out msgDados, out msgRetWS, out msgResultado, out cStat, proxy, usuario, senha, licencaDLL);
        }

        /// <summary>
        /// diretorio is passed by ref, so the caller sees any value Cancelar.CTeCancelar assigns to
        /// it. The cancellation protocol, its date and XMLCancelamento come back as out values.
        /// </summary>
        public bool CTeCancelar(String siglaWS, String UF, int tpAmbiente, String nomeCertificado, String versaoXML, out String msgDados,
                                                out String msgRetWS, String chaveCTe, String nrProtAutorizacao, String justificativa, ref String diretorio,
                                                String dhEvento, out String dhProtCancelamento, out String nrProtCancelamento, out String XMLCancelamento,
                                                out String msgResultado, out int cStat, String proxy, String usuario, String senha, String licenca)
        {
            var c = new Cancelar();
            return c.CTeCancelar(siglaWS, UF, tpAmbiente, nomeCertificado, versaoXML, out msgDados, out msgRetWS,
                        chaveCTe, nrProtAutorizacao, justificativa, ref diretorio, dhEvento, out dhProtCancelamento,
                        out nrProtCancelamento, out XMLCancelamento, out msgResultado, out cStat,
                        proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Does not take a licence argument, unlike the sending and event methods. It forwards only
        /// the connection and certificate values to ConsultarStatus.
        /// </summary>
        public bool CTeConsultarStatus(String siglaWS, String UF, int tpAmbiente, String nomeCertificado, String versao,
                                       out int cStat, out String msgDados, out String msgRetWS, out String msgResultado, String proxy, String usuario, String senha)
        {
            ConsultarStatus cStatus = new ConsultarStatus();
            return cStatus.CTeConsultarStatus(siglaWS, UF, tpAmbiente, nomeCertificado, versao, out cStat, out msgDados, out msgRetWS, out msgResultado, proxy, usuario, senha);
        }

        /// <summary>
        /// Starts distribution from the NSU given by the caller. The worker reports ultNSU and
        /// maxNSU, along with the document's own NSU, schema and XML in NSUXML, schemaXML and
        /// XMLRet.
        /// </summary>
        public bool CTeDistribuirDFe(String siglaWS, String UF, String NSU, int tpAmbiente, String nomeCertificado,
                                            String versao, string CNPJ, out String msgDados, out String msgRetWS, out int cStat,
                                            out String msgResultado, out String verAplic, out String dhResp, out String ultNSU,
                                            out String maxNSU, out String NSUXML, out String schemaXML, out String XMLRet,
                                            String proxy, String usuario, String senha, String licencaDLL)
        {
            DistribuirDFe dDFE = new DistribuirDFe();
            return dDFE.CTeDistribuirDFe(siglaWS, UF, NSU, tpAmbiente, nomeCertificado, versao, CNPJ, out msgDados,
                                    out msgRetWS, out cStat, out msgResultado, out verAplic, out dhResp,
                                    out ultNSU, out maxNSU, out NSUXML, out schemaXML, out XMLRet, proxy, usuario, senha, licencaDLL);
        }

        /// <summary>
        /// A variant that starts after ultNSURecebido and also returns qtdeDocto from
        /// DistribuirNSUDFe.CTeDistribuirNSUDFe. Its out values differ from CTeDistribuirDFe, so
        /// the two are not interchangeable for callers.
        /// </summary>
        public bool CTeDistribuirNSUDFe(String siglaWS, String UF, String ultNSURecebido, int tpAmbiente, 
                                        String nomeCertificado, String versao, String CNPJ, out String msgDados, 
                                        out String msgRetWS, out int cStat, out String msgResultado, out String verAplic, 
                                        out String dhResp, out String ultNSU, out String maxNSU, out String XMLRet, 
                                        out int qtdeDocto, String proxy, String usuario, String senha, String licencaDLL)
        {
            var a = new DistribuirNSUDFe();
            return a.CTeDistribuirNSUDFe(siglaWS, UF, ultNSURecebido, tpAmbiente, nomeCertificado, versao, CNPJ, 
                                                   out msgDados, out msgRetWS, out cStat, out msgResultado, out verAplic, out dhResp, out ultNSU, 
                                                   out maxNSU, out XMLRet, out qtdeDocto, proxy, usuario, senha, licencaDLL);
        }
        /// <summary>
        /// Forwards the event sequence number, the CT-e key and both protocol numbers unchanged to
        /// EnviarCancCE. The event protocol and returned XML come back as out values.
        /// </summary>
        public bool CTeEnviarCancCE(String siglaWS, int tpAmbiente, String nomeCertificado, String versao, 
                                    String arqRetorno, out String msgDados, out String msgRetWS, out int cStat, 
                                    out String msgResultado, int nroCancCE, String chaveCTe, String nProtCTe, 
                                    String nProtCE, String dhEvento, out String nProtocolo, out String dhProtocolo, 
                                    out String retXML, String proxy, String usuario, String senha, String licenca)
        {
            var a = new EnviarCancCE();
            return a.CTeEnviarCancCE(siglaWS, tpAmbiente, nomeCertificado, versao, arqRetorno, out msgDados, out msgRetWS, out cStat, out msgResultado,nroCancCE,chaveCTe,nProtCTe, nProtCE, dhEvento, out nProtocolo, out dhProtocolo, out retXML, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// All of the arguments travel in one string passed by ref. EnviarIE can replace its
        /// content, and the caller reads the result from the same variable.
        /// </summary>
        public bool CTeEnviarIE(ref string XmlvParams)
        { 
            EnviarIE a = new EnviarIE();
            return a.CTeEnviarIE(ref XmlvParams);
        }
        /// <summary>
        /// Returns two separate status pairs: cStat with msgResultado for the web service step, and
        /// cStatSalvaArq with msgResultSalvaArq for saving the file. Callers need to inspect both.
        /// </summary>
        public bool CTeEnviarCancIE(String siglaWS, int tipoAmbiente, String NomeCertificado, String versao, String arquivoDestino,
                       out String msgDados, out String msgRetWS, out int cStat, out int cStatSalvaArq, 
                       out String msgResultado, out String msgResultSalvaArq, int nroSeqCancIECTe, String chCTe, String nProtCTe, 
                       String nProtIE, String dhEvento, out String nProtocolo, out String dtProtocolo, out String retornoXML,
                       String proxy, String usuario, String senha, String licenca)
        {
            EnviarCancIE a = new EnviarCancIE();
            return a.CTeEnviarCancIE(siglaWS, tipoAmbiente, NomeCertificado, versao, arquivoDestino, out msgDados, out msgRetWS, out cStat, out cStatSalvaArq,out msgResultado, out msgResultSalvaArq,
                nroSeqCancIECTe, chCTe, nProtCTe, nProtIE, dhEvento, out nProtocolo, out dtProtocolo, out retornoXML, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Like CTeEnviarCancIE, this reports separate status pairs for the service call and the
        /// file save. textoAcentuado and nroCorrecao are integers that pass to EnviarCCe unchanged.
        /// </summary>
        public  bool CTeEnviarCCe(String siglaWS, int tipoAmbiente, String nomeCertificado, String versao,
                                      out String msgDados, out String msgRetWS, out int cStat, out String msgResultado, out int cStatSalvarArq, out String msgResultadoSalvarArq, 
                                      String chaveCTe, String XMLCorrecao, int textoAcentuado, int nroCorrecao, String dataCorrecao,
                                      out String nroProtocolo, out String dhProtocolo, out String XMLRetorno, 
                                      String retArqXMLPathCompleto, String proxy, String usuario, String senha, String licenca)
        {
                var a = new EnviarCCe(); 
                return a.CTeEnviarCCe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, out cStatSalvarArq, out msgResultadoSalvarArq, chaveCTe, XMLCorrecao, 
                    textoAcentuado, nroCorrecao, dataCorrecao, out nroProtocolo, out dhProtocolo, out XMLRetorno, 
                    retArqXMLPathCompleto, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Uses the same single ref-string form as CTeEnviarIE. Both input and output go through
        /// XmlvParams.
        /// </summary>
        public bool CTeEnviarCE(ref string XmlvParams)
        {
            var a = new EnviarCE();
            return a.CTeEnviarCE(ref XmlvParams);
        }

        /// <summary>
        /// The many layout options are forwarded in order to GerarDACTe.CTeGerarDACTe. Its Int32
        /// result is returned as is, with any text detail in retMsgResultado.
        /// </summary>
        public Int32 CTeGerarDACTe(String arquivoXMLCTe, String dadosEmissor, String quadroRecibo, String visualizar,
            String nomeArquivoPDF, String pastaPDF, String rodape, Int32 copias, bool comFatura,
            String textoMensagem, bool semQuadroEmitente, bool sumatraPDF, String mensagemRecibo,
            String marcaDaguaXML, Int32 altQuadroRecibo, String dadosEmissorXML,
            bool obsContribuinte, bool obsFisco, bool mostrarDadosToma, String EPEC, String caractereCRLF,
            out String retMsgResultado)
        {

            var a = new GerarDACTe();
            return a.CTeGerarDACTe(arquivoXMLCTe, dadosEmissor, quadroRecibo, visualizar,
                                nomeArquivoPDF, pastaPDF, rodape, copias, comFatura,
                                textoMensagem, semQuadroEmitente, sumatraPDF, mensagemRecibo,
                                marcaDaguaXML, altQuadroRecibo, dadosEmissorXML,
                                obsContribuinte, obsFisco, mostrarDadosToma, EPEC,
                                caractereCRLF, out retMsgResultado);
        }

        /// <summary>
        /// nomeCertificado is passed by ref so the name chosen by PegarNomeCertificado returns to
        /// the caller. The int result comes from that worker.
        /// </summary>
        public int CTePegarNomeCertificado(ref String nomeCertificado, out String mensagem)
        {
            var a = new PegarNomeCertificado();
            return a.CTePegarNomeCertificado(ref nomeCertificado, out mensagem);
        }

        /// <summary>
        /// nomeCertificado is passed by ref, so the caller may see a different name afterwards. The
        /// certificate's holder, CNPJ, serial number, issuer and validity dates come back as
        /// strings.
        /// </summary>
        public int CTePegarDadosCertificado(ref String nomeCertificado, out String msgResultado, out String titular,
                                      out String CNPJ, out String nroSerie, out String emissor, out String dtInicioValidade, out String dtFimValidade)
        {
            var a = new PegarDadosCertificado();
            return a.CTePegarDadosCertificado(ref nomeCertificado, out msgResultado, out titular, out CNPJ, out nroSerie, out emissor, out dtInicioValidade, out dtFimValidade);
        }
    }
}
