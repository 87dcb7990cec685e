// Stand-in shared by the outside libraries NFe_Util_2G, CTe_Util and NFSe_Util: XML-DSig signing
// and checking (enveloped, C14N, RSA-SHA1, X509 data in KeyInfo), written from their callers.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Comum
{
    /// <summary>
    /// Assinatura digital XML com o certificado do repositório.
    /// </summary>
    internal static class AssinaturaXml
    {
        /// <summary>
        /// Assina cada elemento "tag" do XML, referenciando o seu atributo de Id, e põe a Signature
        /// no elemento pai, logo após o elemento assinado. Com tag vazia assina o documento inteiro.
        /// </summary>
        public static string Assinar(string xml, string tag, string atributoId, X509Certificate2 cert)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.LoadXml(xml);

            if (string.IsNullOrEmpty(tag))
            {
                doc.DocumentElement.AppendChild(doc.ImportNode(Assinatura(doc, "", cert), true));
                return doc.OuterXml;
            }

            XmlNodeList elementos = doc.GetElementsByTagName(tag);
            if (elementos.Count == 0)
                throw new ArgumentException("A tag '" + tag + "' não foi encontrada no XML.");

            foreach (XmlElement elemento in elementos.Cast<XmlElement>().ToList())
            {
                string id = elemento.GetAttribute(string.IsNullOrEmpty(atributoId) ? "Id" : atributoId);
                XmlElement assinatura = Assinatura(doc, id == "" ? "" : "#" + id, cert);
                elemento.ParentNode.InsertAfter(doc.ImportNode(assinatura, true), elemento);
            }
            return doc.OuterXml;
        }

        private static XmlElement Assinatura(XmlDocument doc, string uri, X509Certificate2 cert)
        {
            SignedXml signedXml = new SignedXml(doc);
            signedXml.SigningKey = cert.PrivateKey;
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;

            Reference reference = new Reference(uri);
            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);

            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(cert));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();
            return signedXml.GetXml();
        }

        /// <summary>
        /// Confere cada Signature do XML. Retorna o certificado do assinante, ou null com a mensagem.
        /// </summary>
        public static X509Certificate2 Conferir(string xml, out string msg)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.LoadXml(xml);

            XmlNodeList assinaturas = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (assinaturas.Count == 0)
            {
                msg = "O XML não possui assinatura digital.";
                return null;
            }

            X509Certificate2 cert = null;
            foreach (XmlElement assinatura in assinaturas)
            {
                SignedXml signedXml = new SignedXml(doc);
                signedXml.LoadXml(assinatura);
                foreach (KeyInfoClause clausula in signedXml.KeyInfo)
                {
                    if (clausula is KeyInfoX509Data dados && dados.Certificates.Count > 0)
                        cert = (X509Certificate2)dados.Certificates[0];
                }
                if (cert == null || !signedXml.CheckSignature(cert, true))
                {
                    msg = "Assinatura digital inválida: o conteúdo assinado foi alterado ou a assinatura não confere.";
                    return null;
                }
            }

            msg = "Assinatura digital válida.";
            return cert;
        }
    }
}
