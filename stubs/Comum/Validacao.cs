// Stand-in shared by the outside libraries NFe_Util_2G, CTe_Util and NFSe_Util: XML validation
// without the authorities' XSD files (well-formedness and the document kind), written from their callers.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Comum
{
    /// <summary>
    /// Validação do XML sem os schemas das autoridades, que não estão aqui.
    /// </summary>
    internal static class Validacao
    {
        /// <summary>
        /// Confere se o XML é bem formado, se a raiz é um dos documentos esperados e se está no
        /// namespace esperado ("" aceita qualquer um). Retorna cada erro encontrado.
        /// </summary>
        public static List<string> Conferir(string xml, string[] raizes, string ns)
        {
            List<string> erros = new List<string>();
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException e)
            {
                erros.Add("XML mal formado: " + e.Message);
                return erros;
            }

            XmlElement raiz = doc.DocumentElement;
            if (Array.IndexOf(raizes, raiz.LocalName) < 0)
                erros.Add("O elemento raiz '" + raiz.LocalName + "' não é o documento esperado (" + string.Join(", ", raizes) + ").");
            if (ns != "" && raiz.NamespaceURI != ns)
                erros.Add("O namespace '" + raiz.NamespaceURI + "' do elemento raiz difere do esperado (" + ns + ").");
            return erros;
        }
    }
}
