namespace Garlerex.Util
{
    /// <summary>
    /// Acesso em Garlerex.Util à gravação de arquivos de Util.ManipulaArquivo
    /// </summary>
    internal static class ManipulaArquivos
    {
        /// <summary>
        /// Grava o texto no arquivo, substituindo o existente (ver Util.ManipulaArquivo.gravarArquivo)
        /// </summary>
        public static bool GravarArquivo(out string msgRetorno, string texto, string path)
        {
            return global::Util.ManipulaArquivo.gravarArquivo(out msgRetorno, texto, path);
        }
    }
}
