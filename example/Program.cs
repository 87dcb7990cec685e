/*
 * Runs the certificate lookup of the NFe, CTe and NFSe classes in turn, each starting from the
 * same name: the first command-line argument, or an empty string when none is given. It prints
 * each status code with its result. For NFe and CTe, the name handed back by the lookup is passed
 * on to the data call, while NFSe only reports its message.
 */
using System;
using CTe_DLL.DLL;
using NFe_DLL.Dll;
using NFSe_DLL.Dll;

namespace Exemplo
{
    /// <summary>
    /// Exemplo de uso: escolhe o certificado do repositório pessoal pelas três classes e mostra seus dados
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string nomeCertificado = args.Length > 0 ? args[0] : "";
            string msg, titular, cnpj, numSerie, emissor, iniValidade, fimValidade;

            NFeDLL nfe = new NFeDLL();
            // Works on a copy because the ref call may replace the name, and each class must start
            // from the same input.
            string nome = nomeCertificado;
            int cStat = nfe.PegarNomeCertificado(ref nome, out msg);
            Console.WriteLine("NFeDLL.PegarNomeCertificado: " + cStat + " " + nome);
            // Uses the name the previous call left in nome, not the original argument.
            cStat = nfe.PegarDadosCertificado(ref nome, out msg, out titular, out cnpj, out numSerie, out emissor, out iniValidade, out fimValidade);
            Console.WriteLine("NFeDLL.PegarDadosCertificado: " + cStat + " titular: " + titular + " CNPJ: " + cnpj + " validade: " + iniValidade + " a " + fimValidade);

            CTeDLL cte = new CTeDLL();
            nome = nomeCertificado;
            cStat = cte.CTePegarNomeCertificado(ref nome, out msg);
            Console.WriteLine("CTeDLL.CTePegarNomeCertificado: " + cStat + " " + nome);
            cStat = cte.CTePegarDadosCertificado(ref nome, out msg, out titular, out cnpj, out numSerie, out emissor, out iniValidade, out fimValidade);
            Console.WriteLine("CTeDLL.CTePegarDadosCertificado: " + cStat + " titular: " + titular + " CNPJ: " + cnpj + " validade: " + iniValidade + " a " + fimValidade);

            NFSeDLL nfse = new NFSeDLL();
            nome = nomeCertificado;
            cStat = nfse.PegarNomeCertificado(ref nome, out msg);
            Console.WriteLine("NFSeDLL.PegarNomeCertificado: " + cStat + " " + msg);
            // Returns 0 whatever status codes came back.
            return 0;
        }
    }
}
