/*
 * Signs an NFC-e XML file through the NFe_Util_2G library's AssinarNFCe400 call, passing the
 * token, CSC, QR-code version and URLs along, and saves the signed XML over the source file.
 * Inputs are trimmed and checked first, and a certificate name is looked up when blank. The
 * library returns the batch and the NFC-e URL as out values.
 */
using System.IO;
using NFe_Util_2G;
using static Garlerex.Util.ManipulaArquivos;

namespace Garlerex.Servicos.NFe
{
    internal class AssinaNFCE400
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool AssinarNFCE400(string arquivoXMLPathOrigem, string NomeCertificado, string idToken, string CSC, string versaoQRCode, string URLConsulta, string urlChave, string indSinc, out string xmlAssinado, out int cStat, out string msgResultado, out string lote, out string urlNFCe)
        {
            xmlAssinado = "";
            cStat = 0;
            msgResultado = "";
            lote = "";
            urlNFCe = "";
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            NomeCertificado = NomeCertificado.Trim();
            idToken = idToken.Trim();
            CSC = CSC.Trim();
            versaoQRCode = versaoQRCode.Trim();
            URLConsulta = URLConsulta.Trim();
            urlChave = urlChave.Trim();
            indSinc = indSinc.Trim();

            // Unlike the plain signer, this validator returns true on success, so the negation
            // here is the failure path.
            if (!ValidarAssinarNFCE400(ref msgResultado, arquivoXMLPathOrigem, idToken, versaoQRCode))
            {
                return false;
            }

            if (string.IsNullOrEmpty(NomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref NomeCertificado, ref msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

            string XMLOriginal = File.ReadAllText(arquivoXMLPathOrigem);

            // Reset so that a status left by the certificate lookup is not mistaken for the
            // signer's result.
            cStat = 0;
            xmlAssinado = nfe.AssinarNFCe400(XMLOriginal, NomeCertificado, idToken, CSC, versaoQRCode, URLConsulta, urlChave, indSinc, ref cStat, ref msgResultado, ref lote, ref urlNFCe);

            if (cStat == 5300)
            {
                string msgGravacao = "";
                // A failed write turns an otherwise successful signature into a false return, with
                // the write message appended after a '|' separator.
                if (!GravarArquivo(out msgGravacao, xmlAssinado, arquivoXMLPathOrigem))
                {
                    msgResultado = msgResultado + "|" + msgGravacao;
                    return false;
                }
            }

            return true;
        }

        private bool ValidarAssinarNFCE400(ref string msgResultado, string arquivoXMLPathOrigem, string idToken, string versaoQRCode)
        {
            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "NFeAssinarNFCe: o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return false;
            }

            // The six-character token rule applies only when versaoQRCode is exactly "100"; any
            // other version, for example "200", skips it.
            if (versaoQRCode == "100" && idToken.Length != 6)
            {
                msgResultado = "NFeAssinarNFCe: parâmetro sIdToken inválido, (" + idToken + ").' sIdToken deve ter 6 dígitos.";
                return false;
            }

            return true;
        }
    }
}
