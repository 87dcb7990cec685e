/*
 * Checks the status of an NFSe RPS lot whose request XML is read from a file. Inputs are trimmed,
 * the prestador CNPJ is cut to digits, and the environment and the file are checked. A certificate
 * name is looked up when none is given, and the licence is checked before the NFSe utility is
 * called. Only status 5000 from that call counts as success.
 */
namespace Garlerex.Servicos.NFSe
{
    using System;
    using System.IO;
    using Garlerex.Util;

    internal class ConsultaSituacaoLoteRPS
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util();

        /// <summary>
        /// Returns false on every failure. Local validation failures leave cStat at 0 and set only
        /// the message; certificate and licence failures keep their own codes.
        /// </summary>
        internal bool ConsultarSituacaoLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, out string xmlEnvio, string arquivoLote, out string xmlRetorno, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string protocolo, out string nrLote, out string situacao, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            xmlRetorno = "";
            msgResultado = "";
            listaMensagemRetorno = "";
            nrLote = "";
            situacao = "";
            xmlEnvio = "";
            cStat = 0;

            // Trim is called on these strings, so a null argument among them throws before
            // validation.
            certificado = certificado.Trim();
            versao = versao.Trim();
            // Keeping only digits lets formatted input still match the fixed numbers in the
            // licence check below.
            CNPJPrestador = TrataDados.RetornaApenasNumeros(CNPJPrestador);
            IMPrestador = IMPrestador.Trim();
            protocolo = protocolo.Trim();
            arquivoLote = arquivoLote.Trim();

            if (ValidaConsultarSituacaoLoteRPS("NFSeConsultaSituacaoLoteRPS:", tpAmbiente, arquivoLote, ref msgResultado))
            {
                return false;
            }

            if (String.IsNullOrWhiteSpace(certificado))
            {
                // Codes above 5402 stop the call; lower ones go on with the found name written
                // back into certificado.
                cStat = this.NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbiente, ValidaLicenca.Produto.NFSe, out msgResultado, out cStat, (cdMunicipio == "3501608") || (CNPJPrestador == "05164989000192") || (CNPJPrestador == "02449691000130")
                                                                                                                              || (CNPJPrestador == "07728545000168"), CNPJPrestador))
            {
                msgResultado = "NFSeConsultaSituacaoLoteRPS: " + msgResultado;
                return false;
            }

            // The whole file is sent as text. The utility takes it by ref, so xmlEnvio returns
            // whatever the utility leaves in it.
            xmlEnvio = File.ReadAllText(arquivoLote);
            xmlRetorno = this.NFSe.ConsultaSituacaoLoteRPS(cdMunicipio, certificado, tpAmbiente, versao, ref xmlEnvio, out cStat, out msgResultado, CNPJPrestador, IMPrestador, protocolo, out nrLote, out situacao, out listaMensagemRetorno, proxy, usuario, senha, licenca);
            if (cStat != 5000)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true on failure. An empty path, or one with no existing file, is rejected, and
        /// the message shows the path as given.
        /// </summary>
        private bool ValidaConsultarSituacaoLoteRPS(string NOME_FUNCAO, int tpAmbiente, string arquivoLote, ref string msgResultado)
        {
            if (tpAmbiente != 1 && tpAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }
            if (String.IsNullOrEmpty(arquivoLote) || !File.Exists(arquivoLote))
            {
                msgResultado = NOME_FUNCAO + " Arquivo " + arquivoLote + " não localizado!";
                return true;
            }
            return false;
        }
    }
}
