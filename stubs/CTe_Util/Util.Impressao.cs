// Stand-in for the outside library CTe_Util (not served by any registry): written from its callers.
// The DACTE is the plain one-page PDF of Comum.Pdf, not the printed layout.
using System.Xml;
using Comum;

namespace CTe_Util
{
    public partial class Util
    {
        /// <summary>
        /// Substituto do DACTE: PDF de uma página com chave, emitente e vTPrest, gravado conforme
        /// "[ARQUIVO= ...]" (ou o Id do CT-e, com "[CTeId.PDF]") e "[PASTA=...]" de conf.
        /// 0: gravado; 1: XML inválido, sem infCte ou falha ao gravar.
        /// </summary>
        public int geraPdfDACTE(string xml, string dadosEmissor, string quadroRecibo, string visualizar, string conf,
            ref string retMsgResultado)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException ex)
            {
                retMsgResultado = "geraPdfDACTE: XML inválido: " + ex.Message;
                return 1;
            }
            bool gravado = Pdf.GravarResumo(doc, "DACTE - Documento Auxiliar do Conhecimento de Transporte Eletrônico", "infCte",
                "vTPrest", conf, out retMsgResultado);
            retMsgResultado = "geraPdfDACTE: " + retMsgResultado;
            return gravado ? 0 : 1;
        }
    }
}
