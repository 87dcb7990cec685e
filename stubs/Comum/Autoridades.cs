// Stand-in for the tax authorities' and city halls' web services (SEFAZ and their virtual
// authorities, GNRE, the municipal NFS-e services): the outside libraries hand each request
// (msgDados) to one of its endpoints, and it answers in process, from the request's content,
// with the reply layout of that service. No network is used.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

namespace Comum
{
    /// <summary>
    /// Núcleo comum dos serviços: números de protocolo e recibo, data e hora, chave de acesso e
    /// leitura do pedido. Cada serviço fica em um arquivo Autoridades.*.cs.
    /// </summary>
    internal static partial class Autoridades
    {
        private static long sequencia = DateTime.Now.Ticks % 1000000;

        /// <summary>
        /// Número de protocolo de 15 dígitos: tipo (1 dígito), UF (2), ano (2) e sequência (10).
        /// </summary>
        public static string Protocolo(string cUF)
        {
            string uf = string.IsNullOrEmpty(cUF) ? "35" : cUF.PadLeft(2, '0').Substring(0, 2);
            return "1" + uf + DateTime.Now.ToString("yy") + Interlocked.Increment(ref sequencia).ToString("0000000000");
        }

        /// <summary>
        /// Número de recibo de lote de 15 dígitos.
        /// </summary>
        public static string Recibo(string cUF)
        {
            return "3" + Protocolo(cUF).Substring(1);
        }

        public static string DataHora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        public static bool ChaveValida(string chave)
        {
            return chave != null && chave.Length == 44 && chave.All(char.IsDigit);
        }

        /// <summary>
        /// Carrega o pedido; um pedido mal formado lança XmlException, como o serviço o recusaria.
        /// </summary>
        public static XmlDocument Ler(string msgDados)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(msgDados);
            return doc;
        }

        /// <summary>
        /// GZip em Base64, como o conteúdo de docZip.
        /// </summary>
        public static string Compactar(string xml)
        {
            using (MemoryStream memoria = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(memoria, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(xml);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(memoria.ToArray());
            }
        }

        /// <summary>
        /// O XML de um docZip (GZip em Base64).
        /// </summary>
        public static string Descompactar(string docZip)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(docZip)), CompressionMode.Decompress))
            using (StreamReader leitor = new StreamReader(gzip, Encoding.UTF8))
                return leitor.ReadToEnd();
        }

        /// <summary>
        /// Conteúdo da primeira tag com o nome informado (sem prefixo), ou "" quando não existe.
        /// </summary>
        public static string Texto(XmlNode no, string tag)
        {
            XmlNode achado = no.SelectSingleNode(".//*[local-name()='" + tag + "']");
            return achado == null ? "" : achado.InnerText;
        }
    }
}
