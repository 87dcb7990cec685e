/*
 * Trims the certificate name, clears the message and asks the CTe utility for the name through
 * ref, returning the utility's status code unchanged.
 */
namespace Garlerex.Servicos.CTe
{
    using Garlerex.Util;

    internal class PegarNomeCertificado
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        internal int CTePegarNomeCertificado(ref string nomeCertificado, out string mensagem)
        {
            mensagem = "";
            nomeCertificado = nomeCertificado.Trim();

            return cte.PegaNomeCertificado(ref nomeCertificado, ref mensagem);
        }
    }
}
