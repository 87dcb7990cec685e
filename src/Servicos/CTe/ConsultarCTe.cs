/*
 * Queries one CT-e by its key through the shared CTe_Util.Util instance. ConsultaCTe trims all
 * eight string arguments, clears the three output messages and runs ValidaParametros. It then
 * resolves a certificate name when none was given and hands everything to ConsultaCT, returning
 * that integer unchanged. Validation runs before any utility call, so a request that fails it
 * never reaches ConsultaCT.
 */
using System;
using System.Runtime.CompilerServices;

namespace Garlerex.Servicos.CTe
{
    class ConsultarCTe
    {
        CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// No string argument may be null, since each is trimmed first. A validation failure
        /// returns 0 with the reason in msgResultado. Otherwise the result is the
        /// PegaNomeCertificado code when it is above 1, or else the ConsultaCT code.
        /// </summary>
        internal int ConsultaCTe(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, string chaveCTe, string proxy, string usuario, string senha)
        {
           

            siglaWS = siglaWS.Trim();
            siglaUF = siglaUF.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            chaveCTe = chaveCTe.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();

            msgResultado = "";
            msgRetWS = "";
            msgDados = "";
            if (ValidaParametros(ref msgResultado, siglaWS, siglaUF, tipoAmbiente, versao, chaveCTe))
                return 0;

            // PegaNomeCertificado fills the empty name through ref. A result of 0 or 1 continues
            // with that name, and anything above 1 is returned as the error.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int retorno = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (retorno > 1)
                    return retorno;
            }
            return cte.ConsultaCT(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, chaveCTe, proxy, usuario, senha);
        }

        /// <summary>
        /// Returns true, meaning invalid, at the first failing check, in the order siglaWS,
        /// siglaUF, versao, chaveCTe, tipoAmbiente. For example, an empty siglaUF with tipoAmbiente
        /// 3 reports only the siglaUF message.
        /// </summary>
        private bool ValidaParametros(ref string msgResultado, string siglaWS, string siglaUF, int tipoAmbiente, string versao, string chaveCTe)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "CTeConsultar: o parâmetro sSiglaWS não foi informado.";
                return true;
            }
            if (string.IsNullOrEmpty(siglaUF))
            {
                msgResultado = "CTeConsultar: o parâmetro sSiglaUF não foi informado.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "CTeConsultar: o parâmetro sVersao não foi informado.";
                return true;
            }
            if (string.IsNullOrEmpty(chaveCTe))
            {
                msgResultado = "CTeConsultar: o parâmetro sChaveCTe não foi informado.";
                return true;
            }
            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "CTeConsultar: o parâmetro iAmbiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return true;
            }
            return false;
        }
    }
}
