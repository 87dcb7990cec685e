/*
 * Signs one tag of an XML file on disk and writes the signed XML back over the same file. Assinar
 * trims its inputs and runs ValidarAssinar. When no certificate name is given, it asks the
 * NFe_Util_2G library for one, then passes the file text to the library's signer. Results come
 * back through out parameters rather than exceptions.
 */
using System.IO;
using NFe_Util_2G;
using static Garlerex.Util.ManipulaArquivos;

namespace Garlerex.Servicos.NFe
{
    internal class Assina
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool Assinar(string tagAssinar, string nomeCertificado, out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAssinar)
        {
            tagAssinar = tagAssinar.Trim();
            nomeCertificado = nomeCertificado.Trim();
            pathCompletoXMLAssinar = pathCompletoXMLAssinar.Trim();
            cStat = 0;
            msgResultado = "";
            xmlRetornoAssinado = "";
            msgRetGravacao = "";
            statusGravacao = 0;

            // ValidarAssinar returns true when a check fails, so a true result here aborts with
            // msgResultado already set.
            if (ValidarAssinar(ref msgResultado, pathCompletoXMLAssinar, tagAssinar))
            {
                return false;
            }

            // When no certificate name is supplied, the library fills one in through the ref
            // argument; a status above 5402 from that lookup ends the call with that status in
            // cStat.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

            string XMLOriginal = File.ReadAllText(pathCompletoXMLAssinar);

            xmlRetornoAssinado = nfe.Assinar(XMLOriginal, tagAssinar, nomeCertificado, ref cStat, ref msgResultado);

            // The file is overwritten only when the signer reports 5300 and returns non-empty XML.
            // Any other status leaves the original file untouched but still returns true, so
            // callers must inspect cStat.
            if (cStat == 5300 && xmlRetornoAssinado != "")
            {
                if (!GravarArquivo(out msgRetGravacao, xmlRetornoAssinado, pathCompletoXMLAssinar))
                {
                    statusGravacao = -1;
                }
            }

            return true;
        }


        private bool ValidarAssinar(ref string msgResultado, string pathCompletoXMLAssinar, string tagAssinar)
        {
            if (string.IsNullOrEmpty(tagAssinar))
            {
                msgResultado = "NFeAssinar: informar a tag que será assinada (Ex. infNFe para NFe, infDPEC para DPEC, etc.).";
                return true;
            }

            if (string.IsNullOrEmpty(pathCompletoXMLAssinar) || !File.Exists(pathCompletoXMLAssinar))
            {
                msgResultado = "NFeAssinar: Arquivo " + pathCompletoXMLAssinar + " não localizado!";
                return true;
            }

            return false;
        }
    }
}
