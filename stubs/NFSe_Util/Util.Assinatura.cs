// Stand-in for the outside library NFSe_Util (not served by any registry): written from its callers.
namespace NFSe_Util
{
    public partial class Util
    {
        public string Assinar(string xml, string tag, string atributoId, string certificado, out int cStat,
            out string msgResultado)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            return "";
        }

        public int ValidaXML(string xml, string cdMunicipio, out string msgResultado, out int qtdErros,
            out string erros)
        {
            msgResultado = "Não implementado.";
            qtdErros = 0;
            erros = "";
            return -1;
        }

        public string geraLoteRPS(string loteRPSTXT, string nrLote, string cert, string cdMunicipio, out int cStat,
            out string msgResultado, out string erros, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            erros = "";
            return "";
        }

        public string geraLoteRPS_v2(string tipoLote, string loteRPSTXT, string nrLote, string cert, string cdMunicipio,
            out int cStat, out string msgResultado, out string erros, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            erros = "";
            return "";
        }

        public string geraLoteRPSSP2(string loteRPSTXT, string nrLote, string CNPJPrestador, string cert,
            string cdMunicipio, out int cStat, out string msgResultado, out string erros, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            erros = "";
            return "";
        }

        public string geraLoteRPSDSF(string loteRPSTXT, string nrLote, string CNPJRemetente,
            string razaoSocialPrestador, string cert, string cdMunicipio, out int cStat, out string msgResultado,
            out string erros, string licenca)
        {
            cStat = -1;
            msgResultado = "Não implementado.";
            erros = "";
            return "";
        }
    }
}
