// Stand-in for the outside library CTe_Util (not served by any registry): written from its callers.
namespace CTe_Util
{
    public partial class Util
    {
        public int geraPdfDACTE(string xml, string dadosEmissor, string quadroRecibo, string visualizar, string conf,
            ref string retMsgResultado)
        {
            retMsgResultado = "Não implementado.";
            return -1;
        }
    }
}
