/*
 * Validates an NFS-e XML file on disk for a given municipality. The path is checked first, then
 * the file text goes to the NFSe utility, and the utility's status decides the result. Status 5501
 * or 5506 counts as valid; any other status returns false, with the utility's message and error
 * list in the out parameters.
 */
using Garlerex.Util;

namespace Garlerex.Servicos.NFSe
{
    class ValidaXML
    {
        NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal bool ValidarXML(string arquivoXML, string cdMunicipioPrest, out int cStat, out string msgResultado, out string erros, out int qtdErros)
        {


            msgResultado = "";
            erros = "";
            cStat = -1;
            qtdErros = 0;

            // The helper returns true when the path is unusable, so true here means stop. In that
            // case cStat stays -1 and no file is read.
            if (ValidaValidarXML("NFSeValidaXML:", arquivoXML, ref msgResultado))
            {
                return false;
            }

            string Xml = System.IO.File.ReadAllText(arquivoXML);

            cStat = this.NFSe.ValidaXML(Xml, cdMunicipioPrest, out msgResultado, out qtdErros, out erros);

            if (cStat != 5501 && cStat != 5506)
            {
                return false;
            }
                
            return true;
        }

        /// <summary>
        /// Returns true for a blank path or a missing file, after writing a message that starts
        /// with the given function name.
        /// </summary>
        private bool ValidaValidarXML(string NOME_FUNCAO, string arquivoXML, ref string msgResultado)
        {
            if (string.IsNullOrWhiteSpace(arquivoXML) || !System.IO.File.Exists(arquivoXML))
            {
                msgResultado = NOME_FUNCAO + " caminho do arquivo que será validado não foi informado ou não é válido (" + arquivoXML + ").";
                return true;
            }
            return false;
        }
    }
}
