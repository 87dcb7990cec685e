// Stand-in for the outside library NFSe_Util (not served by any registry): written from its callers.
using System.Security.Cryptography.X509Certificates;
using Comum;

namespace NFSe_Util
{
    /// <summary>
    /// Esqueleto de NFSe_Util.Util: Chamadas NFS-e (lotes RPS, envio, consulta, cancelamento) usadas pelo projeto.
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
        public int PegaNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            bool escolhido = string.IsNullOrWhiteSpace(nomeCertificado);
            X509Certificate2 cert = Certificados.Buscar(nomeCertificado, out msgResultado);
            if (cert == null)
                return 5403;
            nomeCertificado = cert.Subject;
            return escolhido ? 5402 : 5401;
        }
    }
}
