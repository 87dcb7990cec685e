using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Garlerex.Util;
using System.Security.Cryptography.X509Certificates;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    /* Descrição: Classe que obtém o protocolo da NF-e assinada na Sefaz e grava o XML de retorno*/
    public class CriaProcNFe
    {
        /// <summary>
        /// One helper instance per object; every protocol request goes through it.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        #region CriarProcNFe

        /// <summary>
        /// Returns false only for invalid paths, a missing UF or a certificate failure. Once the
        /// service is contacted it returns true, even if the file write fails.
        /// </summary>
        internal bool CriarProcNFe(string pathXMLNFeAssinado, out string protocolo, out string retCancNFe,
            out Int32 cStat, string nomeCertificado, out string msgResultado, out string msgRetGravacao, out Int32 statusGravacao, string proxy, string usuario, string senha, string pathXMLNFeProcNFe,
            string siglaWS, out string retXml)
        {
            pathXMLNFeAssinado = pathXMLNFeAssinado.Trim();
            nomeCertificado = nomeCertificado.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            pathXMLNFeProcNFe = pathXMLNFeProcNFe.Trim();
            siglaWS = siglaWS.Trim();

            protocolo = "";
            msgResultado = "";
            retCancNFe = "";
            msgRetGravacao = "";
            retXml = "";
            cStat = 0;
            statusGravacao = 0;

            var msgResultado2 = "";

            if (ValidarCriarProcNFe(ref msgResultado, pathXMLNFeAssinado, pathXMLNFeProcNFe))
            {
                return false;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                // On failure PegaUfXMLEnvio returns an error message instead of a UF, handed back
                // in msgResultado.
                siglaWS = PegaUfXMLEnvio(pathXMLNFeAssinado, out cStat);
                if (cStat == -1)
                {
                    msgResultado = siglaWS;
                    return false;
                }
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeCriaProcNFe: não foi possível localizar a UF do emitente no arquivo!";
                return false;
            }

            // The signed file is read once and passed by ref, so the helper may replace it between
            // attempts.
            var arquivo = File.ReadAllText(pathXMLNFeAssinado);

            //Se não tiver entrado a informação do nome do certificado, pegar o primeiro válido.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402 /*Foi mudado para não obrigar o selecionar do certificado, a menos que tenham mais do que 1 certificado vencido para selecionar*/)
                {
                    return false;
                }


            }

            do
            {
                retXml = nfe.CriaProcNFe2G(siglaWS, ref arquivo, ref protocolo, ref retCancNFe, ref cStat, nomeCertificado, ref msgResultado, proxy, usuario, senha);
                // Codes above 6000, other than 6201, 6216 and 6217, stop the loop at once; lower
                // codes move on to the next endpoint.
                if (cStat != 6201 && cStat != 6216 && cStat != 6217 && cStat > 6000)
                {
                    msgResultado = "NFeCriaProcNFe: Não foi possível verificar a situação da NF-e. Erro:" + msgResultado + ".";
                    return true;
                }

                //Guarda o erro atual para o caso de nenhum outro WS responder
                msgResultado2 = "Erro:" + msgResultado + ".";

                //Atribuir o status de contingência para verificar nele caso o site atual não esteja respondendo
                if (siglaWS != "SVAN" && siglaWS != "SVRS" && siglaWS != "SCAN")
                {
                    siglaWS = "SVAN";
                }
                else if (siglaWS == "SVAN")
                {
                    siglaWS = "SVRS";
                }
                else if (siglaWS == "SVRS")
                {
                    siglaWS = "SCAN";
                }
                else
                {
                    siglaWS = "";
                }
            } while (cStat != 6201 && cStat != 6216 && cStat != 6217 && siglaWS != "");

            // The file is written only on a success code with a non-empty response; otherwise the
            // last stored error is reported.
            if ((cStat == 6201 || cStat == 6216 || cStat == 6217) && retXml != "")
            {
                //Faz a gravação do arquivo XML com a resposta obtida pela SEFAZ.
                if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, retXml, pathXMLNFeProcNFe))
                {
                    statusGravacao = -1; //Erro na gravação do arquivo
                    msgRetGravacao = "Erro ao gravar XML. " + msgRetGravacao;
                    return true;
                }
            }
            else
            {
                msgResultado = msgResultado2;
            }

            return true;
        }

        #endregion CriarProcNFe

        #region ValidarDados

        private bool ValidarCriarProcNFe(ref string msgResultado, string pathXMLNFeAssinado, string pathXMLNFeProcNFe)
        {
            // The signed file must exist and its name must end in .XML, checked
            // case-insensitively.
            if (!File.Exists(pathXMLNFeAssinado) || !pathXMLNFeAssinado.ToUpper().EndsWith(".XML"))
            {
                msgResultado = "NFeCriaProcNFe: local informado no parâmetro sXMLNFeAssinado não é válido (" + pathXMLNFeAssinado + ").";
                return true;
            }
            if (!Directory.Exists(Path.GetDirectoryName(pathXMLNFeProcNFe)))
            {
                msgResultado = "NFeCriaProcNFe: local informado no parâmetro sArquivoXMLPedido não é válido (" + pathXMLNFeProcNFe + ").";
                return true;
            }

            return false;
        }
        #endregion ValidarDados

        #region funcoes diversas

        /// <summary>
        /// Returns the issuer's UF and cStat 0, or an error text and cStat -1. An unreadable file
        /// makes Load throw to the caller.
        /// </summary>
        private string PegaUfXMLEnvio(string pathXMLNFeAssinado, out Int32 cStat)
        {
            var oXML = new XmlDocument();
            oXML.XmlResolver = null;

            oXML.Load(pathXMLNFeAssinado);

            var myNav = oXML.CreateNavigator();

            myNav.MoveToRoot();

            //Encontrar o primeiro nó código e ler o seu valor
            if (myNav.MoveToFollowing("enderEmit", "http://www.portalfiscal.inf.br/nfe"))
            {
                if (myNav.MoveToChild("UF", "http://www.portalfiscal.inf.br/nfe"))
                {
                    cStat = 0;
                    return myNav.InnerXml;
                }
                else
                {
                    cStat = -1;
                    return "NFeCriaProcNFe: Não foi possível localizar a UF do emitente no arquivo!";
                }
            }
            else
            {
                cStat = -1;
                return "NFeCriaProcNFe: Não foi possível localizar a UF do emitente no arquivo!";
            }
        }

        #endregion funcoes diversas

    }
}
