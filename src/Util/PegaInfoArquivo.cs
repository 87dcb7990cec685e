/*
 * Reads a file's version resource, creation time and last-write time as strings, reporting a
 * missing file through false and msgResultado.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Garlerex.Util
{
    /// <summary>
    /// Informações de um arquivo: versão, data de criação e data da última alteração
    /// </summary>
    internal class PegaInfoArquivo
    {
        public bool PegarInfoArquivo(ref string nomeArq, out string versaoArq, out string dataArquivo, out string dtUltAlteracao, out string msgResultado)
        {
            // The outs are set first because the early return must also assign them.
            versaoArq = "";
            dataArquivo = "";
            dtUltAlteracao = "";
            // The trimmed name is written back to the caller, even on failure.
            nomeArq = nomeArq.Trim();

            if (!File.Exists(nomeArq))
            {
                msgResultado = "PegarInfoArquivo: arquivo '" + nomeArq + "' não localizado!";
                return false;
            }

            // FileVersion is null when there is no version resource, hence the fallback.
            versaoArq = FileVersionInfo.GetVersionInfo(nomeArq).FileVersion ?? "";
            dataArquivo = File.GetCreationTime(nomeArq).ToString("dd/MM/yyyy HH:mm:ss");
            dtUltAlteracao = File.GetLastWriteTime(nomeArq).ToString("dd/MM/yyyy HH:mm:ss");
            msgResultado = "Informações do arquivo obtidas com sucesso.";
            return true;
        }
    }
}
