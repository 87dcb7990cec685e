// Stand-in shared by the outside libraries NFe_Util_2G, CTe_Util and NFSe_Util: certificate lookup
// in the current user's personal store (CurrentUser\My), written from their callers.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Comum
{
    /// <summary>
    /// Busca de certificados no repositório pessoal do usuário e leitura dos seus dados.
    /// </summary>
    internal static class Certificados
    {
        /// <summary>
        /// Retorna o certificado válido cujo Subject é o nome informado ou o contém; com nome vazio,
        /// o único certificado válido do repositório. Retorna null, com a mensagem, quando não há.
        /// </summary>
        public static X509Certificate2 Buscar(string nome, out string msg)
        {
            nome = (nome ?? "").Trim();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection validos = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2 achado = null;
                int qtde = 0;
                foreach (X509Certificate2 cert in validos)
                {
                    if (nome == "" || cert.Subject == nome || cert.Subject.Contains(nome))
                    {
                        if (achado == null || cert.Subject == nome)
                            achado = cert;
                        qtde++;
                    }
                }

                if (achado != null && (nome != "" || qtde == 1))
                {
                    msg = "Certificado selecionado: " + achado.Subject + ", válido até " + achado.NotAfter.ToString("dd/MM/yyyy") + ".";
                    return achado;
                }

                msg = nome == "" ? "Nenhum certificado informado e o repositório não possui um único certificado válido (" + qtde + " encontrados)."
                                 : "Certificado '" + nome + "' não encontrado no repositório pessoal.";
                return null;
            }
            catch (Exception e)
            {
                msg = "Falha ao abrir o repositório de certificados: " + e.Message;
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Titular e CNPJ/CPF do certificado ICP-Brasil, cujo CN tem a forma "NOME:DOCUMENTO".
        /// </summary>
        public static void Titular(X509Certificate2 cert, out string titular, out string documento)
        {
            string cn = cert.GetNameInfo(X509NameType.SimpleName, false) ?? "";
            int i = cn.LastIndexOf(':');
            titular = i < 0 ? cn : cn.Substring(0, i);
            documento = i < 0 ? "" : cn.Substring(i + 1);
        }

        /// <summary>
        /// Preenche os dados do certificado como os chamadores os leem.
        /// </summary>
        public static void Dados(X509Certificate2 cert, ref string titular, ref string CNPJ, ref string numSerie,
            ref string emissor, ref string iniVal, ref string fimVal)
        {
            Titular(cert, out titular, out CNPJ);
            numSerie = cert.SerialNumber;
            emissor = cert.Issuer;
            iniVal = cert.NotBefore.ToString("dd/MM/yyyy HH:mm:ss");
            fimVal = cert.NotAfter.ToString("dd/MM/yyyy HH:mm:ss");
        }
    }
}
