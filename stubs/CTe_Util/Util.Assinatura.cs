// Stand-in for the outside library CTe_Util (not served by any registry): written from its callers.
namespace CTe_Util
{
    public partial class Util
    {
        public int Assinar(string xml, string tagName, string nomeCert, ref string XMLAssinado, ref string msgResultado)
        {
            msgResultado = "Não implementado.";
            return -1;
        }

        public int ValidaXML(string xml, int tipoXML, ref string msgResultado, ref int qtdeErros,
            ref string txtMsgErros)
        {
            msgResultado = "Não implementado.";
            return -1;
        }
    }
}
