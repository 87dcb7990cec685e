// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Comum;

namespace NFe_Util_2G
{
    public partial class Util
    {
        /// <summary>
        /// Documentos conferidos por ValidaXML, na ordem de tipoXML (1 a 5).
        /// </summary>
        private static readonly string[] documentosNFe = { "NFe", "enviNFe", "envEvento", "inutNFe", "nfeProc" };

        /// <summary>
        /// Assina cada elemento "tag" pelo seu atributo Id. 5300: assinado; 5403: certificado não
        /// encontrado; 5301: falha ao assinar (XML mal formado, tag ausente).
        /// </summary>
        public string Assinar(string xml, string tag, string cert, ref int cStat, ref string msg)
        {
            X509Certificate2 certificado = Certificados.Buscar(cert, out msg);
            if (certificado == null)
            {
                cStat = 5403;
                return "";
            }

            try
            {
                string assinado = AssinaturaXml.Assinar(xml, tag, "Id", certificado);
                cStat = 5300;
                msg = "XML assinado com sucesso.";
                return assinado;
            }
            catch (Exception e)
            {
                cStat = 5301;
                msg = "Falha ao assinar o XML: " + e.Message;
                return "";
            }
        }

        /// <summary>
        /// Assina o infNFe da NFC-e e acrescenta o grupo infNFeSupl com o QR Code versão 2
        /// (chave|2|tpAmb|idToken|SHA-1 em hexadecimal dos parâmetros seguidos do CSC). Devolve em
        /// urlNFCe a URL do QR Code e em lote o enviNFe com a NFC-e assinada e o indSinc.
        /// </summary>
        public string AssinarNFCe400(string xml, string cert, string idToken, string CSC, string versaoQRCode,
            string URLConsulta, string urlChave, string indSinc, ref int cStat, ref string msg, ref string lote,
            ref string urlNFCe)
        {
            string assinado = Assinar(xml, "infNFe", cert, ref cStat, ref msg);
            if (cStat != 5300)
                return "";

            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.LoadXml(assinado);
            XmlElement infNFe = (XmlElement)doc.GetElementsByTagName("infNFe")[0];
            string ns = infNFe.NamespaceURI;

            string parametros = infNFe.GetAttribute("Id").Replace("NFe", "") + "|2|" + Autoridades.Texto(infNFe, "tpAmb") + "|" + idToken.TrimStart('0');
            string hash = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(parametros + CSC))).Replace("-", "");
            urlNFCe = URLConsulta + "?p=" + parametros + "|" + hash;

            XmlElement supl = doc.CreateElement("infNFeSupl", ns);
            supl.AppendChild(doc.CreateElement("qrCode", ns)).InnerText = urlNFCe;
            supl.AppendChild(doc.CreateElement("urlChave", ns)).InnerText = urlChave;
            infNFe.ParentNode.InsertAfter(supl, infNFe);

            lote = "<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><idLote>" + Autoridades.Texto(infNFe, "nNF") +
                   "</idLote><indSinc>" + indSinc + "</indSinc>" + infNFe.ParentNode.OuterXml + "</enviNFe>";
            msg = "NFC-e assinada e QR Code gerado com sucesso.";
            return doc.OuterXml;
        }

        /// <summary>
        /// Confere as assinaturas do XML e devolve os dados do certificado do assinante.
        /// 5600: assinatura válida; 5601: inválida ou ausente; 5602: XML que não pôde ser conferido.
        /// </summary>
        public int ValidaAssinatura(string xmlText, ref string msg, ref string titular, ref string CNPJ,
            ref string nroSerie, ref string emissor, ref string iniVal, ref string fimVal)
        {
            X509Certificate2 cert;
            try
            {
                cert = AssinaturaXml.Conferir(xmlText, out msg);
            }
            catch (Exception e)
            {
                msg = "Falha ao conferir a assinatura: " + e.Message;
                return 5602;
            }

            if (cert == null)
                return 5601;
            Certificados.Dados(cert, ref titular, ref CNPJ, ref nroSerie, ref emissor, ref iniVal, ref fimVal);
            return 5600;
        }

        /// <summary>
        /// Sem os schemas: confere se o XML é bem formado e se é o documento de tipoXML (1 = NFe,
        /// 2 = enviNFe, 3 = envEvento, 4 = inutNFe, 5 = nfeProc) no namespace da NF-e.
        /// 5501: válido; 5502: com erros; 5503: tipoXML inválido.
        /// </summary>
        public int ValidaXML(string xmlText, int tipoXML, ref string msg, ref int qtdeErros, ref string errosXML)
        {
            if (tipoXML < 1 || tipoXML > documentosNFe.Length)
            {
                msg = "tipoXML " + tipoXML + " inválido. Use " + string.Join(", ", documentosNFe.Select((d, i) => (i + 1) + " = " + d)) + ".";
                return 5503;
            }

            List<string> erros = Validacao.Conferir(xmlText, new[] { documentosNFe[tipoXML - 1] }, "http://www.portalfiscal.inf.br/nfe");
            qtdeErros = erros.Count;
            errosXML = string.Join("\r\n", erros);
            msg = erros.Count == 0 ? "XML válido." : "XML inválido: " + erros.Count + " erro(s) encontrado(s).";
            return erros.Count == 0 ? 5501 : 5502;
        }

        /// <summary>
        /// Grupo infRespTec; com IdCSRT e CSRT, um grupo por chave de acesso com o hashCSRT =
        /// Base64(SHA-1(CSRT + chave)).
        /// </summary>
        public string infRespTec(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT,
            string chaveNFes)
        {
            string grupo = "<CNPJ>" + CNPJ + "</CNPJ><xContato>" + SecurityElement.Escape(xContato) + "</xContato><email>" +
                           SecurityElement.Escape(email) + "</email><fone>" + fone + "</fone>";
            string[] chaves = Regex.Split(chaveNFes, @"\D+").Where(c => c != "").ToArray();
            if (IdCSRT == "" || CSRT == "" || chaves.Length == 0)
                return "<infRespTec>" + grupo + "</infRespTec>";

            return string.Concat(chaves.Select(chave => "<infRespTec>" + grupo + "<idCSRT>" + IdCSRT + "</idCSRT><hashCSRT>" +
                Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(CSRT + chave))) + "</hashCSRT></infRespTec>"));
        }

        /// <summary>
        /// Um item do pedido de prorrogação: &lt;itemPedido numItem="n"&gt;&lt;qtdeItem&gt;q&lt;/qtdeItem&gt;&lt;/itemPedido&gt;.
        /// </summary>
        public string itemPedido(string numItem, string qtde)
        {
            return "<itemPedido numItem=\"" + numItem.Trim() + "\"><qtdeItem>" + qtde.Trim() + "</qtdeItem></itemPedido>";
        }
    }
}
