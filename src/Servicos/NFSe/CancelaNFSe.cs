/*
 * Cancels an issued NFSe through NFSe_Util.Util after local checks. CancelarNFSe normalizes its
 * arguments, loads an X509 certificate from the store and validates the library licence. It then
 * checks the environment and municipality with ValidaCancelarNFSe, and only after that calls the
 * library's CancelaNFSe with the certificate's Subject. Each early exit returns an empty string
 * with msgResultado prefixed by the function name. On the success path the library's return value
 * and out parameters pass straight through.
 */
using NFSe_Util;
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFSe
{
    class CancelaNFSe
    {
        #region Todos os Métodos

        /// <summary>
        /// Returns the library's cancellation response, or "" when certificate lookup, licence or
        /// parameter validation fails. In that case cStat and msgResultado hold whatever the
        /// failing step set.
        /// </summary>
        internal string CancelarNFSe(
            string cdMunicipio,
            string certificado,
            int tpAmbiente,
            string versao,
            out string msgDados,
            out int cStat,
            out string msgResultado,
            string CNPJPrestador,
            string IMPrestador,
            string nrNFSe,
            string cdMunicipioDSF,
            string cdCancelamento,
            string motivoCancelamento,
            out string sucesso,
            out string dtHoraCancelamento,
            out string listaMensagemRetorno,
            string proxy,
            string usuario,
            string senha,
            string cdLicenca
            )
        {
            cStat = 0;
            msgDados = "";
            msgResultado = "";
            sucesso = "";
            dtHoraCancelamento = "";
            listaMensagemRetorno = "";
            certificado = certificado.Trim();
            versao = versao.Trim();
            CNPJPrestador = Garlerex.Util.TrataDados.RetornaApenasNumeros(CNPJPrestador);
            IMPrestador = IMPrestador.Trim();
            nrNFSe = nrNFSe.Trim();
            cdMunicipioDSF = cdMunicipioDSF.Trim();
            cdCancelamento = cdCancelamento.Trim();
            motivoCancelamento = motivoCancelamento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            cdLicenca = cdLicenca.Trim();
            cdMunicipio = cdMunicipio.Trim();
            cdMunicipioDSF = cdMunicipioDSF.Trim();

            // A blank DSF municipality code falls back to the main municipality code, so the
            // library gets a non-empty value whenever cdMunicipio is set.
            if (String.IsNullOrEmpty(cdMunicipioDSF))
            {
                cdMunicipioDSF = cdMunicipio;
            }

            // ===============================================
            // INICIO DO TRATAMENTO DO CERTIFICADO.
            // ===============================================

            System.Security.Cryptography.X509Certificates.X509Certificate2 certificadoParaAssinatura;
            // The certificate is looked up by the trimmed name in certificado. A null result
            // aborts before any licence or parameter check, and the lookup's own message is kept
            // after the prefix.
            certificadoParaAssinatura = Garlerex.Util.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado,out cStat, certificado);

            if (certificadoParaAssinatura == null)
            {
                msgResultado = "NFSeCancelarNFSe:" + msgResultado;
                return "";
            }

           // VALIDA A LICENÇA DE USO DA BIBLIOTECA ===============================================

            string cdLicenca2 = cdLicenca;
            // The cast does not range-check tpAmbiente. Values other than 1 or 2 reach the licence
            // check and are only rejected afterwards by ValidaCancelarNFSe.
            ValidaLicenca.Ambiente amb = (ValidaLicenca.Ambiente)tpAmbiente;
            ValidaLicenca.Produto prod = ValidaLicenca.Produto.NFSeLibrary;
            bool mgerarRetornoErro = false;

            // The fixed municipality code or any of the three fixed CNPJ values turns on the flag
            // passed as the sixth argument to ValidarLicenca; all other inputs pass false.
            if (cdMunicipio == "3501608" ||
                CNPJPrestador == "05164989000192" ||
                CNPJPrestador == "02449691000130" ||
                CNPJPrestador == "07728545000168") 
            {
                mgerarRetornoErro = true;
            }

            if (!ValidaLicenca.ValidarLicenca(cdLicenca2, amb, prod, out msgResultado, out cStat, mgerarRetornoErro, CNPJPrestador))
            {
                msgResultado = "NFSeCancelarNFSe: " + msgResultado;
                return "";
            }

            // ===============================================
            // FIM DO TRATAMENTO DO CERTIFICADO.
            // ===============================================

            if (ValidaCancelarNFSe("NFSeCancelarNFSe:", tpAmbiente, cdMunicipio, ref msgResultado))
            {
                return "";
            }

            // The certificate's Subject, not the raw name the caller gave, identifies the
            // certificate to the library. msgDados is passed by ref after being set to empty.
            return new NFSe_Util.Util().CancelaNFSe(
            cdMunicipio,
            certificadoParaAssinatura.Subject,
            tpAmbiente,
            versao,
            ref msgDados,
            out cStat,
            out msgResultado,
            CNPJPrestador,
            IMPrestador,
            nrNFSe,
            cdMunicipioDSF,
            cdCancelamento,
            motivoCancelamento,
            out sucesso,
            out dtHoraCancelamento,
            out listaMensagemRetorno,
            proxy,
            usuario,
            senha,
            cdLicenca);

            }

        /// <summary>
        /// Returns true when a parameter is invalid and writes the reason into msgResultado. Checks
        /// run in order, so only the first problem is reported.
        /// </summary>
        private bool ValidaCancelarNFSe(string NOME_FUNCAO, int tpAmbiente, string cdMunicipio, ref string msgResultado)
        {
            #region Valida se o parametro 'tpAmbiente' é válido
                        
            if (tpAmbiente != 1 && tpAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            #endregion

            #region Valida se o parametro 'cdMunicipio' é válido...
            if (String.IsNullOrEmpty(cdMunicipio))
            {
                msgResultado = NOME_FUNCAO + " o código do município não foi informado.";
                return true;
            }

            #endregion

            return false;
        }

        #endregion
    }
}
