/*
 * Fetches the result of a submitted batch by receipt number through the NFe_Util_2G library's
 * BuscaLoteV3 call and returns the library's reply string as is. Inputs are trimmed and validated,
 * and a certificate name is looked up when blank, before the call. Failures surface as an empty
 * return with cStat and msgResultado set.
 */
using System.IO;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    internal class BuscaLoteV3
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal string BuscarLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out int cStat, out string msgResultado, string nroRecibo, out string cMsg, out string xMsg, string proxy, string usuario, string senha, string arquivoXMLPathOrigem)
        {
            msgDados = "";
            cStat = 0;
            msgResultado = "";
            cMsg = "";
            xMsg = "";
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            nroRecibo = nroRecibo.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();

            if (!ValidarBuscarLoteV3(ref msgResultado, versao, tipoAmbiente, nroRecibo, arquivoXMLPathOrigem))
            {
                // -99 marks that local validation rejected the input before any library call was
                // made.
                cStat = -99;
                return "";
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                // On a lookup status above 5402, the empty string is returned with that status
                // left in cStat. Lower statuses fall through and are passed to the batch query by
                // ref.
                if (cStat > 5402)
                {
                    return "";
                }
            }

            return nfe.BuscaLoteV3(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref cStat, ref msgResultado, nroRecibo, ref cMsg, ref xMsg, proxy, usuario, senha);
        }

        private bool ValidarBuscarLoteV3(ref string msgResultado, string versao, int tipoAmbiente, string nroRecibo, string arquivoXMLPathOrigem)
        {
            // Each check stops at the first failure, so msgResultado holds only one message.
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeBuscar: obrigatório informar a versão.";
                return false;
            }

            // Only 1 and 2 are accepted as environment types; 0, 3 or a negative value is
            // rejected.
            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "NFeBuscar: o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(nroRecibo))
            {
                msgResultado = "NFeBuscar: obrigatório informar o número do recibo do GNRE.";
                return false;
            }

            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "NFeBuscar: o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return false;
            }

            return true;
        }
    }
}
