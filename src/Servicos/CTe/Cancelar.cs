namespace Garlerex.Servicos.CTe
{
	using System;
	using global::Util;

	internal class Cancelar
	{		
		private CTe_Util.Util cte = new CTe_Util.Util();

		/// <summary>
		/// Returns false on invalid input, on certificate failure, or on status 27 or 15. It
		/// returns true for every other web service status.
		/// </summary>
		internal bool CTeCancelar(string siglaWS, string UF, int tpAmbiente, string nomeCertificado, string versaoXML, out string msgDados, 
										out string msgRetWS, string chaveCTe, string nrProtAutorizacao, string justificativa, ref string diretorio, 
										string dhEvento, out string dhProtCancelamento, out string nrProtCancelamento, out string XMLCancelamento, 
										out string msgResultado, out int cStat, 
										string proxy, string usuario, string senha, string licenca)
		{
			cStat = 0;
			dhProtCancelamento = "";
			msgDados = "";
			msgResultado = "";
			msgRetWS = "";
			nrProtCancelamento = "";
			XMLCancelamento = "";
			// Trim on a null argument throws before validation runs.
			chaveCTe = chaveCTe.Trim();
			dhEvento = dhEvento.Trim();
			diretorio = diretorio.Trim();
			justificativa = justificativa.Trim();
			licenca = licenca.Trim();
			nomeCertificado = nomeCertificado.Trim();
			nrProtAutorizacao = nrProtAutorizacao.Trim();
			proxy = proxy.Trim();
			senha = senha.Trim();
			siglaWS = siglaWS.Trim();
			UF = UF.Trim();
			usuario = usuario.Trim();

			// Valida os parâmetros recebidos
			if (ValidaParametros("CTeCancelar:", siglaWS, versaoXML, tpAmbiente, UF, chaveCTe, nrProtAutorizacao, 
				justificativa, diretorio, ref msgResultado, ref cStat)) { return false; }


			// Se o nome do certificado não foi informado, verifica se existe apenas um certificado instalado.
			// Se existir apenas 1 deve ser usado.
			if (String.IsNullOrEmpty(nomeCertificado) && this.cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 1) { return false; }


			// Chama a função passando os parâmetros recebidos e se o status for 27 ou 15 sai fora 
			// retornando para a função chamadora false  informando o erro
			XMLCancelamento = this.cte.CancelaCTEvento(siglaWS, tpAmbiente, nomeCertificado, versaoXML, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, chaveCTe, 
															nrProtAutorizacao, justificativa, dhEvento, ref nrProtCancelamento, ref dhProtCancelamento, proxy, usuario, senha, licenca);
			if (cStat == 27 || cStat == 15) { return false; }


			// The cancellation XML is saved only on status 135 with a non-empty reply. It goes to
			// diretorio plus the key plus "-can.xml", for example "C:\\x\\" + 44-digit key +
			// "-can.xml".
			if (cStat == 135 && !String.IsNullOrEmpty(XMLCancelamento))
			{
				string msgRetornoSalvar = "";

				//Adiciona -can ao final dos arquivos conforme manual de integração
				string arquivoPath = diretorio + (diretorio.EndsWith("\\") ? "" : "\\") + chaveCTe + "-can.xml";

				// A failed save is reported only in msgResultado. The method still returns true.
				ManipulaArquivo.gravarArquivo(out msgRetornoSalvar, XMLCancelamento, arquivoPath);

				msgResultado = String.Join(". ", msgResultado, msgRetornoSalvar);
			}

			return true;
		}

		/// <summary>
		/// Função para validar os parâmetros da função CTeCancelar
		/// </summary>
		private bool ValidaParametros(string NOME_FUNCAO, string siglaWS, string versaoXML, int tpAmbiente, string UF, string chaveCTe, 
												string nrProtAutorizacao, string justificativa, string diretorio,
												ref string msgResultado, ref int cStat)
		{
			// Confere se a sigla do WS foi informada
			if (string.IsNullOrEmpty(siglaWS)) { msgResultado = NOME_FUNCAO + "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!"; cStat = -4; return true; }

			// Confere se a versão do XML foi informada
			if (string.IsNullOrEmpty(versaoXML)) { msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Entre em contato com o administrador do sistema."; return true; }
	
			// Verifica se o ambiente é válido, ou seja, 1 (produção) ou 2 (homologação)
			if (tpAmbiente != 1 && tpAmbiente != 2) { msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido."; return true; }

			if (string.IsNullOrEmpty(UF)) { msgResultado = NOME_FUNCAO + " a UF do emitente do CT-e a ser cancelado não foi informada."; cStat = -8; return true; } //a UF do emitente do CT-e não foi informada

			if (string.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44) { msgResultado = NOME_FUNCAO + " a chave do CT-e a ser cancelada não foi informada ou não é válida."; cStat = -6; return true; } //a chave do CT-e não foi informada ou não tem 44 dígitos

			if (string.IsNullOrEmpty(nrProtAutorizacao)) { msgResultado = NOME_FUNCAO + " número de aprovação do CT-e a ser cancelado não foi informado."; cStat = -7; return true; } //o número da aprovação do cancelamento não foi informado

			// The justificativa must be at least 15 characters after trimming.
			if (justificativa.Length < 15) { msgResultado = NOME_FUNCAO + " a justificativa do cancelamento deve ter pelo menos 15 caracteres."; cStat = -1; return true; } //a justificativa do cancelamento tem que ter mais do que 15 caracteres

			// Confere se se o parâmetro diretório é válido
			if (!String.IsNullOrEmpty(diretorio) && !System.IO.Directory.Exists(diretorio)) { msgResultado = NOME_FUNCAO + " impossível criar arquivo. Verifique se o caminho é válido e/ou se tem permissão de gravação!"; cStat = -3; return true; }

			return false;
		}
	}
}
