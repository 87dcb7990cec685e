/*
 * Requests distributed documents for a CNPJ starting at a given NSU. CTeDistribuirDFe trims and
 * validates its inputs, resolves a certificate name and checks the licence. It then calls consNSU,
 * whose return value becomes XMLRet while the response fields arrive through ref parameters. The
 * final cStat decides the result: 27 or 15 give false, and anything else gives true.
 */
using System;

namespace Garlerex.Servicos.CTe
{
	class DistribuirDFe
	{
        CTe_Util.Util cte = new CTe_Util.Util();

		internal bool CTeDistribuirDFe(string siglaWS, string UF, string NSU, int tpAmbiente, string nomeCertificado, string versao, string CNPJ, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string NSUXML, out string schemaXML, out string XMLRet, string proxy, string usuario, string senha, string licencaDLL)
		{
			cStat = 0;
			dhResp = "";
			NSUXML = "";
			maxNSU = "";
			msgDados = "";
			msgResultado = "";
			msgRetWS = "";
			schemaXML = "";
			ultNSU = "";
			verAplic = "";
			XMLRet = "";

			CNPJ = CNPJ.Trim();
			licencaDLL = licencaDLL.Trim();
			nomeCertificado = nomeCertificado.Trim();
			NSU = NSU.Trim();
			proxy = proxy.Trim();
			senha = senha.Trim();
			siglaWS = siglaWS.Trim();
			UF = UF.Trim();
			usuario = usuario.Trim();
			versao = versao.Trim();

			// Checks run in the order siglaWS, versao, tpAmbiente, UF. Only a missing siglaWS sets
			// cStat (-4); the other failures leave it at 0.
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

			// Three literal CNPJ values take the else branch, which passes true instead of false
			// as ValidarLicenca's boolean argument. The two calls are otherwise identical, and
			// either failure prefixes the licence message with the operation name.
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


			// consNSU receives cStat by ref still holding the value ValidarLicenca left in it.
			// Whatever consNSU sets last decides the result below.
			XMLRet = cte.consNSU(siglaWS, tpAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, CNPJ, UF, NSU, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU, ref NSUXML, ref schemaXML, proxy, usuario, senha, licencaDLL);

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
				msgResultado = NOME_FUNCAO + " a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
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
