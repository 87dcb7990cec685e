/*
 * Looks up the configuration of a GNRE collection guide for a UF and revenue code through the
 * NFe_Util_2G helper, and can save the raw response to an XML file. ConsultarConfigGNRE runs in a
 * fixed order: licence check, parameter check, certificate lookup, service call, then file write.
 * Unlike the other query classes, ValidarConsultarConfigGNRE returns true when the inputs are
 * valid. A false return means the query was not made. A failed file write still returns true, with
 * the write error appended to msgResultado.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Garlerex.Util;
using System.IO;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    /* Descrição: Desenvolvida para fazer a consulta de configuração de uma guia de recolhimento */
    internal class ConsultaConfigGNRE
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool ConsultarConfigGNRE(int tipoAmbiente /*1-Produção;2-Homologação*/, string nomeCertificado,
            string versao, string licenca, out string msgDados, out string msgRetWS, string UF, string CodReceita,
             out Int32 cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "")
        {
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";
            cStat = 0;

            //1-Validar Licença
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, false))
            {
                return false;
            }

            //2-Validar parâmetros
            if (!ValidarConsultarConfigGNRE(ref msgResultado, versao, tipoAmbiente, UF, CodReceita, nomeCompletoArqRetornoXML))
            {
                return false;
            }

            //3-Pegar Certificado
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A code above 5402 from the certificate lookup ends the call; that code is not
                // stored, so cStat keeps the licence check's value.
                if (nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                {
                    return false;
                }
            }


            // Here the helper returns the response text itself, while the status code and message
            // come back through the ref arguments.
            msgRetWS = nfe.ConsultaConfigGNRE(tipoAmbiente, nomeCertificado, versao, ref msgDados, UF, CodReceita, ref cStat,
                                          ref msgResultado, proxy, usuario, senha);

            //Gravar o retorno, caso tenha sido passado nome do arquivo
            if (nomeCompletoArqRetornoXML != "")
            {
                string msgRetGravacao;
                if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, msgRetWS, nomeCompletoArqRetornoXML))
                {
                    // The trimmed result and the write error are joined by a bar, e.g. "ok " and
                    // "denied" give "ok|denied".
                    msgResultado = msgResultado.Trim() + "|" + msgRetGravacao;
                }
            }

            return true;
        }

        private bool ValidarConsultarConfigGNRE(ref string msgResultado, string versao, int tipoAmbiente, string UF,
            string CodReceita, string nomeCompletoArqRetornoXML)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "ConsultarConfigGNRE: obrigatório informar a versão.";
                return false;
            }
            // Only 1 and 2 pass this range check.
            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "ConsultarConfigGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são:\n1-Produção ou 2-Homologação.";
                return false;
            }
            if (string.IsNullOrEmpty(UF))
            {
                msgResultado = "ConsultarConfigGNRE: obrigatório informar a UF.";
                return false;
            }
            // The file name is optional. When given, it must end in .xml in any letter case and
            // name an existing directory. A bare name such as "ret.xml" fails the directory check
            // because its directory part is empty.
            if (!String.IsNullOrEmpty(nomeCompletoArqRetornoXML))
            {
                if (!nomeCompletoArqRetornoXML.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                {
                    msgResultado = "BuscarGNRE: o nome do arquivo informado não é válido (" + nomeCompletoArqRetornoXML + ")! Deve se informado o caminho completo utilizando a terminação \".xml\".";
                    return false;
                }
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
