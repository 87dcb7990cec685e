/*
 * Looks up an NFSe by its RPS identification through NFSe_Util.Util, using request XML read from a
 * batch file. ConsultarNFSeRPS trims its inputs, resolves a certificate name if needed and
 * validates the licence. It then checks the environment code, the batch file and the output
 * directory. Only after that does it read the file into xmlEnvio and call the library's
 * ConsultaNFSeRPS. It returns true only for cStat 5000, and other codes get a failure prefix on
 * msgResultado.
 */
using Garlerex.Util;
using NFSe_Util;
using System.IO;

namespace Garlerex.Servicos.NFSe
{
    class ConsultaNFSeRPS
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util(); 
        #region Todos os Métodos

        /// <summary>
        /// xmlEnvio is overwritten with the batch file's contents before the library call, so any
        /// value the caller passes in is discarded. nrRPS, serieRPS, tpRPS, proxy, usuario, senha
        /// and licenca are forwarded untrimmed.
        /// </summary>
        internal bool ConsultarNFSeRPS(
            string cdMunPrestador, 
            string certificado, 
            int tpAmbiente, 
            string versao, 
            ref string xmlEnvio, 
            string arquivoLote, 
            string arquivoSaida, 
            out int cStat, 
            out string msgResultado, 
            out string xmlRetorno, 
            string CNPJPrestador, 
            string IMPrestador, 
            string nrRPS, 
            string serieRPS, 
            string tpRPS, 
            out string listaMensagemRetorno,
            string proxy,
            string usuario,
            string senha,
            string licenca)
        {
            xmlRetorno = "";
            msgResultado = "";
            listaMensagemRetorno = "";
            cStat = 0;
            certificado = certificado.Trim();
            versao = versao.Trim();
            CNPJPrestador = Garlerex.Util.TrataDados.RetornaApenasNumeros(CNPJPrestador);
            IMPrestador = IMPrestador.Trim();
            cdMunPrestador = cdMunPrestador.Trim();
            arquivoLote = arquivoLote.Trim();
            arquivoSaida = arquivoSaida.Trim();

            // A blank certificate name is filled in by the library; only a cStat above 5402 aborts
            // here.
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

            // The fixed municipality code or any of the three fixed CNPJ values sets the flag
            // given to ValidarLicenca.
            if (cdMunPrestador == "3501608" ||
                CNPJPrestador == "05164989000192" ||
                CNPJPrestador == "02449691000130" ||
                CNPJPrestador == "07728545000168")
            {
                mgerarRetornoErro = true;
            }

            if (!ValidaLicenca.ValidarLicenca(cdLicenca, amb, prod, out msgResultado, out cStat, mgerarRetornoErro, CNPJPrestador))
            {
                msgResultado = "NFSeConsultaNFSeRPS: " + msgResultado;
                return false;
            }

            if (ValidaConsultarNFSeRPS("NFSeConsultaNFSeRPS:", tpAmbiente, arquivoLote, arquivoSaida, ref msgResultado))
            {
                return false;
            }
			
			// The file is read only after ValidaConsultarNFSeRPS has confirmed it exists.
			// File.ReadAllText still throws if the file cannot be read at this point.
			xmlEnvio = File.ReadAllText(arquivoLote);

            xmlRetorno =  NFSe.ConsultaNFSeRPS(
                cdMunPrestador,
                certificado,
                tpAmbiente, 
                versao,
                ref xmlEnvio,
                out cStat,
                out msgResultado,
                CNPJPrestador,
                IMPrestador,
                nrRPS,
                serieRPS,
                tpRPS,
                out listaMensagemRetorno,
                proxy,
                usuario,
                senha,
                licenca);

                // xmlRetorno keeps the library response even on failure, so callers can inspect it
                // alongside the prefixed message.
                if (cStat != 5000)
                {
                    msgResultado = "Falha na consulta: " + msgResultado;
                    return false;
                }

            return true;
                       
        }

        /// <summary>
        /// Realiza a validação dos campos dos parametros da consultaNFSeRPS
        /// </summary>
        /// <param name="NOME_FUNCAO">Nome da função invocante</param>
        /// <param name="arquivoLote">Arquivo Lote</param>
        /// <param name="arquivoSaida">Arquivo Saída</param>
        /// <param name="msgResultado">Mensagem Resultante da Função</param>
        private bool ValidaConsultarNFSeRPS(string NOME_FUNCAO, int tpAmbiente, string arquivoLote, string arquivoSaida, ref string msgResultado)
        {
            #region Valida se o parametro 'tpAmbiente' é válido

            if (tpAmbiente != 1 && tpAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            #endregion

            #region Valida se o parametro 'arquivoLote' é válido

            if (string.IsNullOrEmpty(arquivoLote) ||
                !File.Exists(arquivoLote))
            {
                msgResultado = NOME_FUNCAO + " Arquivo " + arquivoLote + " não localizado!";
                return true;
            }

            #endregion

            #region Valida se o parametro 'arquivoSaida' é válido

            // Path.GetDirectoryName of a bare file name such as saida.xml is empty, and
            // Directory.Exists of that is false. The output path must therefore include a folder
            // that exists.
            if (string.IsNullOrEmpty(arquivoSaida) ||
                !System.IO.Directory.Exists(Path.GetDirectoryName(arquivoSaida)))
            {
                msgResultado = NOME_FUNCAO +" Diretório informado no camínho " + arquivoSaida + " não foi localizado!";
                return true;
            }
            #endregion

            return false;
        }
        #endregion
    }
}
