/*
 * Sends a correction letter event for a CT-e and can save the response to a file. CTeEnviarCCe
 * trims its text inputs, checks them in ValidaEnviarCCe, picks a certificate when none is named,
 * then hands everything to the helper's EnviaCCe, which fills the status, messages and protocol
 * fields. Only a cStat of 135 causes the returned XML to be written to retArqXMLPathCompleto. The
 * outcome of that write is reported separately, through cStatSalvarArq and msgResultadoSalvarArq.
 */
namespace Garlerex.Servicos.CTe
{
	using System;
	using System.IO;
	using global::Util;

	internal class EnviarCCe
	{		
		/// <summary>
		/// Each instance creates its own helper, which supplies both the certificate lookup and the
		/// web service call used below.
		/// </summary>
		private CTe_Util.Util cte = new CTe_Util.Util();

		internal bool CTeEnviarCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, 
									out int cStat, out string msgResultado, out int cStatSalvarArq, out string msgResultadoSalvarArq, string chaveCTe, 
									string XMLCorrecao, int textoAcentuado, int nroCorrecao, string dataCorrecao, 
									out string nroProtocolo, out string dhProtocolo, out string XMLRetorno, string retArqXMLPathCompleto, 
									string proxy, string usuario, string senha, string licenca)
		{
			// Every out value gets a default first, so each early return hands back empty strings
			// and zero codes rather than partial data.
			msgDados = "";
			msgRetWS = "";
			msgResultado = "";
			msgResultadoSalvarArq = "";
			nroProtocolo = "";
			dhProtocolo = "";
			XMLRetorno = "";
			cStat = 0;
			cStatSalvarArq = 0;
			// Trimming runs before validation, so values made only of spaces count as empty.
			// chaveCTe is left as received, so any padding counts toward its 44-character check. A
			// null string argument throws here, before any check runs.
			siglaWS = siglaWS.Trim();
			nomeCertificado = nomeCertificado.Trim();
			versao = versao.Trim();
			XMLCorrecao = XMLCorrecao.Trim();
			dataCorrecao = dataCorrecao.Trim();
			licenca = licenca.Trim();
			retArqXMLPathCompleto = retArqXMLPathCompleto.Trim();
			proxy = proxy.Trim();
			usuario = usuario.Trim();
			senha = senha.Trim();


			// Valida os parâmetros recebidos
			if (ValidaEnviarCCe(retArqXMLPathCompleto, tipoAmbiente, ref msgResultado, 
								siglaWS, versao, "CTeEnviaCCe:", chaveCTe, XMLCorrecao, nroCorrecao, dataCorrecao))
			{ cStat = -1; return false; }

			// Se o nome do certificado não foi informado, verifica se existe apenas um certificado instalado.
			// Se existir apenas 1 deve ser usado.
			if (String.IsNullOrEmpty(nomeCertificado) && this.cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 1) { return false; }

			// EnviaCCe returns the response XML and writes cStat, the messages, and the protocol
			// number and time through its ref arguments.
			XMLRetorno = this.cte.EnviaCCe(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, 
							chaveCTe, XMLCorrecao, textoAcentuado, nroCorrecao, dataCorrecao, ref nroProtocolo, ref dhProtocolo, proxy, usuario, senha, licenca);
			// Only status 135 saves the response; for any other status no file is written and
			// cStatSalvarArq stays 0.
			if (cStat == 135)
			{
				bool ret = ManipulaArquivo.gravarArquivo(out msgResultadoSalvarArq, XMLRetorno, retArqXMLPathCompleto);
				// 1 means the file was written; 0 means either the write failed or no write was
				// attempted.
				cStatSalvarArq = ret ? 1 : 0;
			}

			// Once the web service has been called the method returns true, whatever cStat it gave
			// back, so callers must read cStat to know whether the event was accepted. False only
			// comes from failures before the call.
			return true;
		}

		/// <summary>
		/// Função para validar os parâmetros da função CTeEnviarCCe
		/// </summary>
		private bool ValidaEnviarCCe(string retArqXMLPathCompleto, int tipoAmbiente, ref string msgResultado, 
										string siglaWS, string versao, string NOME_FUNCAO, string chaveCTe, 
										string XMLCorrecao, int nroCorrecao, string dataCorrecao)
		{
			// Checks run in order and stop at the first failure, leaving only that message in
			// msgResultado.
			if (String.IsNullOrEmpty(retArqXMLPathCompleto)) { msgResultado = NOME_FUNCAO + "Não foi informado o caminho do arquivo de retorno."; return true; }
			// A bare file name such as "ret.xml" has an empty directory part, which
			// Directory.Exists rejects, so a full path is required.
			if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(retArqXMLPathCompleto))) { msgResultado = NOME_FUNCAO + "o caminho informado no parâmetro '" + retArqXMLPathCompleto + "' não é válido."; return true; }
			// A path such as "C:\ret\" passes the directory check, because GetDirectoryName drops
			// the trailing separator; this line is what rejects a path with no file name.
			if (retArqXMLPathCompleto.EndsWith("\\")) { msgResultado = NOME_FUNCAO + " nome do arquivo " + retArqXMLPathCompleto + " não é válido."; return true; }
			if (tipoAmbiente < 1 || tipoAmbiente > 2) { msgResultado = NOME_FUNCAO + "O parâmetro iAmbiente deve ser 1 (Produção) ou 2 (Homologação)."; return true; }
			if (String.IsNullOrEmpty(siglaWS)) { msgResultado = NOME_FUNCAO + "a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS."; return true; }
			if (String.IsNullOrEmpty(versao)) { msgResultado = NOME_FUNCAO + "parâmetro 'sVersão' é obrigatório."; return true; }
			if (String.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44) { msgResultado = NOME_FUNCAO + "A chave da CTe não é válida. A chave deve ter exatamente 44 dígitos."; return true; }
			if (String.IsNullOrEmpty(XMLCorrecao)) { msgResultado = NOME_FUNCAO + "É obrigatório informar pelo menos um grupo, campo e valor alterado."; return true; }
			// Sequence numbers 1 through 20 are accepted, both ends included.
			if (nroCorrecao < 1 || nroCorrecao > 20) { msgResultado = NOME_FUNCAO + "O número da sequência da CC-e deve estar entre 1 e 20!"; return true; }
			// Only the length is checked. The pattern has 19 characters of date and time plus a
			// 6-character offset, 25 in all, and the content itself is not parsed.
			if (String.IsNullOrEmpty(dataCorrecao) || dataCorrecao.Length != 25) { msgResultado = NOME_FUNCAO + "A data da correção não está em um formato válido. O formato é AAAA-MM-DDThh:mm:ss-hh:mm!"; return true; }

			return false;
		}
	}
}
