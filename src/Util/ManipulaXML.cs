using System.Xml;

namespace Garlerex.Util
{
    /// <summary>
    /// Métodos de leitura de dados dentro de um XML
    /// </summary>
    internal class ManipulaXML
    {
        /// <summary>
        /// Retorna o conteúdo da primeira tag encontrada dentro da tag pai, ou "" quando não existir
        /// </summary>
        /// <param name="xml">Conteúdo do XML</param>
        /// <param name="tag">Nome da tag procurada</param>
        /// <param name="tagPai">Nome da tag pai</param>
        public static string BuscaConteudoTag(string xml, string tag, string tagPai)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                return "";
            }

            XmlNode no = doc.SelectSingleNode("//*[local-name()='" + tagPai + "']/*[local-name()='" + tag + "']");
            return no == null ? "" : no.InnerText;
        }
    }
}
