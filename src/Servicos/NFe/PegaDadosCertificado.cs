/*
 * Reads certificate data through the NFe utility. The name is trimmed and every output is set to
 * empty, then PegaDadosCertificado fills them and its status is returned unchanged.
 */
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFe
{
    class PegaDadosCertificado
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal int PegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string Titular,
                                     out string CNPJ, out string numSerie, out string nomeEmissor, out string iniValidade,
                                     out string fimValidade)
        {
            // The name is passed by ref, so any name the utility writes back reaches the caller.
            nomeCertificado = nomeCertificado.Trim();

            msgResultado = "";
            Titular = "";
            CNPJ = "";
            numSerie = "";
            nomeEmissor = "";
            iniValidade = "";
            fimValidade = "";

            // Outputs start empty, so fields the utility leaves alone come back as empty strings.
            return nfe.PegaDadosCertificado(ref nomeCertificado, ref msgResultado, ref Titular, ref CNPJ, ref numSerie,
                                            ref nomeEmissor, ref iniValidade, ref fimValidade);

        }
    }
}
