/*
 * Fixes, under its own Guid, the COM contract clients use to call NFSeDLL. Many members take a
 * municipality code, a certificate name, and proxy and licence strings. Status usually arrives in
 * cStat or cdResultado plus msgResultado, besides a bool or string return. Member order and
 * signatures form the binary contract, so reordering or changing them breaks compiled COM clients.
 */
using System;
using System.Runtime.InteropServices;

namespace NFSe_DLL.Dll
{
    /// <summary>
    /// Interface COM da classe NFSeDLL: declara cada método público da classe, na mesma forma.
    /// </summary>
    [ComVisible(true)]
    [Guid("A3D6A63E-CA00-4197-95D2-7B34C684198B")]
    public interface INFSeDLL
    {
        /// <summary>
        /// msgResultado is ref here, not out, so callers must initialize it and the implementation
        /// may read it. cdResultado carries the numeric status.
        /// </summary>
        string EnviaLoteRPSAssinc(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            string arquivoEntrada, string arquivoResposta, out int cdResultado, ref string msgResultado, string CNPJPrestador, out string nrLote,
            out string dtRecebimento, out string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha,
            string licencaDll);

        /// <summary>
        /// Unlike EnviaLoteRPSAssinc, msgDados is ref and msgResultado is out. The alert and lot
        /// message lists and soapMsgTx and soapMsgRx add further outs.
        /// </summary>
        string EnviaLoteRPSSincrono_v2(string cdMunicipio, string certificado, int tipoAmbiente, string versao,
            string arquivoEntrada, string arquivoResposta, ref string msgDados, out int cdResultado, out string msgResultado, string CNPJPrestador,
            out string nrLote, out string dtRecebimento, out string protocolo, out string listaNFSe,
            out string listaMensagemRetorno, out string listaMsgAlertaRetorno, out string listaMensagemRetornoLote,
            out string soapMsgTx, out string soapMsgRx, string proxy, string usuario, string senha, string licencaDll);

        /// <summary>
        /// Everything goes in and comes back through the one ref string, and a string is returned
        /// besides.
        /// </summary>
        string ConsultarNFSeServicoTomado(ref string XmlvParams);

        /// <summary>
        /// Has no certificate, proxy or ambiente argument. pagina is an int and both dates are
        /// strings.
        /// </summary>
        bool ConsultarNFSeRecebidasSP(string versaoXml, string cnpjCpfRemetente,
            string cnpjCpfTomadorEmissor, string inscrMunicTomadorPrestador, string dtInicio, string dtFim,
            int pagina, string licenca, out int cStat, out string retNFes, out string retAlertas,
            out string retErros, out string retMsgResultado);

        /// <summary>
        /// Returns a string and also cStat, so success must be judged from the outs.
        /// </summary>
        string GerarNFSeEnvioV2(string cdMunic, string certificado, int tpAmb, string versao,
            string arquivoEntrada, string arquivoResposta, out int cStat, out string msgResultado,
            out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno,
            out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha,
            string licenca);

        /// <summary>
        /// Both sucesso and dtHoraCancelamento come back as strings, and the licence is passed as
        /// cdLicenca.
        /// </summary>
        string CancelarNFSe(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            out string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string nrNFSe, string cdMunicipioDSF, string cdCancelamento, string motivoCancelamento,
            out string sucesso, out string dtHoraCancelamento, out string listaMensagemRetorno, string proxy, string usuario,
            string senha, string cdLicenca);

        /// <summary>
        /// Port and flags are ints here, while the NFe class's EnviarEmail takes them as strings.
        /// </summary>
        bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario,
            string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente, int smtpPorta,
            string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut,
            out int cStat, out string msgResultado);

        /// <summary>
        /// Returns two status pairs: cStat with msgResultado, and statusGravacao with
        /// msgRetGravacao.
        /// </summary>
        bool AssinarNFSe(string arquivoXMLEntrada, string arquivoXMLSaida, string tag, string atributo, string certificado,
            out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao);

        /// <summary>
        /// XMLEnvio is ref: callers pass an initialized string and may get it back changed.
        /// </summary>
        bool ConsultarLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, ref string XMLEnvio,
            out string xmlRetorno, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string Protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// xmlEnvio is ref as in ConsultarLoteRPS, so it must be initialized before the call.
        /// </summary>
        bool ConsultarNFSeRPS(string cdMunPrestador, string certificado, int tpAmbiente, string versao,
            ref string xmlEnvio, string arquivoLote, string arquivoSaida,
            out int cStat, out string msgResultado, out string xmlRetorno,
            string CNPJPrestador, string IMPrestador, string nrRPS, string serieRPS, string tpRPS,
            out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Here xmlEnvio is out, unlike the ref form in ConsultarLoteRPS and ConsultarNFSeRPS, so
        /// no input value is read from it.
        /// </summary>
        bool ConsultarSituacaoLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            out string xmlEnvio, string arquivoLote, out string xmlRetorno,
            out int cStat, out string msgResultado,
            string CNPJPrestador, string IMPrestador, string protocolo, out string nrLote, out string situacao,
            out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// certificado is ref, as in GerarLoteRPS and GerarLoteRPS_v2, so the name may come back
        /// changed. This variant adds CNPJPrestador.
        /// </summary>
        bool GerarLoteRPSSP2(string cdMunicipio,
            ref string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            out int cStat,
            out string msgResultado,
            string CNPJPrestador,
            out string erros,
            string licenca);

        bool GerarLoteRPS(string cdMunicipio,
            ref string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            out int cStat,
            out string msgResultado,
            out string erros,
            string licenca);

        /// <summary>
        /// Matches GerarLoteRPS with tipoLote appended last, which keeps every leading parameter in
        /// the same position.
        /// </summary>
        bool GerarLoteRPS_v2(string cdMunicipio,
            ref string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            out int cStat,
            out string msgResultado,
            out string erros,
            string licenca,
            string tipoLote);

        /// <summary>
        /// Takes certificado by value, unlike the other GerarLoteRPS variants, and adds
        /// CNPJRemetente and razaoSocialPrestador.
        /// </summary>
        bool GerarLoteRPSDSF(string cdMunicipio,
            string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            string CNPJRemetente,
            string razaoSocialPrestador,
            out int cStat,
            out string msgResultado,
            out string erros,
            string licenca);

        /// <summary>
        /// Same signature as the NFe class's PegarNomeCertificado. The example program prints
        /// msgResultado rather than the name after this call.
        /// </summary>
        int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado);

        /// <summary>
        /// Shares its name with the NFe class's ValidarXML but takes a municipality code instead of
        /// an int tipoXML, and reports erros with qtdErros.
        /// </summary>
        bool ValidarXML(string arquivoXML, string cdMunicipioPrest, out int cStat,
            out string msgResultado, out string erros, out int qtdErros);
    }
}
