/*
 * Asks the SEFAZ server for its service status through the NFe_Util_2G helper, for a given
 * web-service code and UF. ConsultarStatus trims the text inputs and clears the outputs. It then
 * validates them with ValidarConsultarStatus, where true means a problem, and resolves a
 * certificate name when none is given. Last, it calls ConsultaStatus2G. A false return means the
 * query was not sent; true means it was sent, and cStat carries the helper's result code.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using NFe_Util_2G;
using File = System.IO.File;

namespace Garlerex.Servicos.NFe
{
    /* Descrição: Classe que faz a Consulta do Status do Servidor da Sefaz */
    internal class ConsultaStatus
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool ConsultarStatus(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao,
            out Int32 cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            siglaUF = siglaUF.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;

            // The UF is required here in addition to the WS code; both go to the helper as
            // separate arguments.
            if (ValidarConsultarStatus(ref msgResultado, siglaWS, versao, tipoAmbiente, siglaUF))
            {
                return false;
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A code above 5402 ends the call, with that code left in cStat.
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402 /*Foi mudado para não obrigar o selecionar do certificado, a menos que tenham mais do que 1 certificado vencido para selecionar*/)
                {
                    return false;
                }
            }

            // The method returns true after this call, whatever code comes back.
            cStat = nfe.ConsultaStatus2G(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, proxy, usuario, senha);

            return true;
        }

        private bool ValidarConsultarStatus(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string siglaUF)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultaStatus: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultaStatus: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeConsultaStatus: o código de tipo de ambiente não é válida.";
                return true;
            }
            if (string.IsNullOrEmpty(siglaUF))
            {
                msgResultado = "NFeConsultaStatus: a sigla da UF é obrigatória.";
                return true;
            }

            return false;
        }

    }
}
