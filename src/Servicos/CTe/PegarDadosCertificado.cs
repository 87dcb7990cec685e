/*
 * Clears every certificate-detail output to an empty string, trims the certificate name and passes
 * everything by ref to the CTe utility, returning its status code unchanged.
 */
namespace Garlerex.Servicos.CTe
{
    using Garlerex.Util;

    internal class PegarDadosCertificado
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        internal int CTePegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string titular, out string CNPJ, out string nroSerie, out string emissor, out string dtInicioValidade, out string dtFimValidade)
        {
            msgResultado = "";
            titular = "";
            CNPJ = "";
            nroSerie = "";
            emissor = "";
            dtInicioValidade = "";
            dtFimValidade = "";
            // The trimmed name goes back through ref, so the caller's variable ends up holding
            // whatever the utility leaves in it. A null name throws here, before the utility is
            // called.
            nomeCertificado = nomeCertificado.Trim();

            return cte.PegaDadosCertificado(ref nomeCertificado, ref msgResultado, ref titular, ref CNPJ, ref nroSerie, ref emissor, ref dtInicioValidade, ref dtFimValidade);
        }

    }
}
