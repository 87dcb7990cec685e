/*
 * Submits a CT-e XML file to SEFAZ and records the result on disk. EnviarCTe trims its inputs and
 * runs ValidaEnviar. It then reads the file once and takes the issuer CNPJ (or CPF) and tpAmb from
 * it for the licence check, and resolves a certificate name when none is given. A synchronous send
 * is tried first; a cdRetorno of 3 from it, or an asynchronous request, routes to the
 * receipt-based EnviaCTe flow. Files are written only for cdRetorno 100 or 103, and true comes
 * back only when those writes succeed.
 */
using System;
using System.IO;
using CTe_Util;

namespace Garlerex.Servicos.CTe
{
    internal class Enviar
    {
        /// <summary>
        /// One CTe_Util.Util instance serves every send made through this object.
        /// </summary>
        CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Returns true only for cdRetorno 100 or 103 once the file writes are done; every other
        /// outcome returns false, with the reason in msgResultado. All out values are set to empty
        /// or 0 first, so every early exit leaves them defined.
        /// </summary>
        internal bool EnviarCTe(string arquivoXMLPath, string siglaWS, out string nrReciboEnvio, string nomeCertificado,
                              string proxy, string usuario, string senha, string licencaDLL, out string msgResultado,
                              out int cdRetorno, out string retDhProtocolo, string versao, out string msgDados, 
                              bool assincrono, string arquivoAutorizado)
        {
            nrReciboEnvio = "";
            msgResultado = "";
            cdRetorno = 0;
            retDhProtocolo = "";
            msgDados = "";
            string msgRetWS = "";
            string nProtocoloAutorizado = "";
            string retornoCTeEnvio = "";

            // Only these four inputs are trimmed; versao and the certificate, proxy and credential
            // strings are passed on as given.
            arquivoXMLPath = arquivoXMLPath.Trim();
            arquivoAutorizado = arquivoAutorizado.Trim();
            licencaDLL = licencaDLL.Trim();
            siglaWS = siglaWS.Trim();

            // ValidaEnviar returns true when a check fails, so true here means stop with
            // msgResultado already filled.
            if (ValidaEnviar(arquivoXMLPath, arquivoAutorizado, ref msgResultado, siglaWS, versao, assincrono, "CTeEnviar:"))
                return false;

            ////------------------------------------------------------
            //// Buscando o CNPJ do emitente
            ////------------------------------------------------------
            string xmlLido = File.ReadAllText(arquivoXMLPath);
            // Tag lookups work on the text already loaded, and this same text is what gets sent,
            // so the file is read only once.
            string cnpj = Garlerex.Util.ManipulaXML.BuscaConteudoTag(xmlLido, "CNPJ", "emit");
            // When emit has no CNPJ, the CPF is used as the identifier for the licence check.
            if (string.IsNullOrEmpty(cnpj))
                cnpj = Garlerex.Util.ManipulaXML.BuscaConteudoTag(xmlLido, "CPF", "emit");

            int ambiente;
            // tpAmb feeds the licence check; a missing or non-numeric value stops here, before any
            // network call.
            if (!int.TryParse(Garlerex.Util.ManipulaXML.BuscaConteudoTag(xmlLido, "tpAmb", "ide"), out ambiente))
            {
                msgResultado = "CTeEnviar:Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return false;
            }

            ////------------------------------------------------------
            //// Validando licenca
            ////------------------------------------------------------
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDLL, ambiente, Garlerex.Util.ValidaLicenca.Produto.CTeLibrary,
                                                      out msgResultado, out cdRetorno,
                                                      cnpj == "05164989000192" || cnpj == "02449691000130" || cnpj == "07728545000168",
                                                      cnpj))
            {
                // ValidarLicenca fills msgResultado and cdRetorno itself, and only a prefix is
                // added here. Its bool argument is true only when the CNPJ equals one of three
                // fixed values.
                msgResultado = "CTeEnviar: " + msgResultado;
                return false;
            }


            ////------------------------------------------------------
            //// Obtendo o nome do certificado
            ////------------------------------------------------------
            if (string.IsNullOrEmpty(nomeCertificado))
                if (cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 1)
                    return false;


            ////------------------------------------------------------
            //// Enviando dados para a SEFAZ
            ////------------------------------------------------------            
            if (!assincrono)
                retornoCTeEnvio = cte.EnviaCTeSinc(siglaWS, versao, nomeCertificado, xmlLido, ref msgDados, ref msgRetWS, ref cdRetorno, ref msgResultado, ref nProtocoloAutorizado, ref nrReciboEnvio, ref retDhProtocolo, proxy, usuario, senha, licencaDLL);
            else
                cdRetorno = 3;

            // Caso falhe a primeira tentativa, tenta enviar via fluxo norma ... Por vezes o servidor não respondeu a solicitação em tempo hábil.
            if (cdRetorno == 3)
                cdRetorno = cte.EnviaCTe(siglaWS, ref xmlLido, ref nrReciboEnvio, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, ref nProtocoloAutorizado, proxy, usuario, senha, licencaDLL);


            ////------------------------------------------------------
            //// Gravando XML no disco
            ////------------------------------------------------------
            if (cdRetorno == 100 || cdRetorno == 103)
            {
                // Each save failure appends its message to msgResultado after a '|' and returns
                // false, even though SEFAZ has already answered.
                string msgErrSaveFile;

                // The protocol number text is written to the input XML's own path.
                if (!global::Util.ManipulaArquivo.gravarArquivo(out msgErrSaveFile, nProtocoloAutorizado, arquivoXMLPath))
                {
                    msgResultado = string.Join("|", msgResultado, msgErrSaveFile);
                    return false;
                }

                // Only the synchronous reply holds the authorised XML; the receipt flow leaves it
                // empty and writes no authorised file here.
                if (cdRetorno.Equals(100) && retornoCTeEnvio != "")
                    if (!global::Util.ManipulaArquivo.gravarArquivo(out msgErrSaveFile, retornoCTeEnvio, arquivoAutorizado))
                    {
                        msgResultado = string.Join("|", msgResultado, msgErrSaveFile);
                        return false;
                    }

                // Reached for 100 and 103 alike; with 103, only the protocol write has happened.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true at the first failed check, with msgResultado set to NOME_FUNCAO plus the
        /// reason; false means every check passed. The order of the checks decides which message
        /// the caller sees when several inputs are wrong.
        /// </summary>
        bool ValidaEnviar(string arquivoXMLPath, string arquivoAutorizado, ref string msgResultado, string siglaWS,
                          string versao, bool assincrono, string NOME_FUNCAO)
        {
            if (string.IsNullOrEmpty(arquivoXMLPath))
            {
                msgResultado = NOME_FUNCAO + "o parâmetro 'sArquivoXML' é obrigatório. Verifique a chamada da função.";
                return true;
            }

            if (!System.IO.File.Exists(arquivoXMLPath))
            {
                msgResultado = NOME_FUNCAO + "o arquivo XML '" + arquivoXMLPath + "' informado não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            // The authorised-file checks apply only to synchronous sends, the only path that
            // writes arquivoAutorizado.
            if (!assincrono)
            {
                if (string.IsNullOrEmpty(arquivoAutorizado))
                {
                    msgResultado = NOME_FUNCAO + "o parâmetro 'sArquivoAutorizado' é obrigatório a partir da versão 2020/01 da CTeLibrary. Verifique a chamada da função.";
                    return true;
                }

                // A bare file name has an empty directory part, which Directory.Exists rejects, so
                // the path must include an existing folder.
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(arquivoAutorizado)))
                {
                    msgResultado = NOME_FUNCAO + "o caminho informado no parâmetro 'sArquivoAutorizado' não é válido. (" + arquivoAutorizado + ")";
                    return true;
                }

                ////Verifica se o arquivo informado no parâmetro 'sArquivoXML' é o mesmo informado no parâmetro 'sArquivoAutorizado'
                if (string.Equals(arquivoXMLPath.ToLower(), arquivoAutorizado.ToLower()))
                {
                    msgResultado = NOME_FUNCAO + "o arquivo informado no parâmetro 'sArquivoXML' não pode ser o mesmo informado no parâmetro 'sArquivoAutorizado'.";
                    return true;
                }
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + "a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + "parâmetro 'versão' é obrigatório.";
                return true;
            }

            return false;
        }

    }
}
