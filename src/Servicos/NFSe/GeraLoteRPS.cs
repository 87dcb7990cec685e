/*
 * Builds an RPS batch XML from text input through NFSe_Util.Util. GerarLoteRPS trims the
 * certificate name and municipality and asks the library for a certificate name when none is
 * given. It then calls geraLoteRPS and succeeds only when that reports cStat 5800.
 */
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPS
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util(); 

        /// <summary>
        /// certificado is passed by ref, so the trimmed or library-supplied name flows back to the
        /// caller.
        /// </summary>
        internal bool GerarLoteRPS(
            string cdMunicipio,
            ref string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            out int cStat,
            out string msgResultado,
            out string erros,
            string licenca)     
        {
            xmlRetorno = "";
            erros = "";
            certificado = certificado.Trim();
            cdMunicipio = cdMunicipio.Trim();

            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

           xmlRetorno = NFSe.geraLoteRPS(loteRPSTXT, nrLote, certificado, cdMunicipio, out cStat, out msgResultado, out erros, licenca);

            if (cStat != 5800)
            {
                return false;
            }

            return true;
        }
    }
}
