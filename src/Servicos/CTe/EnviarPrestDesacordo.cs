/*
 * Sends a PrestDesacordo event for a CT-e key, with the tomador CNPJ and an observation, and
 * returns the event XML. EnviarPrestDesacordoCTe trims its inputs, passes the CNPJ through
 * RetornaApenasNumeros, checks the licence and resolves the certificate. It then validates its
 * parameters and calls EnviaPrestDesacordo. The XML is saved and returned only for cStat 135;
 * every other exit returns an empty string.
 */
using System;
using CTe_Util;

namespace Garlerex.Servicos.CTe
{
    internal class EnviarPrestDesacordo
    {
        CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Returns the event XML only when cStat is 135. An empty string signals any failure, with
        /// the reason in msgResultado.
        /// </summary>
        internal string EnviarPrestDesacordoCTe(string siglaWS, int ambiente, string nomeCertificado, string versao,
                                 string arquivoDestino, out string msgDadosXml, out string msgRetWSXml,
                                 out int cStat, out string msgResultado, string chaveCTe, string CNPJTomador,
                                 string xObs, string dhEvento, out string nProtocolo, out string retDhProtocolo, 
                                 string proxy,string usuario,string senha,string licencaDLL)
        {
            msgResultado = "";
            msgDadosXml = ""; msgRetWSXml = "";
            cStat = 0; nProtocolo = ""; retDhProtocolo = "";

            arquivoDestino = arquivoDestino.Trim();
            licencaDLL = licencaDLL.Trim();
            siglaWS = siglaWS.Trim();
            chaveCTe = chaveCTe.Trim();
            xObs = xObs.Trim();
            dhEvento = dhEvento.Trim();
            versao = versao.Trim();
            // The CNPJ is cleaned here, before both the licence check and ValidaParametros use it.
            CNPJTomador = Garlerex.Util.TrataDados.RetornaApenasNumeros(CNPJTomador);

            ////------------------------------------------------------
            //// Validando licenca
            ////------------------------------------------------------
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDLL, ambiente, Garlerex.Util.ValidaLicenca.Produto.CTeLibrary,
                                                      out msgResultado, out cStat,
                                                      CNPJTomador == "05164989000192" || CNPJTomador == "02449691000130" || CNPJTomador == "07728545000168",
                                                   CNPJTomador))
            {
                // The licence check runs before parameter validation, so licence errors are
                // reported ahead of bad arguments. The bool argument is true only for three fixed
                // CNPJ values.
                msgResultado = "CTeEnviarPrestDesacordo " + msgResultado;
                return "";
            }

            if (string.IsNullOrEmpty(nomeCertificado))
                if (cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 1)
                    return "";


            //-----------------------------------
            // Validando parâmetros obrigatórios
            //-----------------------------------
            if (ValidaParametros(arquivoDestino, ambiente, chaveCTe, CNPJTomador, xObs, ref msgResultado, siglaWS, versao, "CTeEnviarPrestDesacordo"))
                return "";

            // cStat and msgResultado come from this service call, and only 135 counts as success
            // below.
            string retornoXML = cte.EnviaPrestDesacordo(siglaWS, ambiente, nomeCertificado, versao, ref msgDadosXml, ref msgRetWSXml, ref cStat, ref msgResultado, chaveCTe, CNPJTomador, xObs, dhEvento, ref nProtocolo, ref retDhProtocolo, proxy, usuario, senha, licencaDLL);

            //-----------------------------------
            // Salvando arquivo XML
            //-----------------------------------
            if (cStat == 135)
            {
                string msgErrSaveFile;
                // A failed save does not turn success into failure: its message is appended after
                // a '|' and the XML is still returned.
                if (!Garlerex.Util.ManipulaArquivos.GravarArquivo(out msgErrSaveFile, retornoXML, arquivoDestino))
                    msgResultado = string.Join("|", msgResultado.Trim(), msgErrSaveFile.Trim());
            }
            else
                return "";

            return retornoXML;
        }

        /// <summary>
        /// Returns true at the first failed check, setting msgResultado to NOME_FUNCAO, a colon and
        /// the reason.
        /// </summary>
        private bool ValidaParametros(string arquivoDestino, int ambiente, string chaveCTe, string CNPJTomador, string xObs,
                                   ref string msgResultado, string siglaWS, string versao, string NOME_FUNCAO)
        {
            if (string.IsNullOrEmpty(arquivoDestino))
            {
                msgResultado = NOME_FUNCAO + ": local onde o arquivo XML será salvo não foi informado.";
                return true;
            }
                //----------------------------------------------------------------------------
            // O objetivo desse IF é apenas verificar se o diretório existe!... 
            //    Irá funcionar bem em caminhos locais, mapeados ou UNC (\\servidor\pasta)
            //----------------------------------------------------------------------------
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoDestino)))
            {
                msgResultado = NOME_FUNCAO + ": o diretório '" + System.IO.Path.GetDirectoryName(arquivoDestino) + "' informado não foi localizado.";
                return true;
            }

            // Only 1 or 2 passes; 0 or 3 is rejected with the value echoed in the message.
            if (ambiente < 1 || ambiente > 2)
            {
                msgResultado = NOME_FUNCAO + ": a informação do parâmetro 'iTpAmbiente' (" + ambiente.ToString() + ") não é válida! Deve ser informado o código 1 para ambiente de produção ou 2 para ambiente de homologação";
                return true;
            }

            // The key must be exactly 44 characters after trimming; 43 or 45 fails.
            if (chaveCTe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + ": a chave de CT-e informada no parâmetro 'sChaveCte' (" + chaveCTe + ") não é válida!";
                return true;
            }

            // The CNPJ must be exactly 14 characters after cleaning.
            if (CNPJTomador.Length != 14)
            {
                msgResultado = NOME_FUNCAO + ": o CNPJ do tomado, informado no parâmetro 'sCNPJ' (" + CNPJTomador + ") não é válida!";
                return true;
            }

            // The trimmed observation must be 15 to 255 characters inclusive: 14 fails and 255
            // passes.
            if (xObs.Length < 15 || xObs.Length > 255)
            {
                msgResultado = NOME_FUNCAO + ": a informação do parâmetro 'sxObservação' (" + xObs + ") não é válida! Deve ter entre 15 e 255 caracteres.";
                return true;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + ": a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + ": parâmetro 'versão' é obrigatório.";
                return true;
            }

            return false;
        }
    }
}
