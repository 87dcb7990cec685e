/*
 * Exposes NFS-e operations to COM clients through one class. Each method builds a fresh service
 * object and forwards all of its arguments to that object's same-named method. It then hands back
 * that method's return value and its out and ref values unchanged. The class has no fields, so
 * nothing carries over between calls and the calls need no set order. Results travel mainly
 * through out codes (cStat or cdResultado) and msgResultado. The return value is either a response
 * string or a success flag, depending on the operation. Only the two lot-sending methods assign
 * their outputs before delegating.
 */
using NFSe_DLL.Servicos;
using System.Runtime.InteropServices;
using Garlerex.Servicos.NFSe;
using Garlerex.Servicos.NFe;
using PegaNomeCertificado = Garlerex.Servicos.NFSe.PegaNomeCertificado;
using ValidaXML = Garlerex.Servicos.NFSe.ValidaXML;

namespace NFSe_DLL.Dll
{
    /// <summary>
    /// With ClassInterfaceType.None, no class interface is generated, so COM clients reach these
    /// members only through INFSeDLL. The fixed Guid keeps the class identifier stable, so
    /// registered clients keep resolving to this class.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("2065B6F9-75B9-4EA8-9082-0B1237E91283")]

    public class NFSeDLL : INFSeDLL
    {
        /// <summary>
        /// msgResultado is ref at this COM surface but out in EnviaLoteRPS, so any text the caller
        /// passes in is discarded. The result is the send response, or "" when the certificate
        /// lookup, licence check, path checks or the send itself fails, as traced in EnviaLoteRPS.
        /// </summary>
        public string EnviaLoteRPSAssinc(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            string arquivoEntrada, string arquivoResposta, out int cdResultado, ref string msgResultado, string CNPJPrestador, out string nrLote,
            out string dtRecebimento, out string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, 
            string licencaDll)
        {
            // These defaults are assigned again by the inner call, because it declares every one
            // of them as out.
            cdResultado = 0;
            dtRecebimento = "";
            listaMensagemRetorno = "";
            msgResultado = "";
            nrLote = "";
            protocolo = "";
         
            EnviaLoteRPS classeNFSe = new EnviaLoteRPS();
            
            return classeNFSe.EnviaLoteRPSAssinc(cdMunicipio
               , certificado
               , tpAmbiente
               , versao
               , arquivoEntrada
               , arquivoResposta
               , out cdResultado
               , out msgResultado
               , CNPJPrestador
               , out nrLote
               , out dtRecebimento
               , out protocolo
               , out listaMensagemRetorno
               , proxy
               , usuario
               , senha
               , licencaDll);
        }

        /// <summary>
        /// msgDados is ref. It keeps the caller's value if the call stops before the path checks
        /// pass. Otherwise it comes back holding the text of arquivoEntrada, as left by the utility
        /// call.
        /// </summary>
        public string EnviaLoteRPSSincrono_v2(string cdMunicipio, string certificado, int tipoAmbiente, string versao,
            string arquivoEntrada, string arquivoResposta, ref string msgDados, out int cdResultado, out string msgResultado, string CNPJPrestador,
            out string nrLote, out string dtRecebimento, out string protocolo, out string listaNFSe,
            out string listaMensagemRetorno, out string listaMsgAlertaRetorno, out string listaMensagemRetornoLote,
            out string soapMsgTx, out string soapMsgRx, string proxy, string usuario, string senha, string licencaDll)
        {
            cdResultado = 0;
            dtRecebimento = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            listaMsgAlertaRetorno = "";
            listaMensagemRetornoLote = "";
            msgResultado = "";
            nrLote = "";
            protocolo = "";
            soapMsgTx = "";
            soapMsgRx = ""; 

            // The result is the synchronous send's response, or "" on any failure, including a
            // final cdResultado other than 5000.
            EnviaLoteRPSSincrono classeNFSe = new EnviaLoteRPSSincrono();

            return classeNFSe.EnviaLoteRPSSincrono_v2(cdMunicipio
                , certificado
                , tipoAmbiente
                , versao
                , arquivoEntrada
                , arquivoResposta
                , ref msgDados
                , out cdResultado
                , out msgResultado
                , CNPJPrestador
                , out nrLote
                , out dtRecebimento
                , out protocolo
                , out listaNFSe
                , out listaMensagemRetorno
                , out listaMsgAlertaRetorno
                , out listaMensagemRetornoLote
                , out soapMsgTx
                , out soapMsgRx
                , proxy
                , usuario
                , senha
                , licencaDll);
        }

        /// <summary>
        /// XmlvParams carries the request in, and because it is ref, whatever
        /// ConsultaNFSeServicoTomado writes into it reaches the caller.
        /// </summary>
        public string ConsultarNFSeServicoTomado(ref string XmlvParams)
        {
            ConsultaNFSeServicoTomado consultaNFSeServicoTomado = new ConsultaNFSeServicoTomado();
            return consultaNFSeServicoTomado.ConsultarNFSeServicoTomado(ref XmlvParams);
        }

        /// <summary>
        /// The success flag, cStat and the four ret strings all come straight from
        /// ConsultaNFSeRecebidasSaoPaulo. pagina and the date strings pass through as given.
        /// </summary>
        public bool ConsultarNFSeRecebidasSP(string versaoXml, string cnpjCpfRemetente,
            string cnpjCpfTomadorEmissor, string inscrMunicTomadorPrestador, string dtInicio, string dtFim,
            int pagina, string licenca, out int cStat, out string retNFes, out string retAlertas,
            out string retErros, out string retMsgResultado)
        {
            ConsultaNFSeRecebidasSaoPaulo cns = new ConsultaNFSeRecebidasSaoPaulo();
            return cns.ConsultarNFSeRecebidasSP(versaoXml,
             cnpjCpfRemetente, cnpjCpfTomadorEmissor,
             inscrMunicTomadorPrestador, dtInicio, dtFim,
             pagina, licenca, out cStat, out retNFes,
             out retAlertas, out retErros, out retMsgResultado); 
        }

        /// <summary>
        /// Returns the string from GeraNFSeEnvioV2. SoapMsgTx and SoapMsgRx are output only and are
        /// filled by that call.
        /// </summary>
        public string GerarNFSeEnvioV2(string cdMunic, string certificado, int tpAmb, string versao,
            string arquivoEntrada, string arquivoResposta, out int cStat, out string msgResultado,
            out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno,
            out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha,
            string licenca)
        {
            GeraNFSeEnvioV2 gns = new GeraNFSeEnvioV2();
            return gns.GerarNFSeEnvioV2(cdMunic, certificado, tpAmb, versao,
                arquivoEntrada, arquivoResposta, out cStat, out msgResultado,
                out listaNFSe, out listaMensagemAlertaRetorno, out listaMensagemRetorno,
                out SoapMsgTx, out SoapMsgRx, proxy, usuario, senha,
                licenca);
        }

        /// <summary>
        /// Unlike the synchronous send, msgDados here is out, so the caller cannot supply it. It
        /// only receives what CancelaNFSe assigns.
        /// </summary>
        public string CancelarNFSe(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            out string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string nrNFSe, string cdMunicipioDSF, string cdCancelamento, string motivoCancelamento,
            out string sucesso, out string dtHoraCancelamento, out string listaMensagemRetorno, string proxy, string usuario,
            string senha, string cdLicenca)
        {
            CancelaNFSe cns = new CancelaNFSe();

            return  cns.CancelarNFSe(cdMunicipio, certificado, tpAmbiente, versao,
                 out msgDados, out cStat, out msgResultado, CNPJPrestador, IMPrestador,
                 nrNFSe, cdMunicipioDSF, cdCancelamento, motivoCancelamento,
                 out sucesso, out dtHoraCancelamento, out listaMensagemRetorno, proxy, usuario,
                 senha, cdLicenca);
        }

        /// <summary>
        /// The numeric switches tipoCriptografia, HTML and confirmacao, plus timeOut, are forwarded
        /// as plain ints without range checks here.
        /// </summary>
        public bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario,
            string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente, int smtpPorta,
            string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut,
            out int cStat, out string msgResultado)
        {
            EnviaEmailV2 email = new EnviaEmailV2();

            return email.EnviarEmailV2(emailRemetente, nomeRemetente, emailsDestinatario,
                emailsBCC, assunto, mensagem, anexo, smtpCliente, smtpPorta,
                smtpUsuario, smtpSenha, tipoCriptografia, HTML, confirmacao, timeOut,
                out cStat, out msgResultado);
        }

        /// <summary>
        /// Two result channels come back from AssinaNFSe: cStat/msgResultado and
        /// statusGravacao/msgRetGravacao.
        /// </summary>
        public bool AssinarNFSe(string arquivoXMLEntrada, string arquivoXMLSaida, string tag, string atributo, string certificado,
            out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao)
        {
            AssinaNFSe assinaNFSe = new AssinaNFSe();
            return assinaNFSe.AssinarNFSe(arquivoXMLEntrada, arquivoXMLSaida, tag, atributo, certificado,
                out cStat, out msgResultado, out xmlRetornoAssinado, out msgRetGravacao, out statusGravacao);
        }

        /// <summary>
        /// XMLEnvio is ref, so the caller sees whatever ConsultaLoteRPS leaves in it, alongside
        /// xmlRetorno.
        /// </summary>
        public bool ConsultarLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, ref string XMLEnvio,
            out string xmlRetorno, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string Protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            ConsultaLoteRPS consultaLoteRPS = new ConsultaLoteRPS();
            return consultaLoteRPS.ConsultarLoteRPS(cdMunicipio, certificado, tpAmbiente, versao, ref XMLEnvio, out xmlRetorno, out cStat,
                out msgResultado, CNPJPrestador, IMPrestador, Protocolo, out listaMensagemRetorno, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// xmlEnvio is ref here, while in ConsultarSituacaoLoteRPS it is out.
        /// </summary>
        public bool ConsultarNFSeRPS(string cdMunPrestador, string certificado, int tpAmbiente, string versao,
            ref string xmlEnvio, string arquivoLote, string arquivoSaida,
            out int cStat, out string msgResultado, out string xmlRetorno,
            string CNPJPrestador, string IMPrestador, string nrRPS, string serieRPS, string tpRPS,
            out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            ConsultaNFSeRPS consultaNFSeRPS = new ConsultaNFSeRPS();
            return consultaNFSeRPS.ConsultarNFSeRPS(cdMunPrestador, certificado, tpAmbiente, versao,
                ref xmlEnvio, arquivoLote, arquivoSaida, out cStat, out msgResultado, out xmlRetorno,
                CNPJPrestador, IMPrestador, nrRPS, serieRPS, tpRPS, out listaMensagemRetorno,
                proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// xmlEnvio is out, so it is produced entirely by ConsultaSituacaoLoteRPS. The lot number
        /// and situacao also arrive as outputs.
        /// </summary>
        public bool ConsultarSituacaoLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            out string xmlEnvio, string arquivoLote, out string xmlRetorno,
            out int cStat, out string msgResultado,
            string CNPJPrestador, string IMPrestador, string protocolo, out string nrLote, out string situacao,
            out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            ConsultaSituacaoLoteRPS consultaSituacaoLoteRPS = new ConsultaSituacaoLoteRPS();
            return consultaSituacaoLoteRPS.ConsultarSituacaoLoteRPS(cdMunicipio, certificado, tpAmbiente, versao,
                out xmlEnvio, arquivoLote, out xmlRetorno, out cStat, out msgResultado,
                CNPJPrestador, IMPrestador, protocolo, out nrLote, out situacao,
                out listaMensagemRetorno, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// certificado is ref, so the caller gets back whatever value GeraLoteRPSSP2 leaves in it.
        /// </summary>
        public bool GerarLoteRPSSP2(string cdMunicipio, 
            ref string certificado, 
            string loteRPSTXT, 
            out string xmlRetorno, 
            string nrLote, 
            out int cStat,
            out string msgResultado, 
            string CNPJPrestador,
            out string erros, 
            string licenca)
        {
            GeraLoteRPSSP2 geraLoteRPS = new GeraLoteRPSSP2();
             return geraLoteRPS.GerarLoteRPSSP2(
                cdMunicipio, 
                ref certificado,
                loteRPSTXT, 
                out xmlRetorno,
                nrLote,
                out cStat,
                out msgResultado,
                CNPJPrestador,
                out erros,
                licenca);

        }

        /// <summary>
        /// Same shape as GerarLoteRPSSP2 but without CNPJPrestador. certificado is again ref.
        /// </summary>
        public bool GerarLoteRPS(string cdMunicipio, 
            ref string certificado, 
            string loteRPSTXT, 
            out string xmlRetorno, 
            string nrLote, 
            out int cStat,
            out string msgResultado, 
            out string erros, 
            string licenca)
        {
            GeraLoteRPS geraLoteRPS = new GeraLoteRPS();
            return geraLoteRPS.GerarLoteRPS(
               cdMunicipio,
               ref certificado,
               loteRPSTXT,
               out xmlRetorno,
               nrLote,
               out cStat,
               out msgResultado,
               out erros,
               licenca);
        }

        /// <summary>
        /// Differs from GerarLoteRPS only by the extra tipoLote argument, which is forwarded to
        /// GeraLoteRPS_v2.
        /// </summary>
        public bool GerarLoteRPS_v2(string cdMunicipio,
            ref string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            out int cStat,
            out string msgResultado,
            out string erros,
            string licenca,
            string tipoLote)
        {
            GeraLoteRPS_v2 geraLoteRPS = new GeraLoteRPS_v2();
            return geraLoteRPS.GerarLoteRPS_v2(
               cdMunicipio,
               ref certificado, 
               loteRPSTXT,
               out xmlRetorno,
               nrLote, 
               out cStat, 
               out msgResultado, 
               out erros, 
               licenca, 
               tipoLote);
        }
       
        /// <summary>
        /// certificado is passed by value here, so nothing the generator does to it reaches the
        /// caller.
        /// </summary>
        public bool GerarLoteRPSDSF(string cdMunicipio, 
            string certificado, 
            string loteRPSTXT, 
            out string xmlRetorno, 
            string nrLote, 
            string CNPJRemetente,
            string razaoSocialPrestador, 
            out int cStat,
            out string msgResultado, 
            out string erros,
            string licenca)
        {
            GeraLoteRPSDSF geraLoteRPS = new GeraLoteRPSDSF();
            return geraLoteRPS.GerarLoteRPSDSF(cdMunicipio, certificado, loteRPSTXT, out xmlRetorno, nrLote,
                CNPJRemetente, razaoSocialPrestador, out cStat, out msgResultado, out erros, licenca);
        } 

        /// <summary>
        /// Returns the int code from the aliased PegaNomeCertificado. Elsewhere, the senders accept
        /// only 5401 or 5402 as success for this lookup.
        /// </summary>
        public int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            PegaNomeCertificado pegaNomeCertificado = new PegaNomeCertificado();
            return pegaNomeCertificado.PegarNomeCertificado(ref nomeCertificado, out msgResultado);
        }

        /// <summary>
        /// qtdErros and erros both come from ValidaXML, giving a count and the error text.
        /// </summary>
        public bool ValidarXML(string arquivoXML, string cdMunicipioPrest, out int cStat,
            out string msgResultado, out string erros, out int qtdErros)
        {
            ValidaXML validaXML = new ValidaXML();
            return validaXML.ValidarXML(arquivoXML, cdMunicipioPrest, out cStat, out msgResultado, out erros, out qtdErros);
        }
    }
}
