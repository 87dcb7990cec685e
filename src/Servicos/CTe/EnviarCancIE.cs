/*
 * Sends the EnviaCancIECTe cancellation event for a CT-e and saves the returned XML to a file. No
 * argument here is trimmed. The licence check uses a CNPJ cut from the CT-e key. A failed save is
 * reported separately through cStatSalvaArq and msgResultSalvaArq, so cStat keeps the service
 * code. A true result means only that cStat ended as neither 27 nor 15.
 */
using System;
using System.IO;

namespace Garlerex.Servicos.CTe
{
    class EnviarCancIE
    {
        CTe_Util.Util cte = new CTe_Util.Util();

		/// <summary>
		/// Arguments are used as given, without trimming, so surrounding spaces count toward the
		/// 44-character key length.
		/// </summary>
		internal bool CTeEnviarCancIE(string siglaWS, int tipoAmbiente, string NomeCertificado, string versao, string arquivoDestino, out string msgDados, out string msgRetWS, out int cStat, out int cStatSalvaArq, out string msgResultado, out string msgResultSalvaArq, int nroSeqCancIECTe, string chCTe, string nProtCTe, string nProtIE, string dhEvento, out string nProtocolo, out string dtProtocolo, out string retornoXML, string proxy, string usuario, string senha, string licenca)
		{
			msgDados = "";
			msgRetWS = "";
			msgResultado = "";
			msgResultSalvaArq = "";
			cStat = 0;
			cStatSalvaArq = 0;
			nProtocolo = "";
			dtProtocolo = "";
			retornoXML = "";

			// Valida os parametros
			if (ValidaParametros("CTeEnviarCancIE:", arquivoDestino, siglaWS, versao, tipoAmbiente, chCTe, out msgResultado, nProtCTe, out cStat))
			{
				return false;
			}

			if (string.IsNullOrEmpty(NomeCertificado))
			{
				if (cte.PegaNomeCertificado(ref NomeCertificado, ref msgResultado) > 1)
				{
					return false;
				}
			}

			// CNPJ do emitente contido na chave do CT-e a ser cancelado
			string CNPJ = chCTe.Substring(6, 14);

			if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, Util.ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, true, CNPJ))
			{
				return false;
			}

			retornoXML = cte.EnviaCancIECTe(siglaWS, tipoAmbiente, NomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, nroSeqCancIECTe, chCTe, nProtCTe, nProtIE, dhEvento, ref nProtocolo, ref dtProtocolo, proxy, usuario, senha, licenca);

			if (cStat == 27 || cStat == 15)
			{
				return false;
			}

			// Only cStat 135 triggers the save. arquivoDestino may be empty, since validation
			// accepts that, and it is then handed to gravarArquivo as is.
			if (cStat == 135)
			{
				cStatSalvaArq = 0;
				if (!global::Util.ManipulaArquivo.gravarArquivo(out msgResultSalvaArq, retornoXML, arquivoDestino))
				{
					// -999 marks a failed save without changing cStat or msgResultado.
					cStatSalvaArq = -999;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, setting cStat to -3 for the output
		/// path, -4 for siglaWS, -5 for versao, -7 for tpAmbiente, -6 for the key and -11 for a
		/// missing nProtCTe.
		/// </summary>
		private bool ValidaParametros(string NOME_FUNCAO, string arqRetorno, string siglaWS, string versao, int tpAmbiente, string chaveCTe, out string msgResultado, string nProtCTe, out int cStat)
		{
			msgResultado = "";
			cStat = 0;
			if (!string.IsNullOrEmpty(arqRetorno))
			{
				//Caso não seja uma string vazia, verifica se o caminho é válido e se tem acesso de gravação
				if (!Directory.Exists(Path.GetDirectoryName(arqRetorno)))
				{
					msgResultado = NOME_FUNCAO + " impossível criar o arquivo " + arqRetorno + ". Verifique se o caminho é válido e/ou se tem permissão de gravação!";
					cStat = -3;
					return true;
				}
			}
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
				msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Esta função está disponível a partir da versão 4.00 do CT-e.";
				cStat = -5;
				return true;
			}
			if (tpAmbiente != 1 && tpAmbiente != 2)
			{
				msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
				cStat = -7;
				return true;
			}
			if (string.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44)
			{
				msgResultado = NOME_FUNCAO + " a chave do CTe não é válida ou não foi informada. A chave deve ter exatos 44 dígitos.";
				cStat = -6;
				return true;
			}
			if (string.IsNullOrEmpty(nProtCTe))
			{
				msgResultado = NOME_FUNCAO + " o protocolo de autorização do CT-e não foi informado.";
				cStat = -11;
				return true;
			}
			return false;
		}
	}
}
