/*
 * Checks the signature of an XML given either as text or as a path ending in .xml, reading the
 * file first in the second case. The certificate details found by the NFe utility are returned
 * through the out parameters. False means the input was rejected with cStat -4; true means the
 * check ran, with the utility's status in cStat.
 */
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFe
{
    class ValidaAssinatura
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
        internal bool ValidarAssinatura(string XML, out string msgResultado, out string titular, out string CNPJ,
                out string nroSerie, out string emissor, out string inicioValidade, out string fimValidade, out int cStat)
        {
            XML = XML.Trim();

            msgResultado = "";
            titular = "";
            CNPJ = "";
            nroSerie = "";
            emissor = "";
            inicioValidade = "";
            fimValidade = "";
            cStat = 0;

            // The input check returns true when the input is unusable, after setting cStat to -4.
            if (ValidarValidarAssinatura(ref msgResultado, XML, out cStat))
                return false;

            // The suffix test ignores case, so 'NOTA.Xml' is treated as a path, while XML text
            // normally ends in '>'.
            if (XML.ToUpper().EndsWith(".XML"))
                XML = System.IO.File.ReadAllText(XML);
             
            cStat = nfe.ValidaAssinatura(XML, ref msgResultado, ref titular, ref CNPJ, ref nroSerie,
                                         ref emissor, ref inicioValidade, ref fimValidade);


            return true;
        }

        /// <summary>
        /// An empty input is rejected first. A missing file is rejected only when the input looks
        /// like a path.
        /// </summary>
        private bool ValidarValidarAssinatura(ref string msgResultado, string XML, out int cStat)
        {
            if (string.IsNullOrEmpty(XML))
            {
                msgResultado = "NFeValidaAssinatura: o parâmetro sXML não foi informado!";
                cStat = -4;
                return true;
            }

            // Text that does not end in .xml is taken as XML content and not checked here.
            if (XML.ToUpper().EndsWith(".XML") && !System.IO.File.Exists(XML))
            {
                msgResultado = "NFeValidaAssinatura: o caminho '" + XML + "' informado não foi localizado. " +
                               "Verifique se o caminho é válido!";
                cStat = -4;
                return true;
            }


            cStat = 0;
            return false;
        }
    }
}
