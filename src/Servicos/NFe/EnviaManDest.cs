/*
 * Sends one NF-e event of tpEvento 0 to 3 through NFe_Util_2G.Util.EnviaManDest. When the service
 * answers with cStat 135 or 136, it can also save the returned XML and the request XML to files.
 * EnviarManDest trims its inputs, clears every out value, runs ValidarEnviarManDest, fills in a
 * certificate name when none was given, and checks the license before calling the library. The
 * bool result only says whether the send was attempted; the outcome comes back through cStat, the
 * protocol fields and statusGravacao.
 */
using System;
using System.IO;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    class EnviaManDest
    {
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Every string argument is trimmed, so none may be null. Leaving arquivoXMLRet or
        /// arquivoXMLPedido empty skips saving that file.
        /// </summary>
        internal bool EnviarManDest(
            string siglaWS,
            int tipoAmbiente,
            string nomeCertificado,
            out string msgDados,
            out string msgRetWS,
            out string msgResultado,
            string chaveNFe,
            string CNPJAutor,
            string dhEvento,
            string tpEvento,
            string justificativa,
            out string nProtocolo,
            out string dhProtocolo,
            out string XMLRet,
            out string msgRetGravacao,
            out int statusGravacao,
            out int cStat,
            string versao,
            string proxy,
            string usuario,
            string senha,
            string licenca,
            string arquivoXMLRet = "",
            string arquivoXMLPedido = "")
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            chaveNFe = chaveNFe.Trim();
            arquivoXMLRet = arquivoXMLRet.Trim();
            arquivoXMLPedido = arquivoXMLPedido.Trim();
            // The CNPJ/CPF goes through TrataDados.TratarCNPJCPF instead of a plain Trim, and the
            // validation and license check see only that result.
            CNPJAutor = TrataDados.TratarCNPJCPF(CNPJAutor);
            dhEvento = dhEvento.Trim();
            tpEvento = tpEvento.Trim();
            justificativa = justificativa.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();

            // Every out value is set before the first return, so an early exit hands back zeros
            // and empty strings, apart from what validation or the license check write.
            cStat = 0;

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nProtocolo = "";
            dhProtocolo = "";
            msgRetGravacao = "";
            statusGravacao = 0;
            XMLRet = "";

            // ValidarEnviarManDest returns true when a check fails, so true here means stop; it
            // has already set msgResultado and cStat.
            if (ValidarEnviarManDest("NFeEnviaManDest:", ref msgResultado, siglaWS, versao, tipoAmbiente, chaveNFe,
                    CNPJAutor, tpEvento, justificativa, arquivoXMLRet, arquivoXMLPedido,
                    out cStat))
                return false;

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A blank certificate name is filled in by the library. A cStat above 5402 from
                // that lookup ends the call, keeping the library's message.
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                    return false;
            }

            // The comparison uses the CNPJ as returned by TratarCNPJCPF, and both the flag and
            // that CNPJ are handed to the license check.
            bool cnpjEspecial = CNPJAutor == "12345678000100" || CNPJAutor == "23456789000100" || CNPJAutor == "34567890000100";

            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeProc,
                   out msgResultado, out cStat, cnpjEspecial, CNPJAutor))
            {
                msgResultado = "NFeEnviaManDest: " + msgResultado;
                return false;
            }

            // int.Parse cannot fail here because validation lets only "0" to "3" through. msgDados
            // comes back from this call and is what gets written to arquivoXMLPedido.
            XMLRet = nfe.EnviaManDest(
                    siglaWS,
                    tipoAmbiente,
                    nomeCertificado,
                    versao,
                    ref msgDados,
                    ref msgRetWS,
                    ref cStat,
                    ref msgResultado,
                    chaveNFe,
                    CNPJAutor,
                    dhEvento,
                    int.Parse(tpEvento),
                    justificativa,
                    ref nProtocolo,
                    ref dhProtocolo,
                    proxy, usuario, senha, licenca);

            // Files are written only for cStat 135 or 136; any other answer still returns true
            // with nothing saved.
            if (cStat == 135 || cStat == 136)
            {
                // On a write failure, GravarArquivo's message is replaced by a fixed one and
                // statusGravacao becomes -12 for the return file or -14 for the request file. The
                // method still returns true, and a failed first write skips the second.
                if ((arquivoXMLRet != "") && !ManipulaArquivos.GravarArquivo(out msgRetGravacao, XMLRet, arquivoXMLRet))
                {
                    statusGravacao = -12;
                    msgRetGravacao = "Erro ao carregar dados do retorno.";
                    return true;
                }

                if ((arquivoXMLPedido != "") && !ManipulaArquivos.GravarArquivo(out msgRetGravacao, msgDados, arquivoXMLPedido))
                {
                    statusGravacao = -14;
                    msgRetGravacao = "Erro ao gravar XML com os dados da solicitação.";
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins. It writes a message starting
        /// with NOME_FUNCAO and, for most checks, a negative cStat; false means every check passed.
        /// </summary>
        private bool ValidarEnviarManDest(string NOME_FUNCAO, ref string msgResultado, string siglaWS, string versao, int tipoAmbiente,
            string chaveNFe, string CNPJAutor, string tpEvento, string justificativa, string arquivoXMLRet, string arquivoXMLPedido, out int cStat)
        {
            cStat = 0;

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                cStat = -3;
                return true;
            }

            // A missing version leaves cStat at 0, as do the two folder checks below.
            if (string.IsNullOrEmpty(versao.Trim()))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (!(tipoAmbiente == 1 || tipoAmbiente == 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                cStat = -4;
                return true;
            }

            // Only the length is checked, so any 44 characters pass.
            if (chaveNFe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                cStat = -5;
                return true;
            }

            if (string.IsNullOrEmpty(CNPJAutor))
            {
                msgResultado = NOME_FUNCAO + " o CNPJ/CPF é inválido, ou está em branco.";
                cStat = -6;
                return true;
            }


            if (!(tpEvento == "0" || tpEvento == "1" || tpEvento == "2" || tpEvento == "3"))
            {
                msgResultado = NOME_FUNCAO + " o tipo do evento deve ser 0, 1, 2 ou 3.";
                cStat = -8;
                return true;
            }

            // The justification is required only for tpEvento "3". With 14 characters after
            // trimming it is rejected; with 15 it passes.
            if (tpEvento == "3" && justificativa.Length < 15)
            {
                msgResultado = NOME_FUNCAO + " a justificativa está em branco, ou não possui ao menos 15 caracteres.";
                cStat = -9;
                return true;
            }

            // Path.GetDirectoryName of a bare name such as "ret.xml" is empty, and
            // Directory.Exists("") is false, so a file name without a folder is refused.
            if (arquivoXMLRet != "" && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoXMLRet)))
            {
                msgResultado = NOME_FUNCAO + " local informado no parâmetro sArquivoXML não é válido.";
                cStat = 0;
                return true;
            }

            if (arquivoXMLPedido != "" && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoXMLPedido)))
            {
                msgResultado = NOME_FUNCAO + " local informado no parâmetro sArquivoXMLPedido não é válido.";
                cStat = 0;
                return true;
            }

            return false;
        }
    }
}
