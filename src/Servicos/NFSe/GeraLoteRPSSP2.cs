/*
 * Builds an RPS batch XML through NFSe_Util.Util's geraLoteRPSSP2, which also receives the
 * prestador CNPJ after TrataDados.RetornaApenasNumeros. The certificate name is trimmed and, if
 * blank, supplied by the library, and a cStat above 5402 aborts. The batch succeeds only when
 * cStat is 5800.
 */
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPSSP2
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util(); 

        /// <summary>
        /// The ref certificado returns the resolved certificate name to the caller.
        /// </summary>
        internal bool GerarLoteRPSSP2(
            string cdMunicipio,
            ref string certificado,
            string loteRPSTXT,
            out string xmlRetorno,
            string nrLote,
            out int cStat,
            out string msgResultado,
            string CNPJPrestador,
            out string erros,
            string licenca)     
        {
            xmlRetorno = "";
            erros = "";
            certificado = certificado.Trim();
            cdMunicipio = cdMunicipio.Trim();
            CNPJPrestador = Garlerex.Util.TrataDados.RetornaApenasNumeros(CNPJPrestador);

            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

           xmlRetorno = NFSe.geraLoteRPSSP2(loteRPSTXT, nrLote, CNPJPrestador,certificado, cdMunicipio, out cStat, out msgResultado, out erros, licenca);

            if (cStat != 5800)
            {
                return false;
            }

            return true;
        }
    }
}
