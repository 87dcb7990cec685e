// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
namespace NFe_Util_2G
{
    public partial class Util
    {
        public string CancelaNFEvento(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string nProt, string justif,
            string dhEvento, ref string nProtCanc, ref string dProtCanc, string proxy, string usuario, string senha,
            string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string EnviaCCe2G(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string texto, int textoAcentuado,
            int nSeq, string dataCorrecao, ref string nroProt, ref string dhProt, string proxy, string usuario,
            string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string EnviaEPEC(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string xmlText, string dhEvento, ref string nProt,
            ref string dhProt, ref string listaChavesPendentes, string proxy, string usuario, string senha,
            string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string EnviaManDest(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string CNPJAutor, string dhEvento,
            int tpEvento, string justif, ref string nProt, ref string dhProt, string proxy, string usuario,
            string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string EnviaPedProrrog(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string nProt, string itensPedido,
            string tpEvento, int textoAcentuado, int nroSeq, string dataEvento, ref string retNroProt,
            ref string retDhProt, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string EnviaCancPedProrrog(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string tpEvento, string idPedidoCancelado,
            string nProt, int textoAcentuado, int nroSeq, string dataEvento, ref string retNroProt,
            ref string retDhProt, string proxy, string usuario, string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string EnviaAtorInter(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string CNPJCPFAutor, string dhEvento,
            string orgaoAutor, int tpAutor, string verAplic, string CNPJCPFAutorizado, int tpAutorizacao,
            int nroSeqEvento, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario,
            string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string encodeBase64(string path, ref int cStat, ref string msg)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string calcSha1(string text)
        {
            return "";
        }

        public string EnviaCENFE(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string dhEvento, int nroCENFe,
            string verAplic, string dhEntrega, string nDoc, string xNome, double lat, double @long, string hash,
            string dhHash, ref string nroProt, ref string dhProt, string proxy, string usuario, string senha,
            string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string EnviaCancCENFe(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string dhEvento, int nroCENFe,
            string verAplic, string nProtEvento, ref string nroProt, ref string dhProt, string proxy, string usuario,
            string senha, string licenca)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public int EnviaGNRE(int tpAmb, string cert, string versao, ref string msgDados, ref string msgRetWS,
            ref string msg, ref string nroRecibo, ref string dhRecibo, ref string tEstProc, string proxy,
            string usuario, string senha)
        {
            msg = "Não implementado.";
            return -1;
        }

        public string BuscaGNRE(int tpAmb, string cert, string versao, ref string msgDados, ref string msgRetWS,
            string nroRecibo, ref int cStat, ref string msg, string proxy, string usuario, string senha)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string ConsultaConfigGNRE(int tpAmb, string cert, string versao, ref string msgDados, string UF,
            string codReceita, ref int cStat, ref string msg, string proxy, string usuario, string senha)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }
    }
}
