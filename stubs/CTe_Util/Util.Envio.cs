// Stand-in for the outside library CTe_Util (not served by any registry): written from its callers.
namespace CTe_Util
{
    public partial class Util
    {
        public string EnviaCTeSinc(string siglaWS, string versao, string nomeCert, string xml, ref string msgDados,
            ref string msgRetWS, ref int cdRetorno, ref string msgResultado, ref string nProtocoloAutorizado,
            ref string nrReciboEnvio, ref string retDhProtocolo, string proxy, string usuario, string senha,
            string licenca)
        {
            cdRetorno = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public int EnviaCTe(string siglaWS, ref string xml, ref string nrReciboEnvio, string nomeCert, string versao,
            ref string msgDados, ref string msgRetWS, ref string msgResultado, ref string nProtocoloAutorizado,
            string proxy, string usuario, string senha, string licenca)
        {
            msgResultado = "Não implementado.";
            return -1;
        }

        public string EnviaCTeOS(string siglaWS, string versao, string nomeCert, string xml, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, ref string retXMLAssinado,
            ref string retNumProtocolo, ref string retDataProtocolo, string proxy, string usuario, string senha,
            string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string EnviaGTVe(string siglaWS, string versao, string nomeCert, string xml, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, ref string retGTVeAssinadoXML,
            ref string retNProtocolo, ref string retDProtocolo, string proxy, string usuario, string senha,
            string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string EnviaInfGTV(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe, int nroInfGTV,
            string arquivoXMLInfGTV, string dhEvento, ref string nProt, ref string dProt, string proxy, string usuario,
            string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string EnviaPrestDesacordo(string siglaWS, int ambiente, string nomeCert, string versao,
            ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe,
            string CNPJTomador, string xObs, string dhEvento, ref string nProtocolo, ref string retDhProtocolo,
            string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string CriaProcCTe(string siglaWS, ref string retEnviCTe, ref string protocolo, ref string pdf,
            ref int cStat, string nomeCert, ref string msgResultado, string proxy, string usuario, string senha)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public int ConsultaCT(string siglaWS, string siglaUF, int tpAmb, string nomeCert, string versao,
            ref string msgDados, ref string msgRetWS, ref string msgResultado, string chaveCTe, string proxy,
            string usuario, string senha)
        {
            msgResultado = "Não implementado.";
            return -1;
        }

        public int BuscaCTe(string siglaWS, int tpAmb, string UF, ref string xmlCTe, ref string nrRecibo,
            ref string XMLRetorno, ref string nProtAut, ref string dtAut, string nomeCert, string versaoXML,
            ref string msgDados, ref string msgRetWS, ref string msgResultado, string proxy, string usuario,
            string senha, string licenca)
        {
            msgResultado = "Não implementado.";
            return -1;
        }

        public string CancelaCTEvento(string siglaWS, int tpAmb, string nomeCert, string versaoXML, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe, string nProtAut,
            string justificativa, string dhEvento, ref string nProtCanc, ref string dhProtCanc, string proxy,
            string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public int ConsultaStatus(string siglaWS, string UF, int tpAmb, string nomeCert, string versao,
            ref string msgDados, ref string msgRetWS, ref string msgResultado, string proxy, string usuario,
            string senha)
        {
            msgResultado = "Não implementado.";
            return -1;
        }

        public string consNSU(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string UF, string NSU,
            ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref string NSUXML,
            ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string distNSU(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string UF, string ultNSURecebido,
            ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref int qtdeDocto,
            string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string EnviaCancCE(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, int nroCancCE, string chaveCTe,
            string nProtCTe, string nProtCE, string dhEvento, ref string nProtocolo, ref string dhProtocolo,
            string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string EnviaCancIECTe(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, int nroSeqCancIECTe, string chCTe,
            string nProtCTe, string nProtIE, string dhEvento, ref string nProtocolo, ref string dtProtocolo,
            string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string EnviaCCe(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe, string XMLCorrecao,
            int textoAcentuado, int nroCorrecao, string dataCorrecao, ref string nroProtocolo, ref string dhProtocolo,
            string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string EnviaIECTe(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, int nroSeqIECTe, string chCTe, string nProtCTe,
            string dhTentativaEntrega, int nroTentativaEntrega, int tpMotivo, string xJustMotivo, double latitude,
            double longitude, string hashEntrega, string dhHashTentativaEntrega, string infEntrega, string dhEvento,
            ref string nProtocolo, ref string dtProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string EnviaCECTE(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, int nroCECTe, string chCTe, string nProtCTe,
            string dhEntrega, string nDocRecebeu, string xNome, double latitude, double longitude, string hashEntrega,
            string dhHashEntrega, string infEntrega, string dhEvento, ref string nroProtocoloCE,
            ref string dhProtocoloCE, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string encodeBase64(string filePath, ref int cStat, ref string msgResultado)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public string calcSha1(string text)
        {
            return "";
        }
    }
}
