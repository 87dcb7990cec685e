/*
 * Sends an NFSe generation request built from an input file and saves the reply to a response
 * file. The certificate is found first, then both paths are checked, and the input text and the
 * certificate's subject go to the NFSe utility. The reply is returned in any case but written to
 * disk only when the status is 5000.
 */
namespace Garlerex.Servicos.NFSe
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Garlerex.Util;

    internal class GeraNFSeEnvioV2
    {
        /// <summary>
        /// After the outputs are cleared, cStat and msgResultado come first from the certificate
        /// lookup, so a lookup failure is reported before any path problem. Each string argument is
        /// trimmed, so none of them may be null.
        /// </summary>
        internal string GerarNFSeEnvioV2(string cdMunic, string certificado, int tpAmb, string versao, string arquivoEntrada, string arquivoResposta,
                                         out int cStat, out string msgResultado, out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno,
                                         out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            cStat = 0;
            msgResultado = "";
            listaNFSe = "";
            listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = "";
            SoapMsgTx = "";
            SoapMsgRx = "";

            string xmlRetorno = "";

            cdMunic = cdMunic.Trim();
            certificado = certificado.Trim();
            versao = versao.Trim();
            arquivoEntrada = arquivoEntrada.Trim();
            arquivoResposta = arquivoResposta.Trim();

            //PEGA CERTIFICADO
            X509Certificate2 X509CertParaAssinatura = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, certificado);
            // A null certificate is the lookup's failure signal. Its code and message are kept,
            // and only the function prefix is added.
            if (X509CertParaAssinatura == null)
            {
                msgResultado = "NFSeGeraNFSe_V2: " + msgResultado;
                return "";
            }

            if (ValidaGerarNFSeEnvioV2(arquivoEntrada, arquivoResposta, ref msgResultado, "NFSeGeraNFSe_V2: "))
            {
                // The validator sets no status for path errors, so -1 is set here.
                cStat = -1;
                return "";
            }

            var datXML = File.ReadAllText(arquivoEntrada);

            NFSe_Util.Util nfse = new NFSe_Util.Util();
            // The utility receives the found certificate's Subject text, not the name the caller
            // passed.
            xmlRetorno = nfse.GerarNFSeEnvio_v2(cdMunic, X509CertParaAssinatura.Subject, tpAmb, versao, ref datXML, out cStat, out msgResultado,
                                                out listaNFSe, out listaMensagemAlertaRetorno, out listaMensagemRetorno, out SoapMsgTx, out SoapMsgRx,
                                                proxy, usuario, senha, licenca);

            // Only status 5000 writes the reply file. A write failure replaces msgResultado with
            // the write error but leaves cStat at 5000 and still returns the reply.
            if (cStat == 5000)
            {
                string msgErroMetodo;
                if (!ManipulaArquivos.GravarArquivo(out msgErroMetodo, xmlRetorno, arquivoResposta))
                {
                    msgResultado = msgErroMetodo;
                }
            }

            return xmlRetorno;
        }

        /// <summary>
        /// Returns true on failure, with the message set. Checks run input path, response path,
        /// then whether the two are the same, and the first failure stops the rest.
        /// </summary>
        private bool ValidaGerarNFSeEnvioV2(string arquivoEntrada, string arquivoResposta, ref string msgResultado, string nomeFunção)
        {
            //Verifica o arquivo de entrada
            if (String.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = nomeFunção + "Erro: o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return true;
            }
            else
            {
                if (!File.Exists(arquivoEntrada))
                {
                    msgResultado = nomeFunção + "Erro: o arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                    return true;
                }
            }

            //Verifica o arquivo de resposta
            if (String.IsNullOrEmpty(arquivoResposta))
            {
                msgResultado = nomeFunção + "Erro: é obrigatório informar o caminho do arquivo de resposta.";
                return true;
            }
            else
            {
                // Only the folder of the response file must exist. A bare name such as 'resp.xml'
                // has an empty folder part, which Directory.Exists rejects, so the path must
                // include a folder.
                if (!Directory.Exists(Path.GetDirectoryName(arquivoResposta)))
                {
                    msgResultado = nomeFunção + "Erro: o caminho, " + arquivoResposta + ", informado é inválido. Verifique o caminho informado!";
                    return true;
                }
            }

            //Verifica os arquivos de entrada e saída são iguais.
            if (arquivoEntrada.ToLower().Equals(arquivoResposta.ToLower()))
            {
                // The texts are compared ignoring case, so 'C:\Lote\a.xml' and 'c:\lote\A.XML'
                // count as the same file and are rejected.
                msgResultado = nomeFunção + "Erro: o caminho do arquivo de entreda não pode ser o mesmo do arquivo de resposta. Verifique a chamada da função.";
                return true;
            }

            return false;
        }

    }
}
