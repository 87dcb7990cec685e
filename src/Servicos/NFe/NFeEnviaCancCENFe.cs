/*
 * Cancels a CE event identified by nProtEvento. Trimmed inputs are checked, a certificate name is
 * fetched if blank, and EnviaCancCENFe sends the cancellation. Only a status-135 reply is saved to
 * pathArqXMLRetorno and returned. Any other outcome returns an empty string, with the reasons left
 * in cStat and msgResultado.
 */
using Garlerex.Util;
using NFe_Util_2G;
using System;
using System.IO;
using System.Linq;

namespace Garlerex.Servicos.NFe
{
    class NFeEnviaCancCENFe
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        public string NFeEnviarCancCENFE(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, 
                                  out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, 
                                  string chaveNFe, string dhEvento, int nroCENFe, string verAplic, string nProtEvento,
                                  out string nroProtocolo, out string dhProtocolo, string proxy, 
                                  string usuario, string senha, string licenca, string pathArqXMLRetorno)
        {
            // Outputs are cleared first, so every early return leaves defined values.
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroProtocolo = "";
            dhProtocolo = "";
            cStat = 0;

            // Trim throws on null, so these arguments must be non-null. usuario, senha,
            // nProtEvento and pathArqXMLRetorno go on untrimmed.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            chaveNFe = chaveNFe.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            proxy = proxy.Trim();
            licenca = licenca.Trim();

            // The validator returns false on failure, with its message already set.
            if (!ValidarNFeEnviarCanCENFE(ref msgResultado, versao, tipoAmbiente, siglaWS, chaveNFe, nroCENFe, pathArqXMLRetorno))
            {
                return "";
            }

            if (String.IsNullOrEmpty(nomeCertificado))
            {
                // A lookup status above 5402 ends the call, with the lookup's message in
                // msgResultado.
                if (nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402) return "";
            }

            string arquivoAutorizadoCE = nfe.EnviaCancCENFe(siglaWS, tipoAmbiente, nomeCertificado, versao,
                                  ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, chaveNFe, dhEvento, nroCENFe, 
                                  verAplic, nProtEvento, ref nroProtocolo, ref dhProtocolo, proxy, usuario, senha, licenca);
            
            // Status 135 is the only accepted reply. For any other status the returned XML is
            // dropped.
            if (cStat != 135)
            {
                return "";
            }

            string msgGravacao;
            // The reply's message and the write error are joined with '|', as in 'reply|write
            // error'.
            if (!global::Util.ManipulaArquivo.gravarArquivo(out msgGravacao, arquivoAutorizadoCE, pathArqXMLRetorno))
            {
                msgResultado = string.Join("|", new string[] { msgResultado, msgGravacao });
                return "";
            }

            return arquivoAutorizadoCE;
        }

        /// <summary>
        /// Returns true when all checks pass, and the first failure sets the message. Only zero is
        /// rejected as the event number. A bare file name fails the folder check, because
        /// GetDirectoryName gives an empty string for it.
        /// </summary>
        private bool ValidarNFeEnviarCanCENFE(ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, 
                                             string chaveNFe, int nroCancCE , string pathArqXMLRetorno)
        {
            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCanCEe: obrigatório informar a versão.";
                return false;
            }

            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCanCEe: obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }

            if (String.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCanCEe: obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }

            if ((tipoAmbiente < 1) || (tipoAmbiente > 2))
            {
                msgResultado = "NFeEnviaCanCEe: o tipo de ambiente informado não é válido! " +
                                "Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (nroCancCE == 0)
            {
                msgResultado = "NFeEnviaCanCEe: obrigatório informar o número sequencial do evento nroCanCENFe.";
                return false;
            }

            if (String.IsNullOrEmpty(pathArqXMLRetorno))
            {
                msgResultado = "NFeEnviaCanCEe: local onde o arquivo XML será salvo não foi informado.";
                return false;
            }

            if (!System.IO.Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = "NFeEnviaCanCEe: o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) + 
                               "' informado não foi localizado.";
                return false;

            }
            return true;
        }

    }
}
