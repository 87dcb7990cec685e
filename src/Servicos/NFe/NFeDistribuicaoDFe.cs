/*
 * Checks the parameters, finds a certificate when none is named and checks the licence, then calls
 * either consNSU or distNSU on NFe_Util_2G and returns that call's string. Early failures return
 * an empty string with the reason in msgResultado. After the call, cStat 138 returns at once, and
 * codes 214, 137 and 5001 get a prefix added to msgResultado.
 */
using Garlerex.Util;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    class NFeDistribuicaoDFe
    {
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
        /// <summary>
        /// Distribuição
        /// </summary>
        public string DistribuirDFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao,
                                out string msgDados, out string msgRetWS, out int cStat, out string msgResultado,
                                string CNPJ, string cUF, string NSU, out string verAplic, out string dhResp,
                                out string ultNSU, out string maxNSU, out string NSUXML, out string schemaXML, out int qtdeDocto,
                                bool consultarNSU, string proxy, string usuario, string senha, string licenca)
        {
            cStat = 0;
            qtdeDocto = 0;

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            verAplic = "";
            dhResp = "";
            ultNSU = "";
            maxNSU = "";
            NSUXML = "";
            schemaXML = "";


            string retorno = "";

            // The CNPJ is normalized first, so validation, the licence test and the library all
            // receive the same value.
            CNPJ = TrataDados.RetornaApenasNumeros(CNPJ);

            if (!ValidarDistribuirDFe("NFeDistribuicaoDFe:", ref msgResultado, versao, tipoAmbiente, CNPJ))
            {
                return retorno;
            }

            // Here the certificate is looked up before the licence check. The lookup code is not
            // stored, so on this failure cStat is still 0.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                /* Tratativa para encontrar o certificado digital instalado no windows do cliente*/
                if (nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                {
                    return retorno;
                }
            }

            int produtoLicenca = (int)ValidaLicenca.Produto.NFeLibrary;

            // The fifth argument is true only for the three listed CNPJ values. cStat and
            // msgResultado are overwritten by this check, and on failure the message gets the
            // function prefix.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, (ValidaLicenca.Produto)produtoLicenca, out msgResultado, out cStat, CNPJ == "05164989000192" || CNPJ == "02449691000130" || CNPJ == "07728545000168", CNPJ))
            {
                msgResultado = "NFeDistribuicaoDFe: " + msgResultado;
                return retorno;
            }

            // consNSU fills NSUXML and schemaXML but not qtdeDocto, while distNSU fills qtdeDocto
            // but not those two. Whichever outputs are not filled stay at the empty or zero values
            // set above.
            if (consultarNSU)
            {
                //consNSU
                retorno = nfe.consNSU(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat,
                                                 ref msgResultado, CNPJ, cUF, NSU, ref verAplic, ref dhResp, ref ultNSU,
                                                 ref maxNSU, ref NSUXML, ref schemaXML, proxy, usuario, senha, licenca);
            }
            else
            {
                //distNSU
                retorno = nfe.distNSU(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat,
                                                 ref msgResultado, CNPJ, cUF, NSU, ref verAplic, ref dhResp, ref ultNSU,
                                                 ref maxNSU, ref qtdeDocto, proxy, usuario, senha, licenca);
            }

            // For 138 the library's message is returned without any prefix.
            if (cStat == 138)
            {
                return retorno;
            }

            //214 - rejeição da consulta de destinação
            //137 - falha completa na consulta de destinação
            //5001 - erro durante a requisição

            switch (cStat.ToString())
            {
                case "214":
                    msgResultado = "NFeDistribuicaoDFe: rejeição da consulta de destinação: " + msgResultado;
                    break;
                case "137":
                    msgResultado = "NFeDistribuicaoDFe: falha na consulta de destinação: " + msgResultado;
                    break;
                case "5001":
                    msgResultado = "NFeDistribuicaoDFe: erro na consulta de destinação: " + msgResultado;
                    break;
            }

            // Any code not listed above leaves msgResultado as the library set it, and retorno is
            // returned whatever cStat is.
            return retorno;
        }

        /// <summary>
        /// Returns false at the first failing check, with a message led by NOME_FUNCAO.
        /// msgResultado is left unchanged when every check passes.
        /// </summary>
        private bool ValidarDistribuirDFe(string NOME_FUNCAO, ref string msgResultado, string versao, int tipoAmbiente, string CNPJ)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = NOME_FUNCAO + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(CNPJ))
            {
                msgResultado = NOME_FUNCAO + " CNPJ informado não é válido.";
                return false;
            }

            return true;
        }
    }
}
