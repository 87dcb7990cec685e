/*
 * Builds a DANFE PDF from an NF-e XML file with NFe_Util_2G.Util.geraPdfDANFE. GerarPdfDANFE trims
 * the inputs and checks the option letters and the file's existence with ValidarGerarPdfDANFE. It
 * then reads the file, adds a footer option when the caller gave none, and calls the library,
 * retrying once with an ANSI read when the first attempt returns cStat 7908. The bool only says
 * whether generation was attempted; cStat and msgResultado carry the library's outcome.
 */
using System;
using Garlerex.Util;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    class GeraPdfDANFE
    {
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Every string argument is trimmed, so none may be null. DPEC and opcoesSaida are not
        /// validated and go to the library as given.
        /// </summary>
        internal bool GerarPdfDANFE(string arquivoXMLPathOrigem, string dadosEmissor, string quadroRecibo,
            string quadroFatura, string quadroISSQN, string DPEC, string separadorItem, string opcoesSaida,
            out int cStat, out string msgResultado)
        {
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            dadosEmissor = dadosEmissor.Trim();
            quadroRecibo = quadroRecibo.Trim();
            quadroFatura = quadroFatura.Trim();
            quadroISSQN = quadroISSQN.Trim();
            opcoesSaida = opcoesSaida.Trim();
            DPEC = DPEC.Trim();
            separadorItem = separadorItem.Trim();

            msgResultado = "";
            cStat = 0;

            if (ValidarGerarPdfDANFE(ref msgResultado, arquivoXMLPathOrigem, quadroRecibo, quadroFatura, quadroISSQN, separadorItem))
                return false;

            // File.ReadAllText decodes as UTF-8 unless a byte-order mark says otherwise; the retry
            // below rereads the same file with the library's LeArquivoANSI.
            string strNotaXML = File.ReadAllText(arquivoXMLPathOrigem);

            // A footer option with the current year is appended only when opcoesSaida has no
            // "[RODAPE" text, so a caller-supplied footer wins.
            if (!opcoesSaida.Contains("[RODAPE"))
                opcoesSaida = opcoesSaida + "[RODAPE=DANFe gerado usando a NFeLibrary - Garlerex Gestao da Informacao - www.garlerex.example - (C) " +
                                    DateTime.Now.Year.ToString() + "- Todos os direitos reservados.]";

            cStat = nfe.geraPdfDANFE(strNotaXML, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC,
                                     separadorItem, opcoesSaida, ref msgResultado);

            // Only cStat 7908 triggers the retry, and only once. The second call's cStat is final
            // and overwrites the cStat that LeArquivoANSI set.
            if (cStat == 7908)
            {
                strNotaXML = nfe.LeArquivoANSI(arquivoXMLPathOrigem, ref cStat, ref msgResultado);
                cStat = nfe.geraPdfDANFE(strNotaXML, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC,
                                         separadorItem, opcoesSaida, ref msgResultado);
            } 

            return true;
        }

        /// <summary>
        /// Letter checks are case-insensitive, so "s" and "S" both pass. The first failed check
        /// sets msgResultado and returns true, and cStat stays 0.
        /// </summary>
        private bool ValidarGerarPdfDANFE(ref string msgResultado, string arquivoXMLPathOrigem, string quadroRecibo, string quadroFatura, string quadroISSQN, string separadorItem)
        {
            if (quadroRecibo.ToUpper() != "S" && quadroRecibo.ToUpper() != "I")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sQuadroRecibo não foi informado ou é inválido. Deve ser informado 'S' ou 'I'.";
                return true;
            }

            if (quadroFatura.ToUpper() != "S" && quadroFatura.ToUpper() != "N")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sQuadroFatura não foi informado ou é inválido. Deve ser informado 'S' ou 'N'.";
                return true;
            }

            if (quadroISSQN.ToUpper() != "S" && quadroISSQN.ToUpper() != "N")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sQuadroISSQN não foi informado ou é inválido. Deve ser informado 'S' ou 'N'.";
                return true;
            }

            if (separadorItem.ToUpper() != "L" && separadorItem.ToUpper() != "T" && separadorItem.ToUpper() != "B" && separadorItem.ToUpper() != "C")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sSeparadorItem não foi informado ou é inválido. Deve ser informado 'L', 'T', 'B' ou 'Z'.";
                return true;
            }

            if (string.IsNullOrEmpty(arquivoXMLPathOrigem) || !File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "NFeGeraDANFe: Arquivo " + arquivoXMLPathOrigem + " não localizado!";
                return true;
            }

            return false;
        }
    }
}
