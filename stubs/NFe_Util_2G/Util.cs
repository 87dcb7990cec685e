// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
using System.Security.Cryptography.X509Certificates;
using Comum;

namespace NFe_Util_2G
{
    /// <summary>
    /// Esqueleto de NFe_Util_2G.Util: Chamadas NF-e/NFC-e, eventos, GNRE, DANFE e e-mail usadas pelo projeto.
    /// </summary>
    public partial class Util
    {
        public Util()
        {
        }

        /// <summary>
        /// 5401: certificado informado encontrado; 5402: nome vazio e escolhido o único certificado
        /// válido do repositório (o nome passa a ser o Subject); 5403: não encontrado.
        /// </summary>
        public int PegaNomeCertificado(ref string nome, ref string msg)
        {
            return EscolherCertificado(ref nome, ref msg, out _);
        }

        public int PegaDadosCertificado(ref string nome, ref string msg, ref string titular, ref string CNPJ,
            ref string numSerie, ref string emissor, ref string iniVal, ref string fimVal)
        {
            int cStat = EscolherCertificado(ref nome, ref msg, out X509Certificate2 cert);
            if (cert != null)
                Certificados.Dados(cert, ref titular, ref CNPJ, ref numSerie, ref emissor, ref iniVal, ref fimVal);
            return cStat;
        }

        /// <summary>
        /// Escolhe o certificado (ver PegaNomeCertificado) e o devolve, ou null quando não há.
        /// </summary>
        private static int EscolherCertificado(ref string nome, ref string msg, out X509Certificate2 cert)
        {
            bool escolhido = string.IsNullOrWhiteSpace(nome);
            cert = Certificados.Buscar(nome, out msg);
            if (cert == null)
                return 5403;
            nome = cert.Subject;
            return escolhido ? 5402 : 5401;
        }
    }
}
