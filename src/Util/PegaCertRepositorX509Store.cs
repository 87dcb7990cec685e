/*
 * Looks up a certificate in the current user's personal store, keeping only those valid now whose
 * Subject equals or contains the given name. An empty name accepts every valid certificate but
 * succeeds only when exactly one exists, while a non-empty name returns the first match even when
 * several match. Success returns the certificate with cStat 0; otherwise null with cStat -1 and a
 * message.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Garlerex.Util
{
    /// <summary>
    /// Busca de certificado digital no repositório pessoal do usuário (CurrentUser\My)
    /// </summary>
    internal class PegaCertRepositorX509Store
    {
        /// <summary>
        /// Retorna o certificado cujo Subject contém o nome informado, ou o único certificado
        /// válido do repositório quando o nome vier vazio. Retorna null quando não encontrar.
        /// </summary>
        public static X509Certificate2 PegarCertRepositorX509Store(out string msgResultado, out int cStat, string nomeCertificado)
        {
            // Null becomes empty, so null and blank names both select the single-certificate mode.
            nomeCertificado = (nomeCertificado ?? "").Trim();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                X509Certificate2Collection validos = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2Collection encontrados = new X509Certificate2Collection();
                foreach (X509Certificate2 cert in validos)
                {
                    if (nomeCertificado == "" || cert.Subject == nomeCertificado || cert.Subject.Contains(nomeCertificado))
                        encontrados.Add(cert);
                }

                // Example: empty name with two valid certificates gives Count 2, fails here and
                // falls through to the message and -1.
                if (encontrados.Count == 1 || (nomeCertificado != "" && encontrados.Count > 1))
                {
                    msgResultado = "Certificado localizado: " + encontrados[0].Subject;
                    cStat = 0;
                    return encontrados[0];
                }

                msgResultado = nomeCertificado == "" ? "Nenhum certificado informado e o repositório não possui um único certificado válido."
                                                     : "Certificado '" + nomeCertificado + "' não localizado no repositório.";
            }
            catch (Exception e)
            {
                msgResultado = "Erro ao abrir o repositório de certificados: " + e.Message;
            }
            finally
            {
                // Runs on every path, including after an exception from Open.
                store.Close();
            }

            // Reached both when nothing matched and after an exception.
            cStat = -1;
            return null;
        }
    }
}
