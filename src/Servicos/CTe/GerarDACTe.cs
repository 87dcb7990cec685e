/*
 * Generates the DACTe PDF for a CT-e XML file. CTeGerarDACTe trims its text inputs, checks that
 * the file exists, reads it and turns the remaining options into a string of bracketed tags. That
 * string goes to the helper's geraPdfDACTE along with the XML, the issuer and receipt data and
 * visualizar. The method passes geraPdfDACTE's return code back unchanged.
 */
namespace Garlerex.Servicos.CTe
{
	using System;

	internal class GerarDACTe
	{		
		private CTe_Util.Util cte = new CTe_Util.Util();

		/// <summary>
		/// Returns -1 when the XML file is missing, before any other work. Otherwise it returns
		/// whatever geraPdfDACTE returns, with that call's message in retMsgResultado.
		/// </summary>
		internal int CTeGerarDACTe(string arquivoXMLCTe, string dadosEmissor, string quadroRecibo, string visualizar, string nomeArquivoPDF, 
									string pastaPDF, string rodape, int copias, bool comFatura, string textoMensagem, 
									bool semQuadroEmitente, bool sumatraPDF, 
									string mensagemRecibo, string marcaDaguaXML, int altQuadroRecibo, string dadosEmissorXML, 
									bool obsContribuinte, bool obsFisco, bool mostrarDadosToma, string EPEC, string caractereCRLF, 
									out string retMsgResultado)
		{
			retMsgResultado = "";
			// visualizar is not trimmed. A null argument among the trimmed strings throws here.
			arquivoXMLCTe = arquivoXMLCTe.Trim();
			dadosEmissor = dadosEmissor.Trim();
			quadroRecibo = quadroRecibo.Trim();
			nomeArquivoPDF = nomeArquivoPDF.Trim();
			pastaPDF = pastaPDF.Trim();
			rodape = rodape.Trim();
			textoMensagem = textoMensagem.Trim();
			mensagemRecibo = mensagemRecibo.Trim();
			marcaDaguaXML = marcaDaguaXML.Trim();
			dadosEmissorXML = dadosEmissorXML.Trim();
			EPEC = EPEC.Trim();
			caractereCRLF = caractereCRLF.Trim();


			// Valida os parâmetros recebidos
			if (ValidaGerarDACTe("CTeGeraDACTe:", arquivoXMLCTe, out retMsgResultado)) { return -1; }


			// Lê o XML com os dados da CTe
			string paramxmlCT = System.IO.File.ReadAllText(arquivoXMLCTe);

			// Monta a string com as configurações que devem ser passadas para a função de gerar o PDF (parâmetro './xml')
			string paramxmlConf;
			// Tags are appended in a fixed order. With no file name, the fixed tag "[CTeId.PDF]"
			// is used in place of an ARQUIVO tag.
			if (!String.IsNullOrEmpty(nomeArquivoPDF)) { paramxmlConf = "[ARQUIVO= " + nomeArquivoPDF + "]"; } else { paramxmlConf = "[CTeId.PDF]"; }

			if (!String.IsNullOrEmpty(pastaPDF)) { paramxmlConf = paramxmlConf + "[PASTA=" + pastaPDF + "]"; }

			// An empty footer is replaced with a default text that ends with the current date.
			if (String.IsNullOrEmpty(rodape)) { paramxmlConf = paramxmlConf + "[RODAPE=DACTe gerado usando a CTeLibrary - Garlerex Gestao da Informacao - www.fornecedor.example - (C) " + DateTime.Now.Date + " - Todos os direitos reservados.]"; }
			else { paramxmlConf = paramxmlConf + "[RODAPE=" + rodape + "]"; }

			// Only 1 to 5 copies add a print tag; 0, negative numbers and 6 or more add nothing.
			if (copias > 0 && copias < 6) { paramxmlConf = paramxmlConf + "[IMPRIMIR=" + copias + "]"; }

			if (comFatura) { paramxmlConf = paramxmlConf + "[COM FATURA]"; }
			if (!String.IsNullOrEmpty(textoMensagem)) { paramxmlConf = paramxmlConf + "[MENSAGEM=" + textoMensagem + "]"; }
			if (semQuadroEmitente) { paramxmlConf = paramxmlConf + "[SEM QUADRO EMITENTE]"; }
			if (sumatraPDF) { paramxmlConf = paramxmlConf + "[SumatraPDF]"; }

			if (!String.IsNullOrEmpty(mensagemRecibo)) { paramxmlConf = paramxmlConf + "[MENSAGEMRECIBO=" + mensagemRecibo + "]"; }

			if (!String.IsNullOrEmpty(mensagemRecibo)) { paramxmlConf = paramxmlConf + "[MENSAGEMRECIBO=" + mensagemRecibo + "]"; }

			if (!String.IsNullOrEmpty(marcaDaguaXML)) { paramxmlConf = paramxmlConf + "[MarcaDagua=" + marcaDaguaXML + "]"; }
			// Heights 18 to 40 are passed on; a value of 17 or 41 leaves the tag out.
			if ((altQuadroRecibo > 17 && altQuadroRecibo < 41)) { paramxmlConf = paramxmlConf + "[AltQuadroRECIBO=" + altQuadroRecibo + "]"; }

			if (!String.IsNullOrEmpty(dadosEmissorXML)) { paramxmlConf = paramxmlConf + "[DadosEmissor=" + dadosEmissorXML + "]"; }
			if (obsContribuinte) { paramxmlConf = paramxmlConf + "[OBSCONTRIBUINTE]"; }
			if (obsFisco) { paramxmlConf = paramxmlConf + "[OBSFISCO]"; }
			if (mostrarDadosToma) { paramxmlConf = paramxmlConf + "[MOSTRADADOSTOMADOR]"; }
			if (!String.IsNullOrEmpty(EPEC)) { paramxmlConf = paramxmlConf + "[EPEC=" + EPEC + "]"; }
			if (!String.IsNullOrEmpty(caractereCRLF)) { paramxmlConf = paramxmlConf + "[SALTALINHA=" + caractereCRLF + "]"; }


			// Empty options and false flags add no tag, so a call with every option at its default
			// sends only the file tag and the footer tag.
			return this.cte.geraPdfDACTE(paramxmlCT, dadosEmissor, quadroRecibo, visualizar, paramxmlConf, ref retMsgResultado);
		}

		/// <summary>
		/// Função para validar os parâmetros da função CTeGeradacte
		/// </summary>
		private bool ValidaGerarDACTe(string NOME_FUNCAO, string arquivoXMLCTe, out string msgResultado)
		{
			// Set to empty first, so a passing check returns no message.
			msgResultado = "";

			// The file must be named and exist.
			if (String.IsNullOrEmpty(arquivoXMLCTe) || !System.IO.File.Exists(arquivoXMLCTe)) { msgResultado = NOME_FUNCAO + " O arquivo '" + arquivoXMLCTe + "' não foi encontrado. Verifique se o caminho é válido!"; return true; }

			return false;
		}
	}
}
