/*
 * Sends a signed GTV-e XML file to SEFAZ and saves the returned XML to a separate destination
 * file. EnviarCTeGTVe trims its inputs and checks them with ValidaEnviar. It then reads tpAmb and
 * the issuer CNPJ from the source file for the licence check, resolves a certificate name if
 * needed and calls EnviaGTVe. Success needs a non-empty reply from EnviaGTVe and a successful
 * write of retGTVeAssinadoXML to the destination.
 */
using System;
using System.IO;
using CTe_Util;

namespace Garlerex.Servicos.CTe
{
    internal class EnviarGTVe
    {
        CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Returns true only when EnviaGTVe gives a non-empty reply and the destination write
        /// succeeds. cStat is not tested here, so callers read it for the service status.
        /// </summary>
        internal bool EnviarCTeGTVe(string siglaWS, string versao, string nomeCertificado,
            out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado,
            out string retGTVeAssinadoXML, out string retNProtocolo, out string retDProtocolo,
            string proxy, string usuario, string senha, string licenca,
            string arquivoXMLPathOrigem, string arquivoXMLPathDestino)
        {
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            retGTVeAssinadoXML = "";
            retNProtocolo = "";
            retDProtocolo = "";
            cStat = 0;

            // senha is the one string passed without trimming, so its spaces reach the service as
            // given.
            siglaWS = siglaWS.Trim();
            versao = versao.Trim();
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            arquivoXMLPathDestino = arquivoXMLPathDestino.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            licenca = licenca.Trim();
            nomeCertificado = nomeCertificado.Trim();

            // True from ValidaEnviar means a check failed and retMsgResultado already holds the
            // reason.
            if (ValidaEnviar(ref retMsgResultado, siglaWS, versao, arquivoXMLPathOrigem, arquivoXMLPathDestino, "CTeGTVeEnviar:"))
                return false;


            ////------------------------------------------------------
            //// Validando o CNPJ do emissor, para verificar se tem licença para usuar a biblioteca
            ////------------------------------------------------------
            string xmlAssinado = File.ReadAllText(arquivoXMLPathOrigem);
            // Only the CNPJ tag under emit is read here; no CPF lookup follows.
            string cnpj = Garlerex.Util.ManipulaXML.BuscaConteudoTag(xmlAssinado, "CNPJ", "emit");
            int ambiente;
            // tpAmb must parse as an integer; otherwise the call ends before the licence check or
            // the send.
            if (!int.TryParse(Garlerex.Util.ManipulaXML.BuscaConteudoTag(xmlAssinado, "tpAmb", "ide"), out ambiente))
            {
                retMsgResultado = "CTeGTVeEnviar:Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return false;
            }

            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licenca, ambiente, Garlerex.Util.ValidaLicenca.Produto.CTeLibrary,
                                                      out retMsgResultado, out cStat, 
                                                      cnpj == "05164989000192" || cnpj == "02449691000130" || cnpj == "07728545000168",
                                                      cnpj))
            {
                // ValidarLicenca writes retMsgResultado and cStat, and only a prefix is added
                // here. Its bool argument is true just for three fixed CNPJ values.
                retMsgResultado = "CTeGTVeEnviar: " + retMsgResultado;
                return false;
            }


            ////------------------------------------------------------
            //// Obtendo o nome do certificado
            ////------------------------------------------------------
            if (string.IsNullOrEmpty(nomeCertificado))
                if (cte.PegaNomeCertificado(ref nomeCertificado, ref retMsgResultado) > 1)
                    return false;


            ////------------------------------------------------------
            //// Enviar para SEFAZ
            ////------------------------------------------------------
            string xmlProtcolo = cte.EnviaGTVe(siglaWS, versao, nomeCertificado, xmlAssinado,
                ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado,
                ref retGTVeAssinadoXML, ref retNProtocolo, ref retDProtocolo,
                proxy, usuario, senha, licenca
                );


            ////------------------------------------------------------
            //// Gravando retorno em XML
            ////------------------------------------------------------
            if (xmlProtcolo == "")
                return false;

            // Reached only after EnviaGTVe returned text. What gets saved is retGTVeAssinadoXML,
            // not that return value.
            string msgErrSaveFile;

            if (!global::Util.ManipulaArquivo.gravarArquivo(out msgErrSaveFile, retGTVeAssinadoXML, arquivoXMLPathDestino))
            {
                // A failed write appends its message after a '|', and the call reports failure
                // even though SEFAZ already answered.
                retMsgResultado = string.Join("|", retMsgResultado, msgErrSaveFile);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true at the first failed check, with NOME_FUNCAO and the reason in
        /// retMsgResultado; false means every check passed.
        /// </summary>
        bool ValidaEnviar(ref string retMsgResultado, string siglaWS,
                                 string versao, string arquivoXMLPathOrigem, string arquivoXMLPathDestino, string NOME_FUNCAO)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                retMsgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                retMsgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (string.IsNullOrEmpty(arquivoXMLPathOrigem))
            {
                retMsgResultado = NOME_FUNCAO + " o parâmetro 'sArquivoXMLPathOrigem' é obrigatório. Verifique a chamada da função.";
                return true;
            }

            if (!File.Exists(arquivoXMLPathOrigem))
            {
                retMsgResultado = NOME_FUNCAO + " o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            if (string.IsNullOrEmpty(arquivoXMLPathDestino))
            {
                retMsgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado.";
                return true;
            }

            // A destination given as a bare file name has an empty directory part, which
            // Directory.Exists rejects.
            if (!Directory.Exists(Path.GetDirectoryName(arquivoXMLPathDestino)))
            {
                retMsgResultado = NOME_FUNCAO + " o diretório '" + Path.GetDirectoryName(arquivoXMLPathDestino) + "' informado não foi localizado.";
                return true;
            }

            //// Verifica se o arquivo de origem é o mesmo informado como destino
            if (string.Equals(arquivoXMLPathOrigem.ToLower(), arquivoXMLPathDestino.ToLower()))
            {
                retMsgResultado = NOME_FUNCAO + " o arquivo informado no parâmetro 'sArquivoXMLPathOrigem' não pode ser o mesmo informado no parâmetro 'sArquivoXMLPathDestino'.";
                return true;
            }

            return false;
        }
    }
}
