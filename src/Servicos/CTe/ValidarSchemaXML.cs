using System;
using System.IO;
using CTe_Util;

namespace Garlerex.Servicos.CTe
{
    /// <summary>
    /// Validates an XML file against the CT-e schema chosen by tipoXML. The result code comes from
    /// the shared utility.
    /// </summary>
    internal class ValidarSchemaXML
    {
        /// <summary>
        /// Metodo para validar o XML respeitando o seu esquema segundo a SEFAZ.
        /// </summary>
        /// <param name="arquivoXMLPathOrigem">Caminho completo do arquivo XML que deseja validar, pasta, nome e extensão.</param>
        /// <param name="tipoXML">Tipo do arquivo XML que sera validado.</param>
        /// <param name="msgResultado">Variavel de retorno com mensagem de resposta custom</param>
        /// <param name="qtdeErros">Variavel de retorno com a quantidade de erros de validação de XSD</param>
        /// <param name="txtMsgErros">Variavel de retorno com a mensagem de erros de validação de XSD</param>
        /// <param name="codigoRetorno">Variavel de retorno com o codigo de retorno da função</param>
        /// <returns>retorna true caso o processo tenha dado certo, false caso tenha ocorrido algum erro.</returns>
        internal bool CTeValidarSchemaXML(String arquivoXMLPathOrigem, int tipoXML, out String msgResultado, out int qtdeErros, out String txtMsgErros, out int codigoRetorno)
        {
            // Outputs are blanked first, so a missing file returns false with qtdeErros and
            // codigoRetorno at 0.
            msgResultado = "";
            qtdeErros = 0;
            txtMsgErros = "";
            codigoRetorno = 0;

            // ValidaParametros returns true when the file is missing. True here means stop.
            if (ValidaParametros(arquivoXMLPathOrigem, ref msgResultado))
            {
                return false;
            }

            String xml = File.ReadAllText(arquivoXMLPathOrigem);
            // qtdeErros and txtMsgErros carry the schema error count and text filled in by
            // ValidaXML.
            codigoRetorno = cte.ValidaXML(xml, tipoXML, ref msgResultado, ref qtdeErros, ref txtMsgErros);

            // Only code 0 counts as success; any other code, including a positive one, returns
            // false.
            if (codigoRetorno == 0) { return true; }
            else { return false; }          
        }

        /// <summary>
        /// Verifica se o arquivo informado para validação existe.
        /// </summary>
        /// <param name="arquivoXMLPathOrigem"></param>Caminho completo do arquivo XML que deseja validar, pasta, nome e extensão.
        /// <param name="msgResultado"></param>Variavel de retorno com mensagem de resposta custom
        /// <returns>retorna true caso o arquivo não tenha sido localizado, false caso esteja OK.</returns>
        private bool ValidaParametros(string arquivoXMLPathOrigem, ref string msgResultado)
        {
            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "CteValidarXMLo arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            return false;
        }

        private CTe_Util.Util cte = new CTe_Util.Util();
    }
}
