// Stand-in for the outside library CTe_Util (not served by any registry): written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Comum;

namespace CTe_Util
{
    public partial class Util
    {
        /// <summary>
        /// Documentos conferidos por ValidaXML, na ordem de tipoXML (1 a 5).
        /// </summary>
        private static readonly string[] documentosCTe = { "CTe", "CTeOS", "GTVe", "eventoCTe", "cteProc" };

        /// <summary>
        /// Assina cada elemento tagName pelo seu atributo Id. 0: assinado; 2: certificado não
        /// encontrado; 4: falha ao assinar (XML mal formado, tag ausente).
        /// </summary>
        public int Assinar(string xml, string tagName, string nomeCert, ref string XMLAssinado, ref string msgResultado)
        {
            X509Certificate2 cert = Certificados.Buscar(nomeCert, out msgResultado);
            if (cert == null)
                return 2;

            try
            {
                XMLAssinado = AssinaturaXml.Assinar(xml, tagName, "Id", cert);
                msgResultado = "XML assinado com sucesso.";
                return 0;
            }
            catch (Exception e)
            {
                msgResultado = "Falha ao assinar o XML: " + e.Message;
                return 4;
            }
        }

        /// <summary>
        /// Sem os schemas: confere se o XML é bem formado e se é o documento de tipoXML (1 = CTe,
        /// 2 = CTeOS, 3 = GTVe, 4 = eventoCTe, 5 = cteProc) no namespace do CT-e.
        /// 0: válido; 1: com erros; 2: tipoXML inválido.
        /// </summary>
        public int ValidaXML(string xml, int tipoXML, ref string msgResultado, ref int qtdeErros,
            ref string txtMsgErros)
        {
            if (tipoXML < 1 || tipoXML > documentosCTe.Length)
            {
                msgResultado = "tipoXML " + tipoXML + " inválido. Use " + string.Join(", ", documentosCTe.Select((d, i) => (i + 1) + " = " + d)) + ".";
                return 2;
            }

            List<string> erros = Validacao.Conferir(xml, new[] { documentosCTe[tipoXML - 1] }, "http://www.portalfiscal.inf.br/cte");
            qtdeErros = erros.Count;
            txtMsgErros = string.Join("\r\n", erros);
            msgResultado = erros.Count == 0 ? "XML válido." : "XML inválido: " + erros.Count + " erro(s) encontrado(s).";
            return erros.Count == 0 ? 0 : 1;
        }
    }
}
