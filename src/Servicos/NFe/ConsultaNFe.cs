using System;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    /* Descrição: Classe para fazer a consulta da NF-e na SEFAZ */
    internal class ConsultaNFe
    {
        /// <summary>
        /// One helper instance per object; every NF-e query goes through it.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns false only on validation or certificate failure; service errors come back with a
        /// true result and a cStat.
        /// </summary>
        internal bool ConsultarNFe(string siglaWS, int tipoAmbiente, string nomeCertificado,
            string versao, out Int32 cStat, out string msgDados, out string msgRetWS, out string msgResultado, string chaveNFe, string proxy, string usuario, string senha)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            chaveNFe = chaveNFe.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;

            if (ValidarConsultarNFe(ref msgResultado, siglaWS, versao, tipoAmbiente, chaveNFe))
            {
                return false;
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402 /*Foi mudado para não obrigar o selecionar do certificado, a menos que tenham mais do que 1 certificado vencido para selecionar*/)
                {
                    return false;
                }
            }

            cStat = nfe.ConsultaNF2G(siglaWS, tipoAmbiente, nomeCertificado, versao,
                ref msgDados, ref msgRetWS, ref msgResultado, chaveNFe, proxy, usuario, senha);
            // Code 5203 from a two-letter endpoint triggers a second try with "3" appended, e.g.
            // "MG" becomes "MG3".
            if (cStat == 5203 && siglaWS.Length == 2)
            {
                //Atualmente temos mudado o endereço de muitos WS, por esse motivo tivemos de incluir um numero a mais no mesmo, chegando a ter de testar 2 endereços
                //cStat = tratamento do erro 5203: url do web-service informado não é válido
                //Armazenamos o retorno atual, pois antes de tentar o outro WS, caso tenha sucesso com ele, somente substituimos o outputs
                string msgDadosTMP = msgDados;
                string msgRetWSTMP = msgRetWS;
                string msgResultadoTMP = msgResultado;
                cStat = nfe.ConsultaNF2G(siglaWS + "3", tipoAmbiente, nomeCertificado, versao,
                  ref msgDados, ref msgRetWS, ref msgResultado, chaveNFe, proxy, usuario, senha);//Terminação 3;
                // Any code of 5000 or above on the retry restores the first attempt's outputs and
                // code 5203.
                if (cStat >= 5000)//Deu erro no 2Grau
                {
                    //Mantemos o retorno anterior, isso deixa o retorno mais explicativo, caso esteja utilizando o 1º site, pois no outro estaria fora do ar
                    cStat = 5203;
                    msgDados = msgDadosTMP;
                    msgRetWS = msgRetWSTMP;
                    msgResultado = msgResultadoTMP;
                    //Caso contrário, se deu certo no outro site, então retorno começar os outputs com o retorno do html do site que funcionou
                }
            }

            return true;
        }

        private bool ValidarConsultarNFe(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string chaveNFe)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultar: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultar: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeConsultar: o código de tipo de ambiente não é válida.";
                return true;
            }
            // An access key must be exactly 44 characters; its content is not checked.
            if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeConsultar: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            return false;
        }

    }
}
