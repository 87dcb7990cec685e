/*
 * Builds an RPS batch XML through the library's geraLoteRPSDSF. GerarLoteRPSDSF trims the
 * certificate and municipality, passes the sender document through TrataDados.TratarCNPJCPF, and
 * fills in a certificate name if it is blank. It succeeds only when cStat is 5800.
 */
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPSDSF
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util(); 

        /// <summary>
        /// Unlike GerarLoteRPS, certificado is not passed by ref, so a name the library fills in
        /// stays local. xmlRetorno and erros keep the library output even when false is returned.
        /// </summary>
        internal bool GerarLoteRPSDSF(
            string cdMunicipio,
            string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            string CNPJRemetente,
            string razaoSocialPrestador,
            out int cStat,
            out string msgResultado,
            out string erros,
            string licenca)
            
        {
            xmlRetorno = "";
            erros = "";
            certificado = certificado.Trim();
            cdMunicipio = cdMunicipio.Trim();
            CNPJRemetente = Garlerex.Util.TrataDados.TratarCNPJCPF(CNPJRemetente);

            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

           xmlRetorno = NFSe.geraLoteRPSDSF(loteRPSTXT, nrLote, CNPJRemetente, razaoSocialPrestador, certificado, cdMunicipio, out cStat, out msgResultado, out erros, licenca);

            if (cStat != 5800)
            {
                return false;
            }

            return true;
        }
    }
}
