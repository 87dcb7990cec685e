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
            bool escolhido = string.IsNullOrWhiteSpace(nomeCertificado);
            X509Certificate2 cert = Certificados.Buscar(nomeCertificado, out msg);
            if (cert == null)
                return 2;
            nomeCertificado = cert.Subject;
            return escolhido ? 1 : 0;
        }

        public int PegaDadosCertificado(ref string nome, ref string msg, ref string titular, ref string CNPJ,
            ref string nroSerie, ref string emissor, ref string dtInicioValidade, ref string dtFimValidade)
        {
            int cStat = PegaNomeCertificado(ref nome, ref msg);
            if (cStat > 1)
                return cStat;
            Certificados.Dados(Certificados.Buscar(nome, out msg), ref titular, ref CNPJ, ref nroSerie, ref emissor, ref dtInicioValidade, ref dtFimValidade);
            return cStat;
        }
    }
}
