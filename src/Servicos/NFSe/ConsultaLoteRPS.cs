/*
 * Queries the processing status of a submitted RPS batch through NFSe_Util.Util. ConsultarLoteRPS
 * fills in a certificate name when none is given, then validates the licence and the environment
 * code. It forwards everything to the library's ConsultaLoteRPS and reports success only when the
 * library returns cStat 5000.
 */
using NFSe_Util;
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFSe
{
    class ConsultaLoteRPS
    {

        private NFSe_Util.Util NFSe = new NFSe_Util.Util(); 
        #region Todos os Métodos
        
        /// <summary>
        /// xmlRetorno holds the library response even when false is returned for a cStat other than
        /// 5000. XMLEnvio is passed by ref, so the caller sees whatever request XML the library
        /// leaves in it.
        /// </summary>
        internal bool ConsultarLoteRPS(
            string cdMunicipio,
            string certificado,
            int tpAmbiente,
            string versao,
            ref string XMLEnvio,
            out string xmlRetorno,
            out int cStat,
            out string msgResultado,
            string CNPJPrestador,
            string IMPrestador,
            string Protocolo,
            out string listaMensagemRetorno,
            string proxy,
            string usuario,
            string senha,
            string licenca
            )
        {
            xmlRetorno = "";
            msgResultado = "";
            listaMensagemRetorno = "";
            cStat = 0;
            certificado = certificado.Trim();
            versao = versao.Trim();
            CNPJPrestador = Garlerex.Util.TrataDados.RetornaApenasNumeros(CNPJPrestador);
            IMPrestador = IMPrestador.Trim();
            Protocolo = Protocolo.Trim();
            licenca = licenca.Trim();

            // An empty or whitespace certificate name is replaced by one the library supplies. A
            // resulting cStat above 5402 stops the query, while lower codes let it continue.
            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }


            // VALIDA A LICENÇA DE USO DA BIBLIOTECA ===============================================

            string cdLicenca = licenca;
            ValidaLicenca.Ambiente amb = (ValidaLicenca.Ambiente)tpAmbiente;
            ValidaLicenca.Produto prod = ValidaLicenca.Produto.NFSeLibrary;

            bool mgerarRetornoErro = false;

            // cdMunicipio is compared without trimming, so a code with surrounding spaces does not
            // match the fixed value that sets the flag for ValidarLicenca.
            if (cdMunicipio == "3501608" ||
                CNPJPrestador == "05164989000192" ||
                CNPJPrestador == "02449691000130" ||
                CNPJPrestador == "07728545000168")
            {
                mgerarRetornoErro = true;
            }

            if (!ValidaLicenca.ValidarLicenca(cdLicenca, amb, prod, out msgResultado, out cStat, mgerarRetornoErro, CNPJPrestador))
            {
                msgResultado = "NFSeConsultaLoteRPS: " + msgResultado;
                return false;
            }

            // Environment validation runs after the licence check, so an invalid tpAmbiente has
            // already been cast unchecked to the licence enum.
            if (ValidaConsultarLoteRPS("NFSeConsultaLoteRPS:", tpAmbiente, ref msgResultado))
            {
                return false;
            }

            xmlRetorno =  NFSe.ConsultaLoteRPS(
            cdMunicipio,
            certificado,
            tpAmbiente,
            versao,
            ref XMLEnvio,
            out cStat,
            out msgResultado,
            CNPJPrestador,
            IMPrestador,
            Protocolo,
            out listaMensagemRetorno,
            proxy,
            usuario,
            senha,
            licenca);

            if (cStat != 5000)
            {
                return false;
            }

            return true;
            }


        /// <summary>
        /// Returns true when tpAmbiente is neither 1 nor 2 and sets msgResultado; true means the
        /// query must stop.
        /// </summary>
        private bool ValidaConsultarLoteRPS(string NOME_FUNCAO, int tpAmbiente, ref string msgResultado)
        {
            #region Valida se o parametro 'tpAmbiente' é válido

            if (tpAmbiente != 1 && tpAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            #endregion

            return false;
        }
        #endregion

    }
}
