// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
namespace NFe_Util_2G
{
    public partial class Util
    {
        public int EnvEmail2(string remetente, string nome, string destinatarios, string bcc, string assunto,
            string mensagem, string anexos, string smtp, string porta, string ssl, string usuario, string senha,
            string html, string confirmacao, ref string msg, string timeOut)
        {
            msg = "Não implementado.";
            return -1;
        }

        public int geraPdfDANFE(string xmlText, string dadosEmissor, string quadroRecibo, string quadroFatura,
            string quadroISSQN, string DPEC, string separadorItem, string opcoesSaida, ref string msg)
        {
            msg = "Não implementado.";
            return -1;
        }

        public string LeArquivoANSI(string path, ref int cStat, ref string msg)
        {
            cStat = -1;
            msg = "Não implementado.";
            return "";
        }
    }
}
