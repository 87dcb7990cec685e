/*
 * Queries an NF-e by access key through the NFe utility after local checks. The CNPJ is reduced to
 * digits; version, key, environment and CNPJ are validated; a certificate name is fetched if
 * blank; and a license check must pass before consChNFe is called. Every early exit returns an
 * empty string with the reason in msgResultado. Otherwise the utility's return value and ref
 * outputs go straight back to the caller.
 */
using Garlerex.Util;
using NFe_Util_2G;
using System;

namespace Garlerex.Servicos.NFe
{
    class NFeConsultaChNFe
    {
        /// <summary>
        /// Prefix put on the messages from this class, so callers can tell which routine produced
        /// them.
        /// </summary>
        private const string NOME_FUNCAO = "NFeConsChNFe:";

        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util(); 

        public string ConsultarChNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, 
                  out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string CNPJ,
                  string chaveNFe, out string verAplic, out string NSUXML, out string schemaXML,
                  string proxy, string usuario, string senha, string licenca)
        {
            msgDados = "";
            msgRetWS = "";
            cStat = 0;
            msgResultado = "";
            verAplic = "";
            NSUXML = "";
            schemaXML = "";

            // Digits only, so a formatted CNPJ such as 12.345.678/0001-90 becomes 12345678000190
            // before validation and the license check.
            CNPJ = TrataDados.RetornaApenasNumeros(CNPJ);

            // This validator returns true when every check passes, so false means stop.
            if (!ValidarConsultarChNFe(NOME_FUNCAO, ref msgResultado, versao, tipoAmbiente, CNPJ, chaveNFe))
            {
                return "";
            }

            if (String.IsNullOrEmpty(nomeCertificado))
            {
                // A certificate lookup status above 5402 ends the call, with the lookup's message
                // left in msgResultado.
                if (nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402) return "";
            }

            // The product code is cast to the ValidaLicenca.Produto enum for the license check.
            const int tipoProdutoC = 3;
            bool desconsiderarMarcaa = false;

            #region REGRA TEMPORARIA
            // For three fixed CNPJ values the license check is called with desconsiderarMarcaa set
            // to true; every other CNPJ passes false.
            if (CNPJ == "05164989000192" || CNPJ == "02449691000130" || CNPJ == "07728545000168")
            {
                desconsiderarMarcaa = true;
            }
            #endregion

            // On failure, cStat comes from the license check and its message gets the function
            // prefix.
            if (!Util.ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, (Util.ValidaLicenca.Produto)tipoProdutoC,
                                                   out msgResultado, out cStat, desconsiderarMarcaa, CNPJ))
            {
                msgResultado = NOME_FUNCAO + " " + msgResultado;
                return "";
            }

            // cStat and msgResultado from the license check go in by ref, and the query may
            // overwrite them.
            return nfe.consChNFe(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat,
                                  ref msgResultado, CNPJ, chaveNFe, ref verAplic, ref NSUXML, ref schemaXML, proxy, usuario,
                                  senha, licenca);

        }

        /// <summary>
        /// Checks run in order: version, key, environment (1 or 2), then CNPJ. The first failure
        /// sets the prefixed message, and the key is only checked for presence.
        /// </summary>
        private bool ValidarConsultarChNFe(string NOME_FUNCAO, ref string msgResultado, string versao, int tipoAmbiente,
                                          string CNPJ, string chaveNFe)
        {
            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a versão.";
                return false;
            }

            if (String.IsNullOrEmpty(chaveNFe))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a chave da NF-e.";
                return false;
            }

            if ((tipoAmbiente < 1) || (tipoAmbiente > 2))
            {
                msgResultado = NOME_FUNCAO + " o tipo de ambiente informado não é válido! " +
                               "Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (String.IsNullOrEmpty(CNPJ))
            {
                msgResultado = NOME_FUNCAO + " CNPJ informado não é válido.";
                return false;
            }

            return true;
        }
    }
}
