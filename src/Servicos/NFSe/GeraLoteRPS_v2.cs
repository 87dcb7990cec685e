/*
 * Builds an RPS batch XML through NFSe_Util.Util's geraLoteRPS_v2, forwarding tipoLote as its
 * first argument. A blank certificate name is first supplied by the library, aborting on a cStat
 * above 5402. Success means cStat 5800.
 */
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPS_v2
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal bool GerarLoteRPS_v2(
            string cdMunicipio,
            ref string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            out int cStat,
            out string msgResultado,
            out string erros,
            string licenca,
            string tipoLote)     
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

           // xmlRetorno, erros and msgResultado keep the library output on failure, and the
           // resolved certificate name returns through the ref parameter.
           xmlRetorno = NFSe.geraLoteRPS_v2(tipoLote, loteRPSTXT, nrLote, certificado, cdMunicipio, out cStat, out msgResultado, out erros, licenca);

            if (cStat != 5800)
            {
                return false;
            }

            return true;
        }
    }
}
