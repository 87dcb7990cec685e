/*
 * Sends a CT-e OS GTV information event to SEFAZ and saves the returned protocol XML to a file.
 * EnviarOsCTeGTV checks its inputs with ValidaEnviar, resolves a certificate name when none is
 * given and calls EnviaInfGTV. Only cStat 135 leads to the file write, and true comes back only
 * when that write succeeds.
 */
using System;
using System.IO;
using CTe_Util;

namespace Garlerex.Servicos.CTe
{
    internal class EnviarOSGTV
    {
        CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// RetXMLProtocolo is returned through the out parameter whatever cStat is, so a caller
        /// sees the reply even when the call returns false.
        /// </summary>
        internal bool EnviarOsCTeGTV(out string RetXMLProtocolo, string siglaWS, int tipoAmbiente, string nomeCertificado, string versao,
                  out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado,
                  string chaveCTe, int nroInfGTV, string dhEvento, out string retNProtocolo, out string retDProtocolo,
                  string proxy, string usuario, string senha, string licenca,
                  string arquivoXMLInfGTV, string arquivoXMLPath)
        {
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            retNProtocolo = "";
            retDProtocolo = "";
            cStat = 0; RetXMLProtocolo = "";

            // Only these three strings are trimmed; arquivoXMLInfGTV and chaveCTe are passed as
            // given, and tipoAmbiente gets no range check here.
            siglaWS = siglaWS.Trim();
            versao = versao.Trim();
            arquivoXMLPath = arquivoXMLPath.Trim();

            if (ValidaEnviar(arquivoXMLInfGTV, ref retMsgResultado, siglaWS, versao, arquivoXMLPath))
                return false;


            ////------------------------------------------------------
            //// Obtendo o nome do certificado
            ////------------------------------------------------------
            if (string.IsNullOrEmpty(nomeCertificado))
                if (cte.PegaNomeCertificado(ref nomeCertificado, ref retMsgResultado) > 1)
                    return false;


            ////------------------------------------------------------
            //// Enviar para SEFAZ
            ////------------------------------------------------------
            RetXMLProtocolo = cte.EnviaInfGTV(siglaWS, tipoAmbiente, nomeCertificado, versao,
                ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado,
                chaveCTe, nroInfGTV, arquivoXMLInfGTV, dhEvento,
                ref retNProtocolo, ref retDProtocolo,
                proxy, usuario, senha, licenca);

            // Any status other than 135 returns false, with cStat and retMsgResultado as
            // EnviaInfGTV left them.
            if (cStat != 135)
                return false;


            ////------------------------------------------------------
            //// Gravando retorno em XML
            ////------------------------------------------------------
            string msgErrSaveFile;

            if (!global::Util.ManipulaArquivo.gravarArquivo(out msgErrSaveFile, RetXMLProtocolo, arquivoXMLPath))
            {
                // The save error is appended after a '|', and the call reports failure although
                // SEFAZ accepted the event.
                retMsgResultado = string.Join("|", retMsgResultado, msgErrSaveFile);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true at the first failed check, with the fixed prefix CTeOSEnviaGTV: in
        /// retMsgResultado; false means all checks passed.
        /// </summary>
        bool ValidaEnviar(string arquivoXMLInfGTV, ref string retMsgResultado, string siglaWS,
                                 string versao, string arquivoXMLPath)
        {
            // Only an empty string is rejected by this check.
            if (arquivoXMLInfGTV == "")
            {
                retMsgResultado = "CTeOSEnviaGTV: obrigatório informar o grupo de informações do GTV.";
                return true;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                retMsgResultado = "CTeOSEnviaGTV: a sigla do WS (SP, SVRS, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVRS ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                retMsgResultado = "CTeOSEnviaGTV: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (string.IsNullOrEmpty(arquivoXMLPath))
            {
                retMsgResultado = "CTeOSEnviaGTV: local onde o arquivo XML será salvo não foi informado.";
                return true;
            }

            // A bare file name has an empty directory part and fails this check.
            if (!Directory.Exists(Path.GetDirectoryName(arquivoXMLPath)))
            {
                retMsgResultado = "CTeOSEnviaGTV: o diretório '" + Path.GetDirectoryName(arquivoXMLPath) + "' informado não foi localizado.";
                return true;
            }

            return false;
        }
    }
}
