/*
 * Trims the certificate name, clears the message and returns the NFe utility's status. The name is
 * passed by ref, so a name the utility fills in reaches the caller.
 */
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFe
{
    class PegaNomeCertificado
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            nomeCertificado = nomeCertificado.Trim();

            msgResultado = "";

            return nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
        }
    }
}
