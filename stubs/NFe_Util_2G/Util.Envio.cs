// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
namespace NFe_Util_2G
{
    public partial class Util
    {
        public string EnviaNFSincrono(string sigla, string xmlText, string cert, string versao, out string msgDados,
            out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhProtocolo,
            out string NFAssinada, string proxy, string usuario, string senha, string licenca)
        {
            msgDados = "";
            msgRetWS = "";
            cStat = -1;
            msgResultado = "Não implementado.";
            nroRecibo = "";
            dhProtocolo = "";
            NFAssinada = "";
            return "";
        }

        public string EnviaNFe2G(string sigla, ref string xmlText, string cert, string versao, out string msgDados,
            out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhRecbto,
            out string NFAssinada, string proxy, string usuario, string senha, string licenca)
        {
            msgDados = "";
            msgRetWS = "";
            cStat = -1;
            msgResultado = "Não implementado.";
            nroRecibo = "";
            dhRecbto = "";
            NFAssinada = "";
            return "";
        }

        public string BuscaLoteV3(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref int cStat, ref string msg, string nroRecibo, ref string cMsg, ref string xMsg, string proxy,
            string usuario, string senha)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public int ConsultaNF2G(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref string msg, string chave, string proxy, string usuario, string senha)
        {
            msg = "Não implementado.";
            return -1;
        }

        public int ConsultaStatus2G(string sigla, string siglaUF, int tpAmb, string cert, string versao,
            ref string msgDados, ref string msgRetWS, ref string msg, string proxy, string usuario, string senha)
        {
            msg = "Não implementado.";
            return -1;
        }

        public int ConsultaCad2G(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref string msg, string tipoDoc, string documento, string proxy, string usuario,
            string senha)
        {
            msg = "Não implementado.";
            return -1;
        }

        public string CriaProcNFe2G(string sigla, ref string xmlText, ref string protocolo, ref string retCancNFe,
            ref int cStat, string cert, ref string msg, string proxy, string usuario, string senha)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string InutilizaNroNF2G(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string cdEstado, string ano, string cnpj, string modelo,
            string serie, string nrIni, string nrFim, string justif, ref string nProtInut, ref string dProtInut,
            string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string consNSU(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string CNPJ, string cUF, string NSU,
            ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref string NSUXML,
            ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string distNSU(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string CNPJ, string cUF, string NSU,
            ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref int qtdeDocto,
            string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string consChNFe(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string CNPJ, string chave, ref string verAplic,
            ref string NSUXML, ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }
    }
}
