/*
 * Validates an NFe XML file according to tipoXML, which is passed on to the NFe utility. The path
 * is trimmed and checked, and the file is read whole. The utility's status, message and error list
 * are returned through the out parameters. A true result only means the check ran; validity must
 * be judged from cStat and qtdeErros.
 */
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFe
{
    class ValidaXML
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool ValidarXML(int tipoXML, string arquivoPath, out string msgResultado, out int cStat, out string errosXML, out int qtdeErros)
        {
            // Trim throws on a null path, so the argument must be non-null.
            arquivoPath = arquivoPath.Trim();

            msgResultado = "";
            errosXML = "";
            qtdeErros = 0;
            cStat = 0;

            // Here false means invalid, as for an empty path or a file that does not exist.
            if (!ValidarValidarXML(ref msgResultado, arquivoPath))
                return false;

            string XML = System.IO.File.ReadAllText(arquivoPath);
            // The utility's status replaces the initial 0, and its error count and texts fill the
            // out parameters.
            cStat =  nfe.ValidaXML(XML, tipoXML, ref msgResultado, ref qtdeErros, ref errosXML);

            return true;
        }

        /// <summary>
        /// Checks run in order: empty path, missing file, then extension. All three share one
        /// message, which shows the path in parentheses.
        /// </summary>
        private bool ValidarValidarXML(ref string msgResultado, string arquivoPath)
        {
            // Requires an existing file with an .xml extension.
            if (String.IsNullOrEmpty(arquivoPath) || !System.IO.File.Exists(arquivoPath) || !arquivoPath.ToUpper().EndsWith(".XML"))
            {
                msgResultado = "NFeValidaXML: local informado no parâmetro sXMLNFeAssinado não é válido (" + arquivoPath + ").";
                return false;
            }


            return true;
        }

    }
}
