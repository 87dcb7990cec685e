/*
 * Sends a CC-e correction event for an NF-e. Every text argument is trimmed, the parameters are
 * checked, a certificate name is looked up when none was given, and the event is sent through the
 * NFe utility. When the reply has status 135 and a non-empty XML, that XML is written to the given
 * path. The returned bool only tells whether sending was attempted: the web-service outcome is in
 * cStat and msgResultado, and a failed save sets statusGravacao to -1.
 */
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFe
{
    class EnviaCCe
    {

        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool EnviarCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, 
                                  out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, 
                                  string chaveNFe, string textoCorrecao, int nSeqEvento, string dataCorrecao, 
                                  out string nroProtocolo, out string dhProtocolo, out string xmlRetornoAutorizado,
                                  out string msgRetGravacao, out int statusGravacao,string pathCompletoXMLAutorizado,
                                  string proxy, string usuario, string senha, string licenca,
                                  int textoAcentuado)
        {

            // Trim throws on null, so each of these string arguments must be non-null.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            chaveNFe = chaveNFe.Trim();
            textoCorrecao = textoCorrecao.Trim();
            dataCorrecao = dataCorrecao.Trim();
            licenca = licenca.Trim();
            pathCompletoXMLAutorizado = pathCompletoXMLAutorizado.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroProtocolo = "";
            dhProtocolo = "";
            cStat = 0;
            msgRetGravacao = "";
            statusGravacao = 0;
            xmlRetornoAutorizado = "";

            // The validator returns true on failure, so a true result ends the call with false and
            // the message already set.
            if (ValidarEnviarCCe(ref msgResultado, siglaWS, versao, tipoAmbiente, pathCompletoXMLAutorizado, chaveNFe,
                                  textoCorrecao, nSeqEvento, dataCorrecao, textoAcentuado))
                return false;
           

            if (String.IsNullOrEmpty(nomeCertificado))
            {
                // Fills in an empty certificate name. A status above 5402 aborts the call, while
                // any lower status falls through to sending.
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402) return false;
            }
            // The send call overwrites cStat and msgResultado. The returned XML is kept in
            // xmlRetornoAutorizado whatever the status.
            xmlRetornoAutorizado = nfe.EnviaCCe2G(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS,
                                 ref cStat, ref msgResultado, chaveNFe, textoCorrecao, textoAcentuado, nSeqEvento,
                                 dataCorrecao, ref nroProtocolo, ref dhProtocolo, proxy, usuario, senha, licenca);

            // Saving happens only for status 135 with a non-empty XML. An empty path passes
            // validation, so the write call receives it as it is.
            if (cStat == 135 && xmlRetornoAutorizado != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, xmlRetornoAutorizado, pathCompletoXMLAutorizado))
                {
                    statusGravacao = -1;
                }

            }
            // Also reached after a rejected event, so callers must inspect cStat to know whether
            // the event was accepted.
            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins. Returns true with msgResultado
        /// set on failure, and false when every check passes.
        /// </summary>
        private bool ValidarEnviarCCe(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, 
                                      string pathXMLAutorizado, string chaveNFe, string textoCorrecao, int nSeqEvento,
                                      string dataCorrecao, int textoAcentuado)
        {
            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCCe: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note " +
                               "que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor " +
                               "próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCCe: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeEnviaCCe: o código de tipo de ambiente não é válida.";
                return true;
            }

            // The directory check runs only when a path is given. GetDirectoryName must then
            // resolve to an existing folder.
            if (!String.IsNullOrEmpty(pathXMLAutorizado))
            {
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLAutorizado)))
                {
                    msgResultado = "NFeEnviaCCe: o diretorio informado no parâmetro 'sArquivoRetorno'" +
                                   " não é válido ou não foi informado.";
                    return true;
                }
            }

            if (chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCCe: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            // Length is counted after Trim: a 14-character text fails and a 15-character text
            // passes.
            if (textoCorrecao.Length < 15 || textoCorrecao.Length > 1000)
            {
                msgResultado = "NFeEnviaCCe:o texto da correção deve ter entre 15 e 1000 caracteres. " +
                               "O texto informado não está dentro desta faixa. Note que se você usou" +
                               " caracteres especiais, eles podem ter sido substituídos por mais de" +
                               " um caractere. Por exemplo 'º' vira '.o'.";
                return true;
            }

            // Only sequence numbers 1 through 20 are accepted.
            if (nSeqEvento < 1 || nSeqEvento > 20)
            {
                msgResultado = "NFeEnviaCCe: o número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }

            // Only the length is checked. A value in the form AAAA-MM-DDThh:mm:ss-hh:mm has
            // exactly 25 characters, and any 25-character string passes.
            if (dataCorrecao.Length != 25)
            {
                msgResultado = "NFeEnviaCCe: a data da correção não está em um formato válido. O formato é" +
                               " AAAA-MM-DDThh:mm:ss-hh:mm! Para mais detalhes, consulte a documentação do" +
                               " campo dhEvento da NT2011.003!";
                return true;
            }

            // The 0/1 flag is passed on unchanged to the send call.
            if (textoAcentuado < 0 || textoAcentuado > 1)
            {
                msgResultado = "NFeEnviaCCe: o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                return true;
            }


            return false;
        }

    }
}
