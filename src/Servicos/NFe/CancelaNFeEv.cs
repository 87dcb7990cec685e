/*
 * Cancels an authorized NF-e by sending a cancellation event through the NFe_Util_2G library and
 * can save both the request and the returned XML to disk. CancelarNFeEv trims its inputs, runs
 * ValidaCancelarNFeEv, looks up a certificate name when none is given and calls CancelaNFEvento.
 * msgDados is passed by ref, and whatever the library leaves in it is saved as the -ped-can.xml
 * file. A false result means only that validation or the certificate lookup stopped the call; the
 * cancellation's outcome is read from cStat.
 */
using System;
using System.IO;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    internal class CancelaNFeEv
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool CancelarNFeEv(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string chaveNFe, string nProtocolo, string justificativa, string dhEvento, out string nProtocoloCanc, out string dProtocoloCanc, string proxy, string usuario, string senha, string licenca, out string XMLRet, string pathXMLAutorizado = "", string pathXMLPedido = "", string DataHoraAutorizacao = "")
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            msgDados = msgDados.Trim();
            chaveNFe = chaveNFe.Trim();
            nProtocolo = nProtocolo.Trim();
            justificativa = justificativa.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();
            pathXMLAutorizado = pathXMLAutorizado.Trim();
            pathXMLPedido = pathXMLPedido.Trim();
            msgRetWS = "";
            cStat = 0;
            msgResultado = "";
            nProtocoloCanc = "";
            dProtocoloCanc = "";
            XMLRet = "";

            // ValidaCancelarNFeEv returns true when a check fails, leaving the reason in
            // msgResultado.
            if (ValidaCancelarNFeEv(ref msgResultado, siglaWS, versao, chaveNFe, justificativa, pathXMLAutorizado, pathXMLPedido, DataHoraAutorizacao, nProtocolo, tipoAmbiente))
            {
                return false;
            }

            // When no certificate name is supplied, the library picks one and writes it back
            // through ref; a status above 5402 aborts with that status in cStat.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

            XMLRet = nfe.CancelaNFEvento(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, chaveNFe, nProtocolo, justificativa, dhEvento, ref nProtocoloCanc, ref dProtocoloCanc, proxy, usuario, senha, licenca);

            // Files are written only for statuses 135 and 155. A write failure is appended after
            // '|' and does not change the true return.
            if (cStat == 135 || cStat == 155)
            {
                if (pathXMLPedido != "")
                {
                    string msgGravacao = "";
                    // A trailing backslash is added so the key joins as a file name; for example,
                    // "C:\NFe" with key K becomes "C:\NFe\K-ped-can.xml".
                    if (!pathXMLPedido.EndsWith("\\"))
                    {
                        pathXMLPedido = pathXMLPedido + "\\";
                    }
                    if (!Garlerex.Util.ManipulaArquivos.GravarArquivo(out msgGravacao, msgDados, pathXMLPedido + chaveNFe + "-ped-can.xml"))
                    {
                        msgResultado = msgResultado + "|" + msgGravacao;
                    }
                }

                if (pathXMLAutorizado != "")
                {
                    string msgGravacao = "";
                    if (!pathXMLAutorizado.EndsWith("\\"))
                    {
                        pathXMLAutorizado = pathXMLAutorizado + "\\";
                    }
                    if (!Garlerex.Util.ManipulaArquivos.GravarArquivo(out msgGravacao, XMLRet, pathXMLAutorizado + chaveNFe + "-can.xml"))
                    {
                        msgResultado = msgResultado + "|" + msgGravacao;
                    }
                }
                return true;
            }
            else
            {
                // Other statuses still return true. The message is made to end with a period so
                // that the hint added for 579 reads as a separate sentence after '|'.
                msgResultado = msgResultado.Trim();
                if (!msgResultado.EndsWith("."))
                {
                    msgResultado = msgResultado + ".";
                }
                if (cStat == 579)
                {
                    msgResultado = msgResultado + "|Aguarde pelo menos 5 minutos entre a autorização e o cancelamento!";
                }
                return true;
            }
        }

        private bool ValidaCancelarNFeEv(ref string msgResultado, string siglaWS, string versao, string chaveNFe, string justificativa, string pathXMLAutorizado, string pathXMLPedido, string DataHoraAutorizacao, string nProtocolo, int tipoAmbiente)
        {
            // Only a parseable authorization time is checked, and an unparseable one skips the age
            // rule. TimeSpan.Days counts whole days, so a time 25 hours ago gives 1 and is
            // rejected, while 23 hours gives 0 and passes, as does a time in the future.
            if (!string.IsNullOrEmpty(DataHoraAutorizacao))
            {
                DateTime dt_dhRecbto;
                dt_dhRecbto = DateTime.MinValue;
                if (DateTime.TryParse(DataHoraAutorizacao, out dt_dhRecbto))
                {
                    TimeSpan diferenca = DateTime.Now - dt_dhRecbto;
                    if (diferenca.Days > 0)
                    {
                        msgResultado = "NFeCancelar: a nota foi autorizada a mais de 24 horas e não pode ser cancelada.";
                        return true;
                    }
                }
            }

            // Output directories must already exist; an empty path means that file is simply not
            // saved.
            if (!string.IsNullOrEmpty(pathXMLAutorizado) && !Directory.Exists(pathXMLAutorizado))
            {
                msgResultado = "NFeCancelar: o diretorio informado no parâmetro 'sDirNFeCancel' não é válido.";
                return true;
            }

            if (!string.IsNullOrEmpty(pathXMLPedido) && !Directory.Exists(pathXMLPedido))
            {
                msgResultado = "NFeCancelar: o diretorio informado no parâmetro 'sDiretorioPedido' não é válido.";
                return true;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeCancelar: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeCancelar: parâmetro 'versão' é obrigatório.";
                return true;
            }

            // These checks count characters only, not their content: a 44-character key, a
            // justification of 15 or more characters and a 15-character protocol all pass.
            if (chaveNFe.Length != 44)
            {
                msgResultado = "NFeCancelar: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            if (justificativa.Length < 15)
            {
                msgResultado = "NFeCancelar: a justificativa do cancelamento deve ter pelo menos 15 caracteres.";
                return true;
            }

            if (nProtocolo.Length != 15)
            {
                msgResultado = "NFeCancelar: o número do protocolo deve ter 15 caracteres.";
                return true;
            }

            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeCancelar: o código de tipo de ambiente não é válida.";
                return true;
            }

            return false;
        }
    }
}
