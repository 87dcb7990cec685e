/*
 * Queries the GNRE result for a receipt number through the NFe_Util_2G library and can save the
 * web-service reply to an XML file. BuscarGNRE checks the licence first, then the parameters, and
 * looks up a certificate name when none is given. It then calls the library and only afterwards
 * writes the file. The library's text reply becomes msgRetWSTxt, while the reply left in msgRetWS
 * is what gets saved.
 */
using System.IO;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    internal class BuscaGNRE
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool BuscarGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS, out string msgRetWSTxt, string nroRecibo, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "")
        {
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;
            msgRetWSTxt = "";

            // Licence validation fills msgResultado and cStat itself, so a rejection returns with
            // those values already in place.
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, Garlerex.Util.ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, false))
            {
                return false;
            }

            if (!ValidarBuscarGNRE(ref msgResultado, versao, tipoAmbiente, nroRecibo, nomeCompletoArqRetornoXML))
            {
                return false;
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A lookup status above 5402 stops the call, but that status is not stored in
                // cStat here, unlike the other services.
                if (nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                {
                    return false;
                }
            }

            msgRetWSTxt = nfe.BuscaGNRE(tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, nroRecibo, ref cStat, ref msgResultado, proxy, usuario, senha);

            // The reply is saved whenever a path was given, whatever cStat the query returned. A
            // failed write only appends its message after '|', and the method still returns true.
            if (nomeCompletoArqRetornoXML != "")
            {
                string msgGravacao = "";
                if (!Garlerex.Util.ManipulaArquivos.GravarArquivo(out msgGravacao, msgRetWS, nomeCompletoArqRetornoXML))
                {
                    msgResultado = msgResultado.Trim() + "|" + msgGravacao;
                }
            }

            return true;
        }

        private bool ValidarBuscarGNRE(ref string msgResultado, string versao, int tipoAmbiente, string nroRecibo, string nomeCompletoArqRetornoXML)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "BuscarGNRE: obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "BuscarGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(nroRecibo))
            {
                msgResultado = "BuscarGNRE: obrigatório informar o número do recibo do GNRE.";
                return false;
            }

            if (!string.IsNullOrEmpty(nomeCompletoArqRetornoXML))
            {
                // The extension test ignores case, so "RET.XML" is accepted as well as "ret.xml".
                if (!nomeCompletoArqRetornoXML.EndsWith(".xml", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    msgResultado = "BuscarGNRE: o nome do arquivo informado não é válido (" + nomeCompletoArqRetornoXML + ")! Deve se informado o caminho completo utilizando a terminação \".xml\".";
                    return false;
                }

                // Path.GetDirectoryName yields an empty string for a bare name such as "ret.xml",
                // which Directory.Exists rejects, so only a path with an existing directory
                // passes.
                if (!Directory.Exists(Path.GetDirectoryName(nomeCompletoArqRetornoXML)))
                {
                    msgResultado = "BuscarGNRE: o diretório informado não é válido!";
                    return false;
                }
            }

            return true;
        }
    }
}
