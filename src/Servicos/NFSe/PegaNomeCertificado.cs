/*
 * Trims the given certificate name, lets NFSe_Util.Util fill it in, and returns the library's
 * status code unchanged.
 */
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class PegaNomeCertificado
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util(); 

        internal int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            nomeCertificado = nomeCertificado.Trim();
            return NFSe.PegaNomeCertificado(ref nomeCertificado, out msgResultado);
        }
    }
}
