/*
 * Prepares the shared test environment once per process and gives each test a fresh folder. The
 * first call to Pasta runs Preparar, which sets pt-BR as the default culture and imports the test
 * PFX when no matching certificate is found. Every call then returns a new GUID-named folder under
 * the temp directory, so tests never share files.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Garlerex.Tests
{
    /// <summary>
    /// Preparação comum dos testes: cultura pt-BR, certificado de teste no repositório pessoal e
    /// uma pasta de trabalho nova para os arquivos de cada teste.
    /// </summary>
    public static class Ambiente
    {
        public const string Titular = "EMPRESA TESTE LTDA";
        public const string CNPJ = "11222333000181";
        public const string NomeCertificado = "CN=EMPRESA TESTE LTDA:11222333000181";

        /// <summary>
        /// Lazy runs Preparar at most once, even under parallel tests; the bool only forces the
        /// evaluation.
        /// </summary>
        private static readonly Lazy<bool> preparado = new Lazy<bool>(Preparar);

        public static string Dados => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dados");

        /// <summary>
        /// Garante a preparação e devolve uma pasta nova e vazia.
        /// </summary>
        public static string Pasta()
        {
            _ = preparado.Value;
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            string pasta = Path.Combine(Path.GetTempPath(), "garlerex-testes", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        private static bool Preparar()
        {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // FindBySubjectName matches by substring, and validOnly false lets an untrusted test
            // certificate count as present.
            bool presente = store.Certificates.Find(X509FindType.FindBySubjectName, Titular, false).Count > 0;
            store.Close();
            if (!presente)
            {
                string pfx = Path.Combine(Dados, "certificado-teste.pfx");
                Executar("certmgr", "-add -c -p 1234 My \"" + pfx + "\"");
                Executar("certmgr", "-importKey -c -p 1234 My \"" + pfx + "\"");
            }
            return true;
        }

        private static void Executar(string programa, string argumentos)
        {
            using (Process p = Process.Start(new ProcessStartInfo(programa, argumentos) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // before it exits.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
        }
    }
}
