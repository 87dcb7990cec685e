/*
 * Queries a taxpayer's registration through the NFe_Util_2G helper. ConsultarCadastro trims every
 * text input and clears the outputs. It then hands the document to ValidarConsultarCadastro, which
 * both checks the inputs and rewrites the document into the form that is sent on. When no
 * certificate name is given, the helper picks one, and the query itself runs through
 * ConsultaCad2G. A false return means the call never reached the service; true only means it was
 * attempted, so callers read cStat and the messages for the outcome.
 */
using System;
using Garlerex.Util;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    /* Descrição: Classe para fazer a consulta do cadastro do contribuinte Sefaz */
    internal class ConsultaCadastro
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Trimming happens before validation, so whitespace-only values count as empty; a null
        /// string argument throws on Trim instead of being reported.
        /// </summary>
        internal bool ConsultarCadastro(string siglaWS, int tipoAmbiente, Int32 tipoDocumento, string documento, string nomeCertificado, string versao, out Int32 cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            siglaWS = siglaWS.Trim();
            documento = documento.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;

            // The validator returns true when it finds a problem. The document goes by ref, so the
            // normalized value is what gets sent.
            if (ValidarConsultarCadastro(ref msgResultado, siglaWS, versao, tipoAmbiente, tipoDocumento, ref documento))
            {
                return false;
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // cStat takes the helper's code; values up to 5402 let the query go on with
                // whatever name was filled in.
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402 /*Foi mudado para não obrigar o selecionar do certificado, a menos que tenham mais do que 1 certificado vencido para selecionar*/)
                {
                    return false;
                }
            }

            // The document type goes out as its decimal text, e.g. 1 becomes "1".
            var tipoDoc = tipoDocumento.ToString();
            // The service's status code replaces cStat, and the method returns true whatever that
            // code is.
            cStat = nfe.ConsultaCad2G(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, tipoDoc, documento, proxy, usuario, senha);

            return true;
        }

        private bool ValidarConsultarCadastro(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, Int32 tipoDocumento, ref string documento)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultaCadastro: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultaCadastro: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeConsultaCadastro: o código de tipo de ambiente não é válida.";
                return true;
            }
            if (string.IsNullOrEmpty(documento))
            {
                msgResultado = "NFeConsultaCadastro: o número do documento não foi informado.";
                return true;
            }
            // Values above 2 are rejected; 0 and the pair 1 or 2 get different handling below.
            if (tipoDocumento > 2)
            {
                msgResultado = "NFeConsultaCadastro: o tipo do documento não é válida.";
                return true;
            }
            //Tratando o documento para enviar no padrão exigido pela Sefaz.
            if (tipoDocumento == 0) //Não definido ou outros
            {
                documento = documento.RetornaApenasNumeros();
                // For type 0 the cleaned text is capped at 14 characters, e.g. a 16-character
                // result keeps only its first 14.
                if (documento.Length > 14)
                {
                    documento = documento.Substring(0, 14);
                }
            }
            else if (tipoDocumento == 1 || tipoDocumento == 2) // CNPJ OU CPF
            {
                documento = documento.TratarCNPJCPF();
                // An empty result from TratarCNPJCPF is taken to mean the CNPJ/CPF is not valid.
                if (documento == "")
                {
                    msgResultado = "NFeConsultaCadastro: CNPJ/CPF informádo não é válido.";
                    return true;
                }
            }

            return false;
        }

    }
}
