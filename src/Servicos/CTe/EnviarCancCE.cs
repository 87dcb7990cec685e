/*
 * Sends the EnviaCancCE cancellation event for a CT-e key and its protocols, then saves the
 * returned XML. CTeEnviarCancCE validates the output path and request fields, resolves a
 * certificate name and checks the licence without a CNPJ before calling EnviaCancCE. retXML is
 * written to arqRetorno only when cStat is 135 and the XML is non-empty. The method returns true
 * for every outcome except cStat 27 or 15, so a write failure shows up as cStat -5 rather than as
 * false.
 */
using System;

namespace Garlerex.Servicos.CTe
{
    class EnviarCancCE
    {
        CTe_Util.Util cte = new CTe_Util.Util();

		internal bool CTeEnviarCancCE(string siglaWS, int tpAmbiente, string nomeCertificado, string versao, string arqRetorno, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, int nroCancCE, string chaveCTe, string nProtCTe, string nProtCE, string dhEvento, out string nProtocolo, out string dhProtocolo, out string retXML, string proxy, string usuario, string senha, string licenca)
		{
			cStat = 0;
			dhProtocolo = "";
			msgDados = "";
			msgResultado = "";
			msgRetWS = "";
			nProtocolo = "";
			retXML = "";

			arqRetorno = arqRetorno.Trim();
			chaveCTe = chaveCTe.Trim();
			dhEvento = dhEvento.Trim();
			licenca = licenca.Trim();
			nomeCertificado = nomeCertificado.Trim();
			nProtCE = nProtCE.Trim();
			nProtCTe = nProtCTe.Trim();
			proxy = proxy.Trim();
			senha = senha.Trim();
			siglaWS = siglaWS.Trim();
			usuario = usuario.Trim();
			versao = versao.Trim();

			if (ValidaParametros("CTeEnviaCancCE:", arqRetorno, siglaWS, versao, tpAmbiente, chaveCTe, out msgResultado, out cStat))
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
			// This licence check passes false and an empty CNPJ, unlike EnviarCancIE, which passes
			// true and a CNPJ taken from the key.
			if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licenca, tpAmbiente, Util.ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, false, ""))
			{
				return false;
			}

			retXML = cte.EnviaCancCE(siglaWS, tpAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, nroCancCE, chaveCTe, nProtCTe, nProtCE, dhEvento, ref nProtocolo, ref dhProtocolo, proxy, usuario, senha, licenca);

			if (cStat == 27 || cStat == 15)
			{
				//  Retorna as mensagens de erro dos possíveis status de retorno
				return false;
			}

			if (cStat == 135)
			{
				if (!string.IsNullOrEmpty(retXML))
				{
					bool gravou = global::Util.ManipulaArquivo.gravarArquivo(out string msgOuput, retXML, arqRetorno);
					// The write message is appended after ". " even on success, for example "A.
					// B". When gravarArquivo reports failure, cStat becomes -5 and the service's
					// 135 is no longer visible.
					msgResultado = string.Join(". ", msgResultado, msgOuput);
					if (!gravou)
					{
						cStat = -5;
					}
				}
			}

			return true;
		}

		private bool ValidaParametros(string NOME_FUNCAO, string arqRetorno, string siglaWS, string versao, int tpAmbiente, string chaveCTe, out string msgResultado, out int cStat)
		{
			msgResultado = "";
			cStat = 0;
			// An empty arqRetorno is accepted. A non-empty one must lie in an existing directory;
			// for example, C:\out\ret.xml needs C:\out.
			if (!string.IsNullOrEmpty(arqRetorno))
			{
				//Caso não seja uma string vazia, verifica se o caminho é válido e se tem acesso de gravação
				if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arqRetorno)))
				{
					msgResultado = NOME_FUNCAO + " impossível criar o arquivo " + arqRetorno + ". Verifique se o caminho é válido e/ou se tem permissão de gravação!";
					cStat = -3;
					return true;
				}
			}
			// A path ending in a backslash names a folder rather than a file, so it is rejected
			// with cStat -3.
			if (arqRetorno.EndsWith("\\"))
			{
				msgResultado = NOME_FUNCAO + " nome do arquivo " + arqRetorno + " não é válido.";
				cStat = -3;
				return true;
			}
			if (string.IsNullOrEmpty(siglaWS))
			{
				msgResultado = NOME_FUNCAO + "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
				cStat = -4;
				return true;
			}
			if (string.IsNullOrEmpty(versao))
			{
				msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Entre em contato com o administrador do sistema.";
				return true;
			}
			if (tpAmbiente != 1 && tpAmbiente != 2)
			{
				msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
				return true;
			}
			// Only the length is checked: the key must be exactly 44 characters, whatever they
			// are.
			if (string.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44)
			{
				msgResultado = NOME_FUNCAO + " a chave do CTe não é válida ou não foi informada. A chave deve ter exatos 44 dígitos.";
				cStat = -6;
				return true;
			}
			return false;
		}
	}
}
