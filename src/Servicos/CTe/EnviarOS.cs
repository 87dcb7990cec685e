using System;
using System.IO;
using Garlerex.Util;
using CTe_Util;
using Util;

namespace Garlerex.Servicos.CTe
{
    /// <summary>
    /// Sends a CT-e OS file to the SEFAZ web service and, only when the answer is cStat 100, writes
    /// the returned XML to ArquivoXMLAutorizado. Each call creates its own worker, so no state is
    /// kept between calls.
    /// </summary>
    internal class EnviarOS
    {
        /// <summary>
        /// Metodo que valida parametros e licença e manda enviar o CT-e OS. Depois que o CT-e OS é enviado e recebe o retorno do SEFAZ
        ///  o metodo verifica se o CT-e foi autorizado (cStat 100). Caso esteja OK, grava o arquivo XML autorizado em disco no caminho
        ///  passado em ArquivoXMLAutorizado. A variavel retMsgResultado retorna a msg do processo ou possiveis erros do processo.
        /// </summary>
        /// <param name="ArquivoXMLEnvio"></param>Caminho completo do arquivo XML que deseja enviar para a SEFAZ, pasta, nome e extensão.
        /// <param name="ArquivoXMLAutorizado"></param>Caminho completo do arquivo XML que deseja gravar o arquivo se o CT-e foi HomologadoAutorizado, pasta, nome e extensão.
        /// <param name="siglaWS"></param>Sigla do webservice. exemplo SP, SVRS, MG, etc.
        /// <param name="versao"></param>Versão do schema do CT-e que estamos trabalhando atualmente.
        /// <param name="retMsgDados"></param>Variavel de retorno com toda mensagem de resposta do webService(todos os dados).
        /// <param name="retMsgRetWS"></param>Variavel de retorno com mensagem de resposta da sefaz resumida.
        /// <param name="cStat"></param>Retorno do cStat, codigo da resposta da sefaz.
        /// <param name="retMsgResultado"></param>Variavel onde o sistema retorna a mensagem do resultado do requerido na função.
        /// <param name="retXMLAssinado"></param>Variavel de retorno do XML assinado do CT-e para gravar em BD.
        /// <param name="retNumProtocolo"></param>Variavel de retorno com o numero do protocolo do xml.
        /// <param name="retDataProtocolo"></param>Variavel de retorno com a hora do protocolo do xml.
        /// <returns></returns>retorna true caso o processo tenha dado certo, false caso tenha ocorrido algum erro.
        internal bool EnviarCTeOS(String ArquivoXMLEnvio, String ArquivoXMLAutorizado, String siglaWS, String versao, String nomeCertificado,
                              out String retMsgDados, out String retMsgRetWS, out int cStat, out String retMsgResultado,
                              out String retXMLAssinado, out String retNumProtocolo, out String retDataProtocolo, String proxy, String usuario, String senha, String licencaDLL)
        {
            // Every out value is set to a blank or zero first, because the early returns below
            // leave them untouched. The caller always gets defined values, even when validation
            // fails.
            retMsgDados = "";
            retMsgRetWS = "";
            cStat = 0;
            retMsgResultado = "";
            retXMLAssinado = "";
            retNumProtocolo = "";
            retDataProtocolo = "";

            #region Validação dos Parâmetros de Entrada

            // Trim runs before any check, so a null argument raises NullReferenceException here
            // instead of getting a validation message. Spaces around the paths are removed before
            // the file and folder checks and before the same-file comparison.
            ArquivoXMLEnvio = ArquivoXMLEnvio.Trim();
            ArquivoXMLAutorizado = ArquivoXMLAutorizado.Trim();
            licencaDLL = licencaDLL.Trim();
            siglaWS = siglaWS.Trim();

            // ValidaEnviar returns true when a parameter is invalid, so true means stop. It has
            // already filled retMsgResultado with the prefixed reason.
            if (ValidaEnviar(ArquivoXMLEnvio, ArquivoXMLAutorizado, ref retMsgResultado, siglaWS, versao, "CTeOSEnviar:"))
            {
                return false;
            }

            #endregion

            #region Validação Licença

            // The file is read before the licence check because the emitter CNPJ and tpAmb needed
            // for that check come from its content. The same text is then sent unchanged, so the
            // file is not read twice.
            String xml = File.ReadAllText(ArquivoXMLEnvio);
            string cnpjTransportadora = ManipulaXML.BuscaConteudoTag(xml, "CNPJ", "emit");
            int iambiente;
            // tpAmb must parse as an integer. A missing tag or non-numeric text ends the call
            // here, before any licence or web service request.
            if (!int.TryParse(ManipulaXML.BuscaConteudoTag(xml, "tpAmb", "ide"), out iambiente))
            {
                retMsgResultado = "CTeOSEnviar:Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return false;
            }

            // The expiry check flag is true only for the three CNPJs listed here. Any other
            // emitter CNPJ, including an empty one, passes false.
            String sVerificaVencimento = (cnpjTransportadora == "05164989000192" || cnpjTransportadora == "02449691000130" || cnpjTransportadora == "07728545000168") ? "1" : "0";
            // On failure, the licence routine's own message is kept and the function name is added
            // in front. cStat then holds whatever that routine set.
            if (!ValidaLicenca.ValidarLicenca(licencaDLL, iambiente, ValidaLicenca.Produto.NFeLibrary, out retMsgResultado, out cStat, (sVerificaVencimento == "1"), cnpjTransportadora))
            {
                retMsgResultado = "CTeOSEnviar: " + retMsgResultado;
                return false;
            }

            // A certificate is looked up only when the caller passed none. A return above 1 stops
            // the send; 0 and 1 both continue with the name that was found.
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                Int32 retorno = cte.PegaNomeCertificado(ref nomeCertificado, ref retMsgResultado);
                if (retorno > 1) { return false; }
            }

            #endregion

            #region Envia o Lote de CT-e Processamento

            // The XML string returned here is what gets written to disk. The ref arguments collect
            // the response data, the summary, the protocol number and date, and the signed XML.
            var xmlretorno = cte.EnviaCTeOS(siglaWS, versao, nomeCertificado, xml, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref retXMLAssinado, ref retNumProtocolo, ref retDataProtocolo, proxy, usuario, senha, licencaDLL);

            // Only cStat 100 leads to writing the file. For any other code the response details
            // are already in the ref outputs and no file is created.
            if (cStat != 100)
            {
                return false;
            }

            #endregion

            #region Gera o XML de protocolização e grava o arquivo em disco

            string msgErrSaveFile;
            // The write happens only after authorization. If it fails, the method returns false
            // even though SEFAZ accepted the document, and retNumProtocolo still holds the
            // protocol; the save error follows the authority's message after a "|".
            if (!ManipulaArquivo.gravarArquivo(out msgErrSaveFile, xmlretorno, ArquivoXMLAutorizado))
            {
                retMsgResultado = string.Join("|", retMsgResultado, msgErrSaveFile);
                return false;
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Valida se as variaveis estão passando os parametros corretos.
        /// </summary>
        /// <param name="ArquivoXMLEnvio"></param>Caminho completo do arquivo XML que deseja enviar para a SEFAZ, pasta, nome e extensão.
        /// <param name="ArquivoXMLAutorizado"></param>Caminho completo do arquivo XML que deseja gravar o arquivo se o CT-e foi HomologadoAutorizado, pasta, nome e extensão.
        /// <param name="msgResultado"></param>Variavel onde o sistema retorna a mensagem do resultado do requerido na função.
        /// <param name="siglaWS"></param>Sigla do webservice da requisição(SP, SVRS, MG, etc).
        /// <param name="versao"></param>Versão do schema do CT-e que estamos trabalhando atualmente.
        /// <param name="NOME_FUNCAO"></param>Nome da função que esta chamando essa função para ela poder exibir uma mensagem customizada.
        /// <returns></returns>bool
        private bool ValidaEnviar(string ArquivoXMLEnvio, string ArquivoXMLAutorizado, ref string msgResultado, string siglaWS, string versao, String NOME_FUNCAO)
        {
            if (String.IsNullOrEmpty(ArquivoXMLEnvio))
            {
                msgResultado = NOME_FUNCAO + " o parâmetro 'sArquivoXMLEnvio' é obrigatório. Verifique a chamada da função.";
                return true;
            }

            // The file must exist before the caller reads it, otherwise File.ReadAllText would
            // throw instead of giving a message.
            if (!File.Exists(ArquivoXMLEnvio))
            {
                msgResultado = NOME_FUNCAO + " o arquivo XML '" + ArquivoXMLEnvio + "' informado não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            if (String.IsNullOrEmpty(ArquivoXMLAutorizado))
            {
                msgResultado = NOME_FUNCAO + " o parâmetro 'sArquivoXMLAutorizado' é obrigatório.";
                return true;
            }

            // Only the destination folder must exist; the file itself is created or replaced by
            // the later write.
            if (!Directory.Exists(Path.GetDirectoryName(ArquivoXMLAutorizado)))
            {
                msgResultado = NOME_FUNCAO + " o caminho informado no parâmetro 'sArquivoAutorizado' não é válido. (" + ArquivoXMLAutorizado + ")";
                return true;
            }

            // Comparison ignores case so that the authorized output cannot overwrite the source
            // file. Only the literal strings are compared, so a relative and an absolute path to
            // the same file are not caught.
            if (ArquivoXMLEnvio.ToLower().Equals(ArquivoXMLAutorizado.ToLower()))
            {
                msgResultado = NOME_FUNCAO + " o arquivo informado no parâmetro 'sArquivoXMLEnvio' não pode ser o mesmo informado no parâmetro 'sArquivoXMLAutorizado'.";
                return true;
            }

            // This is the web service code, not necessarily the state code. A state without its
            // own server uses a shared one such as SVRS.
            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }

            return false;
        }

        private CTe_Util.Util cte = new CTe_Util.Util();
    }
}
