// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
namespace NFe_Util_2G
{
    public partial class Util
    {
        public string Assinar(string xml, string tag, string cert, ref int cStat, ref string msg)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public string AssinarNFCe400(string xml, string cert, string idToken, string CSC, string versaoQRCode,
            string URLConsulta, string urlChave, string indSinc, ref int cStat, ref string msg, ref string lote,
            ref string urlNFCe)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }

        public int ValidaAssinatura(string xmlText, ref string msg, ref string titular, ref string CNPJ,
            ref string nroSerie, ref string emissor, ref string iniVal, ref string fimVal)
        {
            msg = "Não implementado.";
            return -1;
        }

        public int ValidaXML(string xmlText, int tipoXML, ref string msg, ref int qtdeErros, ref string errosXML)
        {
            msg = "Não implementado.";
            return -1;
        }

        public string infRespTec(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT,
            string chaveNFes)
        {
            return "";
        }

        public string itemPedido(string numItem, string qtde)
        {
            return "";
        }
    }
}
