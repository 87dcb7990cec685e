// Stand-in for the outside library NFSe_Util (not served by any registry): written from its callers.
namespace NFSe_Util
{
    public partial class Util
    {
        public string EnviaLoteRPS(string cdMunicipio, string cert, int tpAmbiente, string versao, ref string msgDados,
            out int cStat, out string msgResultado, string CNPJPrestador, out string nrLote, out string dtRecebimento,
            out string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha,
            string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            nrLote = "";
            dtRecebimento = "";
            protocolo = "";
            listaMensagemRetorno = "";
            return "";
        }

        public string EnviaLoteRPSSincrono_v2(string cdMunicipio, string cert, int tipoAmbiente, string versao,
            ref string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, out string nrLote,
            out string dtRecebimento, out string protocolo, out string listaNFSe, out string listaMsgAlertaRetorno,
            out string listaMensagemRetorno, out string listaMensagemRetornoLote, out string soapMsgTx,
            out string soapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            nrLote = "";
            dtRecebimento = "";
            protocolo = "";
            listaNFSe = "";
            listaMsgAlertaRetorno = "";
            listaMensagemRetorno = "";
            listaMensagemRetornoLote = "";
            soapMsgTx = "";
            soapMsgRx = "";
            return "";
        }

        public string CancelaNFSe(string cdMunicipio, string certSubject, int tpAmbiente, string versao,
            ref string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string nrNFSe, string cdMunicipioDSF, string cdCancelamento, string motivoCancelamento, out string sucesso,
            out string dtHoraCancelamento, out string listaMensagemRetorno, string proxy, string usuario, string senha,
            string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            sucesso = "";
            dtHoraCancelamento = "";
            listaMensagemRetorno = "";
            return "";
        }

        public string ConsultaLoteRPS(string cdMunicipio, string cert, int tpAmbiente, string versao,
            ref string xmlEnvio, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha,
            string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            listaMensagemRetorno = "";
            return "";
        }

        public string ConsultaNFSeRPS(string cdMunicipio, string cert, int tpAmbiente, string versao,
            ref string xmlEnvio, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string nrRPS, string serieRPS, string tpRPS, out string listaMensagemRetorno, string proxy, string usuario,
            string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            listaMensagemRetorno = "";
            return "";
        }

        public string ConsultaSituacaoLoteRPS(string cdMunicipio, string cert, int tpAmbiente, string versao,
            ref string xmlEnvio, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string protocolo, out string nrLote, out string situacao, out string listaMensagemRetorno, string proxy,
            string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            nrLote = "";
            situacao = "";
            listaMensagemRetorno = "";
            return "";
        }

        public string ConsultaNFSeServicoTomado_v2(string cdMunicipio, string cert, int tipoAmbiente, string versao,
            out string msgDados, out int cStat, out string msgResultado, string CNPJConsulente, string CPFConsulente,
            string IMConsulente, string CNPJPrestador, string CPFPrestador, string IMPrestador, string numeroNFSe,
            string dtIniEmissao, string dtFimEmissao, string dtIniCompetencia, string dtFimCompetencia,
            string CNPJTomador, string CPFTomador, string IMTomador, string CNPJIntermediario, string CPFIntermediario,
            string IMIntermediario, string pagina, out string listaNFSe, out string proximaPag,
            out string listaMensagemRetorno, out string soapMsgTx, out string soapMsgRx, string proxy, string usuario,
            string senha, string licenca)
        {
            msgDados = "";
            cStat = -1;
            msgResultado = "Não implementado.";
            listaNFSe = "";
            proximaPag = "";
            listaMensagemRetorno = "";
            soapMsgTx = "";
            soapMsgRx = "";
            return "";
        }

        public string GerarNFSeEnvio_v2(string cdMunicipio, string certSubject, int tpAmb, string versao,
            ref string msgDados, out int cStat, out string msgResultado, out string listaNFSe,
            out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string soapMsgTx,
            out string soapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            listaNFSe = "";
            listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = "";
            soapMsgTx = "";
            soapMsgRx = "";
            return "";
        }
    }
}
