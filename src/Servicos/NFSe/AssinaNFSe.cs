/*
 * Signs an XML file with NFSe_Util.Util and can write the signed result to a second path.
 * AssinarNFSe trims its inputs and rejects a missing input file through ValidarAssinarNFSe. It
 * asks the library for a certificate name when none is given, reads the whole file, and has the
 * library sign the element named by tag and atributo. It writes the output only when signing
 * reports cStat 5300 with non-empty XML.
 */
using Garlerex.Util;
using NFSe_Util;
using System.IO;

namespace Garlerex.Servicos.NFSe
{
    class AssinaNFSe
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util(); 
        #region Todos os Métodos

        /// <summary>
        /// Returns false only when the input file is missing or the certificate lookup yields a
        /// cStat above 5402. Otherwise it returns true even if signing failed, so callers must read
        /// cStat. statusGravacao becomes -1 only when writing the signed XML reports failure, with
        /// msgRetGravacao set by the writer.
        /// </summary>
        internal bool AssinarNFSe(
            string arquivoXMLEntrada,
            string arquivoXMLSaida,
            string tag, 
            string atributo, 
            string certificado,
            out int cStat,
            out string msgResultado,
            out string xmlRetornoAssinado,
            out string msgRetGravacao,
            out int statusGravacao)
        {
            tag = tag.Trim();
            certificado = certificado.Trim();
            arquivoXMLEntrada = arquivoXMLEntrada.Trim();
            cStat = 0;
            msgResultado = "";
            xmlRetornoAssinado="";
            msgRetGravacao="";
            statusGravacao=0;
            #region Validação dos campos das funções...

            if (ValidarAssinarNFSe(ref msgResultado, arquivoXMLEntrada))
            {
                return false;
            }

            #endregion

            if (string.IsNullOrEmpty(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

            string xmlEnvio = File.ReadAllText(arquivoXMLEntrada);

            xmlRetornoAssinado = NFSe.Assinar(xmlEnvio, tag, atributo, certificado, out cStat, out msgResultado);

            #region Valida se Grava o arquivo XML em outro diretório
            if (cStat == 5300 && xmlRetornoAssinado != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, xmlRetornoAssinado, arquivoXMLSaida))
                {
                    statusGravacao = -1;
                }
            }
            #endregion
            
            return true;
        }

        /// <summary>
        /// Returns true when the path is empty or no file exists there, so true means the check
        /// failed and the caller must stop.
        /// </summary>
        private bool ValidarAssinarNFSe(ref string msgResultado, string pathCompletoXMLAssinar)
        {
            if (string.IsNullOrEmpty(pathCompletoXMLAssinar) ||
                !File.Exists(pathCompletoXMLAssinar))
            {
                msgResultado = "NFSeAssinar: Arquivo " + pathCompletoXMLAssinar + " não localizado!";
                return true;
            }

            return false;
        }
        #endregion
    }
}
