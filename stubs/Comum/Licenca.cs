// Stand-in for the licence check that the outside libraries make in each member that hands a
// request to an authority: the licence can't be confirmed on this machine, so production always
// refuses and homologation goes on, as Garlerex.Util.ValidaLicenca ends here. No key passes it.
using System;

namespace Comum
{
    internal static class Licenca
    {
        /// <summary>
        /// Homologação (tpAmb 2, do parâmetro ou do documento) dispensa a licença: false, com cStat 0 e
        /// msg "". Outro ambiente exige a licença, que não se confirma aqui: true, com cStat -99 e a mensagem.
        /// </summary>
        public static bool Recusar(object tpAmb, out int cStat, out string msg)
        {
            bool recusada = Convert.ToString(tpAmb).Trim() != "2";
            cStat = recusada ? -99 : 0;
            msg = recusada ? "Não foi possível confirmar a licença: o serviço de licenças não está acessível nesta máquina." : "";
            return recusada;
        }
    }
}
