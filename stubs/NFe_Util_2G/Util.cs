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
            bool escolhido = string.IsNullOrWhiteSpace(nome);
            X509Certificate2 cert = Certificados.Buscar(nome, out msg);
            if (cert == null)
                return 5403;
            nome = cert.Subject;
            return escolhido ? 5402 : 5401;
        }

        public int PegaDadosCertificado(ref string nome, ref string msg, ref string titular, ref string CNPJ,
            ref string numSerie, ref string emissor, ref string iniVal, ref string fimVal)
        {
            int cStat = PegaNomeCertificado(ref nome, ref msg);
            if (cStat > 5402)
                return cStat;
            Certificados.Dados(Certificados.Buscar(nome, out msg), ref titular, ref CNPJ, ref numSerie, ref emissor, ref iniVal, ref fimVal);
            return cStat;
        }
    }
}
