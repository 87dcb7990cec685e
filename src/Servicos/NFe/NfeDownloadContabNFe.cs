/*
 * Declares a class whose only member is an NFe_Util_2G.Util instance.
 */
using Garlerex.Util;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    class NfeDownloadContabNFe
    {
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

    }
}
