using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Envia NFe EPEC
    /// </summary>
    internal class EnviaEPEC
    {
        /// <summary>
        /// Envia o EPEC para a Secretaria de Fazenda
        /// </summary>
        /// <param name="siglaWS">Sigla do WS (ex: SP, SVRS, SCAN, SVAN, MG, etc )</param>
        /// <param name="tipoAmbiente">Código do tipo de ambiente do WS (1-Procução ou 2-Homologção)</param>
        /// <param name="nomeCertificado">Nome do Certificado do Emitente</param>
        /// <param name="versao">Versão do Layout</param>
        /// <param name="pathCompletoXMLOrigem">Caminho Completo do XML Original</param>
        /// <param name="pathCompletoXMLDestino">Caminho Completo do XML Retorno</param>
        /// <param name="dhEvento">DataHora da geração do evento [AAAA-MM-DDTHH:MM:SSTZD]</param>
        /// <param name="msgDados">Mensagem de Envio</param>
        /// <param name="msgRetWS">Mensagem de Retorno do WS</param>
        /// <param name="XMLEPEC">XML do Evento EPEC Retornado</param>
        /// <param name="cStat">Código de Retorno</param>
        /// <param name="msgResultado">Mensagem de Retorno</param>
        /// <param name="nProtocoloEPEC">Número do Protocolo do EPEC</param>
        /// <param name="dhProtocoloEPEC">DataHora do Protocolo do EPEC [AAAA-MM-DDTHH:MM:SSTZD]</param>
        /// <param name="listaChaveNFePendentes">Caso de rejeição 638 (Evento Registrado e não vinculado a NF-e)</param>
        /// <param name="msgRetGravacao">Mensagem de Retorno caso tenha gravado o XML</param>
        /// <param name="statusGravacao">Status da Gravação do Arquivo</param>
        /// <param name="proxy">Servidor Proxy</param>
        /// <param name="usuario">Usuário do Proxy</param>
        /// <param name="senha">Senha do Proxy</param>
        /// <param name="licenca">Licença do Contribuinte</param>
        /// <returns>TRUE -> Não houve erros</returns>
        internal bool EnviarEPEC(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, string pathCompletoXMLOrigem, string pathCompletoXMLDestino, string dhEvento, out string msgDados, out string msgRetWS, out string XMLEPEC, out int cStat, out string msgResultado, out string nProtocoloEPEC, out string dhProtocoloEPEC, out string listaChaveNFePendentes, out string msgRetGravacao, out int statusGravacao, string proxy, string usuario, string senha, string licenca)
        {
            // Trims every string input, so a null argument throws here. All out values are set
            // below before any early return.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            pathCompletoXMLOrigem = pathCompletoXMLOrigem.Trim();
            pathCompletoXMLDestino = pathCompletoXMLDestino.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nProtocoloEPEC = "";
            dhProtocoloEPEC = "";
            listaChaveNFePendentes = "";
            msgRetGravacao = "";
            statusGravacao = 0;
            XMLEPEC = "";

            //VERIFICANDO OS PARAMETROS
            if (ValidarEnviarEPEC(ref msgResultado, siglaWS, versao, tipoAmbiente, pathCompletoXMLDestino, pathCompletoXMLOrigem, out cStat, "NFeEnviaEPEC:")) return false;

            //RECUPERANDO O NOME DO CERTIFICADO
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // The lookup code is replaced with -9 when it signals failure. msgResultado keeps
                // the lookup's own message.
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                {
                    cStat = -9;
                    return false;
                }
            }

            //RECUPERAR O CNPJ OU CPF DO EMITENTE DO XML
            string docXML;
            // On a read failure the method returns false with cStat still at the validator's 0.
            if (!global::Util.ManipulaArquivo.LerArquivo(ref msgResultado, pathCompletoXMLOrigem, out docXML)) return false;
            // The value taken is the emitter's CNPJ, or the emitter's CPF when there is no CNPJ,
            // not an invoice key.
            string chaveNFe = Garlerex.Util.ManipulaXML.BuscaConteudoTag(docXML, "CNPJ", "emit");
            if (string.IsNullOrEmpty(chaveNFe)) chaveNFe = Garlerex.Util.ManipulaXML.BuscaConteudoTag(docXML, "CPF", "emit");

            //VERIFICANDO A LICENÇA
            string _licenca = licenca;
            int _tipoAmbiente = tipoAmbiente;
            const Util.ValidaLicenca.Produto _tipoVersao = Util.ValidaLicenca.Produto.ACBr2;
            // Mode 1 is used only for the three listed emitter documents. Every other emitter uses
            // mode 0.
            int _modoLicenca = ((chaveNFe == "05164989000192" || chaveNFe == "02449691000130" || chaveNFe == "07728545000168") ? 1 : 0);

            // On a licence failure the validator's cStat is kept and its message gets the function
            // prefix.
            if (!ValidaLicenca.ValidarLicenca(_licenca, _tipoAmbiente, _tipoVersao, out msgResultado, out cStat, _modoLicenca == 1, chaveNFe))
            {
                msgResultado = "NFeEnviaEPEC: " + msgResultado;
                return false;
            }

            //VERIFICAR O ENVIO DO ARQUIVO
            XMLEPEC = nfe.EnviaEPEC(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, docXML, dhEvento, ref nProtocoloEPEC, ref dhProtocoloEPEC, ref listaChaveNFePendentes, proxy, usuario, senha, licenca);

            // Only code 136 writes the destination file. A write failure sets statusGravacao to
            // -10, and the method still returns true.
            if (cStat == 136)
            {
                //SE RECEBEU O PROTOCOLO O XML DEVE SER GERADO
                if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, XMLEPEC, pathCompletoXMLDestino))
                {
                    statusGravacao = -10;
                }
            }

            return true;
        }




        private bool ValidarEnviarEPEC(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string pathCompletoXMLDestino, string pathCompletoXMLOrigem, out int cStat, string NOME_FUNCAO)
        {
            // Missing sigla and missing version leave cStat at 0. The later checks use -1 to -4.
            cStat = 0;
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                cStat = -1;
                return true;
            }
            // Only the source file's directory is checked here. The file is read later.
            if (string.IsNullOrEmpty(pathCompletoXMLOrigem) || !Directory.Exists(Path.GetDirectoryName(pathCompletoXMLOrigem)))
            {
                msgResultado = NOME_FUNCAO + " local informado no parâmetro sCaminhoXMLEPEC não é válido ou não foi informado.";
                cStat = -2;
                return true;
            }
            if (string.IsNullOrEmpty(pathCompletoXMLDestino))
            {
                msgResultado = NOME_FUNCAO + " não foi informado o caminho do arquivo de retorno.";
                cStat = -3;
                return true;
            }
            if (!Directory.Exists(Path.GetDirectoryName(pathCompletoXMLDestino)))
            {
                msgResultado = NOME_FUNCAO + " não foi possível criar o arquivo '" + pathCompletoXMLDestino + "'. Verifique se o caminho é válido!";
                cStat = -4;
                return true;
            }

            return false;
        }

        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
    }
}
