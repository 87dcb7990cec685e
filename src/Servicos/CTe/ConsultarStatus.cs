/*
 * Asks the web service for its status for a UF and environment, with the same trim, validate,
 * certificate lookup and call sequence as the other CT-e operations. The outcome is reported as a
 * bool, and the numeric code from ConsultaStatus is placed in cStat. Only the values 27 and 15
 * turn the call into a failure.
 */
using System;

namespace Garlerex.Servicos.CTe
{
    class ConsultarStatus
    {
        CTe_Util.Util cte = new CTe_Util.Util();

		internal bool CTeConsultarStatus(string siglaWS, string UF, int tpAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
		{
            cStat = 0;
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";

            nomeCertificado = nomeCertificado.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            siglaWS = siglaWS.Trim();
            UF = UF.Trim();
            usuario = usuario.Trim();
            versao = versao.Trim();

            // A validation failure returns false. cStat is -4 for a missing siglaWS and -8 for a
            // missing UF or versao, while an invalid tpAmbiente leaves cStat at 0.
            if (ValidaParametros("CTeConsultarStatus:", siglaWS, versao, tpAmbiente, UF, ref msgResultado, ref cStat))
			{
				return false;
			}

			if (string.IsNullOrEmpty(nomeCertificado))
			{
				if (cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 1)
				{
					return false;
				}
			}

			cStat = cte.ConsultaStatus(siglaWS, UF, tpAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, proxy, usuario, senha);
			// Every other cStat, including negative ones, returns true, so callers must read cStat
			// and msgResultado to learn the service outcome.
			if (cStat == 27 || cStat == 15)
			{
				return false;
			}
			return true;
		}
		
        private bool ValidaParametros(string NOME_FUNCAO, string siglaWS, string versao, int tpAmbiente, string UF, ref string msgResultado, ref int cStat)
		{
			if (string.IsNullOrEmpty(siglaWS))
			{
				msgResultado = NOME_FUNCAO + "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
				cStat = -4;
				return true;
			}
			if (tpAmbiente != 1 && tpAmbiente != 2)
			{
				msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
				return true;
			}
			if (string.IsNullOrEmpty(UF))
			{
				msgResultado = NOME_FUNCAO + " a UF do emitente do CT-e a ser cancelado não foi informada.";
				cStat = -8;
				return true;
			}
			if (string.IsNullOrEmpty(versao))
			{
				msgResultado = NOME_FUNCAO + " a versão da mensagem não foi informada.";
				cStat = -8;
				return true;
			}
			return false;
		}
    }
}
