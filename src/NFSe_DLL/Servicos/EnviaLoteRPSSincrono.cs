/*
 * Sends an NFS-e lot synchronously from an input file. It follows the same stages as the
 * asynchronous sender: certificate lookup, licence check, path validation, file read, then the
 * utility's EnviaLoteRPSSincrono_v2. It also returns the NFS-e list, alert and lot messages, and
 * the SOAP text sent and received. msgDados is ref, so the caller sees the file text. The response
 * string is returned only when cdResultado ends at 5000; every earlier failure returns "".
 */
using System;

namespace NFSe_DLL.Servicos
{
    class EnviaLoteRPSSincrono
    {
        /// <summary>
        /// One utility instance per sender object. The facade creates a new sender on every call,
        /// so nothing is shared between calls.
        /// </summary>
        NFSe_Util.Util nfse = new NFSe_Util.Util();

        internal string EnviaLoteRPSSincrono_v2(string cdMunicipio, string certificado, int tipoAmbiente, string versao,
            string arquivoEntrada, string arquivoResposta, ref string msgDados, out int cdResultado, out string msgResultado, string CNPJPrestador,
            out string nrLote, out string dtRecebimento, out string protocolo, out string listaNFSe,
            out string listaMensagemRetorno, out string listaMsgAlertaRetorno, out string listaMensagemRetornoLote,
            out string soapMsgTx, out string soapMsgRx, string proxy, string usuario, string senha, string licencaDll)
        {
            cdResultado = 0;
            dtRecebimento = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            listaMsgAlertaRetorno = "";
            listaMensagemRetornoLote = "";
            msgResultado = "";
            nrLote = "";
            protocolo = "";
            soapMsgTx = "";
            soapMsgRx = "";

            // Every one of these eight arguments must be non-null, because Trim would throw.
            // Trimming arquivoResposta here also affects the directory check and the same-file
            // comparison below.
            arquivoEntrada = arquivoEntrada.Trim();
            arquivoResposta = arquivoResposta.Trim();
            certificado = certificado.Trim();
            licencaDll = licencaDll.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            usuario = usuario.Trim();
            versao = versao.Trim();

            if (string.IsNullOrEmpty(certificado))
            {
                int retornoCertificado = this.nfse.PegaNomeCertificado(ref certificado, out msgResultado);
                // Codes 5401 and 5402 continue. For any other code, cdResultado stays 0 and
                // msgResultado holds the lookup's message.
                if ((retornoCertificado < 5401) || (retornoCertificado > 5402))
                    return "";
            }

            // Set for one fixed municipality code or one of three fixed CNPJ values, and consumed
            // only by ValidarLicenca.
            bool licencaEspecial = cdMunicipio == "3501608"
                || CNPJPrestador == "11111111000111"
                || CNPJPrestador == "22222222000122"
                || CNPJPrestador == "33333333000133";

            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDll, tipoAmbiente, Garlerex.Util.ValidaLicenca.Produto.Transmissao, out msgResultado, out cdResultado, licencaEspecial, CNPJPrestador))
            {
                // ValidarLicenca's own cdResultado is left in place. Only the message gains the
                // function prefix.
                msgResultado = "NFSeEnviaLoteRPSSincrono_V2: " + msgResultado;
                return "";
            }

            // A true result means a path check failed. cdResultado then still holds the value set
            // by the licence check.
            if (this.ValidaRPS("NFSeEnviaLoteRPSSincrono_V2:", arquivoEntrada, arquivoResposta, ref msgResultado))
                return "";

            // Assigned only after every check passes. On any earlier return, msgDados keeps the
            // caller's original value.
            msgDados = System.IO.File.ReadAllText(arquivoEntrada);

            string resposta = this.nfse.EnviaLoteRPSSincrono_v2(cdMunicipio, certificado, tipoAmbiente, versao,
                                ref msgDados, out cdResultado, out msgResultado, CNPJPrestador, out nrLote,
                                out dtRecebimento, out protocolo, out listaNFSe, out listaMsgAlertaRetorno,
                                out listaMensagemRetorno, out listaMensagemRetornoLote, out soapMsgTx, out soapMsgRx,
                                proxy, usuario, senha, licencaDll);

            // Any code other than 5000 returns "". The SOAP texts and message lists filled by the
            // call remain available in the out values.
            if (cdResultado != 5000)
                return "";

            return resposta;
        }

        /// <summary>
        /// The first failing check writes msgResultado and returns true. An input of "C:\lote.xml"
        /// with a response of "C:\LOTE.XML" fails the final check. A response of "out.xml" fails
        /// the directory check, because its directory name is "".
        /// </summary>
        private bool ValidaRPS(string NOME_FUNCAO, string arquivoEntrada, string arquivoResposta, ref string msgResultado)
        {
            if (string.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = "Erro: o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return true;
            }

            if (!System.IO.File.Exists(arquivoEntrada))
            {
                msgResultado = "Erro: o arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            if (string.IsNullOrEmpty(arquivoResposta))
            {
                msgResultado = "Erro: é obrigatório informar o caminho do arquivo de resposta.";
                return true;
            }

            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoResposta)))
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
