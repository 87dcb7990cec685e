/*
 * Sends the GNRE XML read from a file through NFe_Util_2G, after a licence check, parameter checks
 * and the file read. Any of these steps can end the call with false and a message in msgResultado.
 * Only when all of them pass is EnviaGNRE called on the library, and its return value becomes
 * cStat.
 */
using Garlerex.Util;
using global::Util;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    class EnviaGNRE
    {
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
        /// <summary>
        /// True only means the library call was reached, so whether the submission succeeded must
        /// be read from cStat and msgResultado. On the false paths, cStat keeps whatever the
        /// licence check wrote.
        /// </summary>
        internal bool EnviarGNRE(int tipoAmbiente, string nomeCertificado, string pathNomeArquivoXML, string versao, string licenca, 
            out string msgDados, out string msgRetWS, out string msgResultado, out int cStat, out string nroRecibo, out string dhRecibo, 
            out string tEstProc, string proxy, string usuario, string senha)
        {
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroRecibo = "";
            dhRecibo = "";
            tEstProc = "";

            cStat = 0;

            // The licence is checked before the parameters, so when both are bad the caller sees
            // the licence result in cStat and msgResultado.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, false, ""))
            {
                return false;
            }

            if (!ValidarEnviarGNRE(ref msgResultado, versao, tipoAmbiente))
            {
                return false;
            }

            // msgDados receives the file content here and is then handed by ref to the library,
            // which may replace it.
            if (!ManipulaArquivo.LerArquivo(ref msgResultado, pathNomeArquivoXML, out msgDados))
            {
                return false;
            }

            // With no certificate name given, one is looked up. A return code above 5402 counts as
            // failure; otherwise the name found is used for the send.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                /* Tratativa para encontrar o certificado digital instalado no windows do cliente*/
                if (nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                {
                    return false;
                }
            }

            cStat = nfe.EnviaGNRE(tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, ref nroRecibo, ref dhRecibo, ref tEstProc, proxy, usuario, senha);

            return true;
        }

        private bool ValidarEnviarGNRE(ref string msgResultado, string versao, int tipoAmbiente)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "EnviarGNRE: obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "EnviarGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são:\n1-Produção ou 2-Homologação.";
                return false;
            }

            return true;
        }
    }
}
