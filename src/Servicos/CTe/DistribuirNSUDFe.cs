/*
 * Fetches distributed documents newer than the last NSU the caller received. It returns the
 * response XML, the NSU bounds and a document count. The steps are trim, validate, certificate
 * lookup, licence check, then a distNSU call. Its messages use the same "CTeDistribuicaoDFe:"
 * prefix as CTeDistribuirDFe.
 */
using System;

namespace Garlerex.Servicos.CTe
{
	class DistribuirNSUDFe
	{
        CTe_Util.Util cte = new CTe_Util.Util();
		
		/// <summary>
		/// qtdeDocto is set only through distNSU, so any return before that call reports zero
		/// documents.
		/// </summary>
		internal bool CTeDistribuirNSUDFe(string siglaWS, string UF, string ultNSURecebido, int tpAmbiente, string nomeCertificado, string versao, string CNPJ, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string XMLRet, out int qtdeDocto, string proxy, string usuario, string senha, string licencaDLL)
		{
			cStat = 0;
			dhResp = "";
			qtdeDocto = 0;
			maxNSU = "";
			msgDados = "";
			msgResultado = "";
			msgRetWS = "";
			ultNSU = "";
			verAplic = "";
			XMLRet = "";

			CNPJ = CNPJ.Trim();
			licencaDLL = licencaDLL.Trim();
			nomeCertificado = nomeCertificado.Trim();
			proxy = proxy.Trim();
			senha = senha.Trim();
			siglaWS = siglaWS.Trim();
			UF = UF.Trim();
			ultNSURecebido = ultNSURecebido.Trim();
			usuario = usuario.Trim();
			versao = versao.Trim();

			// The first failing check wins, in the order siglaWS, versao, tpAmbiente, UF. For
			// example, an empty versao with tpAmbiente 5 reports only the versao message, with
			// cStat 0.
			if (ValidaParametros("CTeDistribuicaoDFe:", siglaWS, versao, tpAmbiente, UF, CNPJ, out msgResultado, out cStat))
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

			// The three literal CNPJ values pass true as ValidarLicenca's boolean argument, and
			// every other CNPJ passes false. A failure from either call is prefixed and returns
			// false.
			if (CNPJ != "05164989000192" && CNPJ != "02449691000130" && CNPJ != "07728545000168")
			{
				if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDLL, tpAmbiente, Util.ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, false, CNPJ))
				{
					msgResultado = "CTeDistribuicaoDFe: " + msgResultado;
					return false;
				}
			}
			else
			{
				if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDLL, tpAmbiente, Util.ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, true, CNPJ))
				{
					msgResultado = "CTeDistribuicaoDFe: " + msgResultado;
					return false;
				}
			}

				// ultNSURecebido is sent as the starting point. ultNSU, maxNSU and qtdeDocto come
				// back by ref, and the returned string becomes XMLRet.
				XMLRet = cte.distNSU(siglaWS, tpAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, CNPJ, UF, ultNSURecebido, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU, ref qtdeDocto, proxy, usuario, senha, licencaDLL);

			// Other values return true, so the caller reads cStat to learn the service outcome.
			if (cStat == 27 || cStat == 15)
			{
				return false;
			}
			return true;
		}

		private bool ValidaParametros(string NOME_FUNCAO, string siglaWS, string versao, int tpAmbiente, string UF, string CNPJ, out string msgResultado, out int cStat)
		{
			msgResultado = "";
			cStat = 0;
			if (string.IsNullOrEmpty(siglaWS))
			{
				msgResultado = NOME_FUNCAO + "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
				cStat = -4;
				return true;
			}
			if (string.IsNullOrEmpty(versao))
			{
				msgResultado = NOME_FUNCAO + " erro ao informar a versão da mensagem.";
				return true;
			}
			if (tpAmbiente != 1 && tpAmbiente != 2)
			{
				msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
				return true;
			}
			if (string.IsNullOrEmpty(UF))
			{
				msgResultado = NOME_FUNCAO + " o parâmetro {sUF} é obrigatório.";
				return true;
			}
			return false;
		}
	}
}
