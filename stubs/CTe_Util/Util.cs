// Stand-in for the outside library CTe_Util (not served by any registry): written from its callers.
using System.Security.Cryptography.X509Certificates;
using Comum;

namespace CTe_Util
{
    /// <summary>
    /// Esqueleto de CTe_Util.Util: Chamadas CT-e, CT-e OS, GTV-e, eventos e DACTE usadas pelo projeto.
    /// </summary>
    public partial class Util
    {
        public Util()
        {
        }

        /// <summary>
        /// 0: certificado informado encontrado; 1: nome vazio e escolhido o único certificado válido
        /// do repositório (o nome passa a ser o Subject); 2: não encontrado.
        /// </summary>
        public int PegaNomeCertificado(ref string nomeCertificado, ref string msg)
        {
            return EscolherCertificado(ref nomeCertificado, ref msg, out _);
        }

        public int PegaDadosCertificado(ref string nome, ref string msg, ref string titular, ref string CNPJ,
            ref string nroSerie, ref string emissor, ref string dtInicioValidade, ref string dtFimValidade)
        {
            int cStat = EscolherCertificado(ref nome, ref msg, out X509Certificate2 cert);
            if (cert != null)
                Certificados.Dados(cert, ref titular, ref CNPJ, ref nroSerie, ref emissor, ref dtInicioValidade, ref dtFimValidade);
            return cStat;
        }

        /// <summary>
        /// Escolhe o certificado (ver PegaNomeCertificado) e o devolve, ou null quando não há.
        /// </summary>
        private static int EscolherCertificado(ref string nomeCertificado, ref string msg, out X509Certificate2 cert)
        {
            bool escolhido = string.IsNullOrWhiteSpace(nomeCertificado);
            cert = Certificados.Buscar(nomeCertificado, out msg);
            if (cert == null)
                return 2;
            nomeCertificado = cert.Subject;
            return escolhido ? 1 : 0;
        }
    }
}
