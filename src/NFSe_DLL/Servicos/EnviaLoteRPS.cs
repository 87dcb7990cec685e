/*
 * Sends an NFS-e lot asynchronously from an input file. The method resolves a certificate, checks
 * the licence, validates the file paths, reads the input, and passes it to the utility's
 * EnviaLoteRPS. Each stage that fails returns "" at once, leaving its message in msgResultado.
 * Only a final cdResultado of 5000 releases the response string.
 */
namespace NFSe_DLL.Servicos
{
    class EnviaLoteRPS
    {
        /// <summary>
        /// A utility instance is created per EnviaLoteRPS object. The facade builds a new object on
        /// every call.
        /// </summary>
        NFSe_Util.Util nfse = new NFSe_Util.Util();

        internal string EnviaLoteRPSAssinc(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            string arquivoEntrada, string arquivoResposta, out int cdResultado, out string msgResultado, string CNPJPrestador, out string nrLote,
            out string dtRecebimento, out string protocolo, out string listaMensagemRetorno, string proxy, string usuario,
            string senha, string licencaDll)
        {
            cdResultado = 0;
            dtRecebimento = "";
            listaMensagemRetorno = "";
            msgResultado = "";
            nrLote = "";
            protocolo = "";

            // Trim throws on null, so these three arguments must be non-null.
            arquivoEntrada = arquivoEntrada.Trim();
            licencaDll = licencaDll.Trim();
            certificado = certificado.Trim();

            if (string.IsNullOrEmpty(certificado))
            {
                int retornoCertificado = this.nfse.PegaNomeCertificado(ref certificado, out msgResultado);
                // Only codes 5401 and 5402 let the send continue. For 5400 or 5403 the method
                // returns "" with cdResultado still 0 and the lookup's message in msgResultado.
                if ((retornoCertificado < 5401) || (retornoCertificado > 5402))
                    return "";
            }

            // True when cdMunicipio matches one fixed code or CNPJPrestador matches one of three
            // fixed values. The flag is passed only to the licence check.
            bool licencaEspecial = cdMunicipio == "3501608"
                || CNPJPrestador == "11111111000111"
                || CNPJPrestador == "22222222000122"
                || CNPJPrestador == "33333333000133";

            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDll, tpAmbiente, Garlerex.Util.ValidaLicenca.Produto.Transmissao, out msgResultado, out cdResultado, licencaEspecial, CNPJPrestador))
            {
                // cdResultado keeps the code assigned by ValidarLicenca. The message gains this
                // function prefix.
                msgResultado = "NFSeEnviaLoteRPS:  " + msgResultado;
                return "";
            }

            // validação dos parametros caminho de entrada e saida.
            if (this.ValidaRPS("NFSeEnviaLoteRPS: ", arquivoEntrada, arquivoResposta, ref msgResultado))
                return "";

            // The whole file is loaded. entrada goes by ref, so the utility may alter it, but the
            // altered text is not returned.
            string entrada = System.IO.File.ReadAllText(arquivoEntrada);
            string resposta = this.nfse.EnviaLoteRPS(cdMunicipio, certificado, tpAmbiente, versao, ref entrada, out cdResultado, out msgResultado,
                CNPJPrestador, out nrLote, out dtRecebimento, out protocolo, out listaMensagemRetorno, proxy, usuario, senha, licencaDll);

            // Any code other than 5000 yields "". nrLote, protocolo and the message lists still
            // hold what the send assigned.
            if (cdResultado != 5000) 
                return "";
            
            return resposta;
        }

        /// <summary>
        /// Returns true when a check fails, and the first failing check sets msgResultado.
        /// Path.GetDirectoryName("resp.xml") is "", and Directory.Exists("") is false, so a bare
        /// file name without a folder is rejected. Paths are compared case-insensitively:
        /// "C:\A.xml" and "c:\a.XML" count as the same file.
        /// </summary>
        private bool ValidaRPS(string NOME_FUNCAO, string arquivoEntrada, string arquivoResposta, ref string msgResultado)
        {
            if (string.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = "Erro: o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return true;
            }

            if (System.IO.File.Exists(arquivoEntrada) == false)
            {
                msgResultado = "Erro: o arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            if (string.IsNullOrEmpty(arquivoResposta))
            {
                msgResultado = "Erro: é obrigatório informar o caminho do arquivo de resposta.";
                return true;
            }

            if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoResposta)) == false)
            {
                msgResultado = "Erro: o caminho, " + arquivoResposta + ", informado é inválido. Verifique o caminho informado!";
                return true;
            }

            if (object.Equals(arquivoEntrada.ToLower(), arquivoResposta.ToLower()))
            {
                msgResultado = "Erro: o caminho do arquivo de entreda não pode ser o mesmo do arquivo de resposta. Verifique a chamada da função.";
                return true;
            }

            return false;
        }
    }
}
