namespace Garlerex.Servicos.CTe
{
	using System;
	using global::Util;

	internal class Assinar
	{		
		private CTe_Util.Util cte = new CTe_Util.Util();

		/// <summary>
		/// Signs the infCte element and writes the signed XML back over the source file.
		/// </summary>
		internal bool CTeAssinar(string arquivoXMLPathOrigem, out int cStat, out string msgResultado, out string XMLAssinado, string nomeCertificado)
		{
			msgResultado = "";
			cStat = 0;
			XMLAssinado = "";

			// Valida os parâmetros recebidos
			if (ValidaParametros(arquivoXMLPathOrigem, ref msgResultado)) { return false; }

			// Lê o XML do arquivo para assinar
			string paramxml = System.IO.File.ReadAllText(arquivoXMLPathOrigem);

			// Verifica se o nome do certificado não foi informado. Se não foi, verifica se existe apenas um certificado instalado. 
			// Se existir apenas 1 deve ser usado.
			if (String.IsNullOrEmpty(nomeCertificado) && this.cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 1) { return false; }


			// Chama a função passando os parâmetros recebidos e se o resultado for diferente de 0 (zero) sai fora 
			// retornando para a função chamadora false informando o erro
			const string TAG_A_SER_ASSINADO = "infCte";
			// A non-zero cStat from signing means failure, and the file is left untouched.
			cStat = cte.Assinar(paramxml, TAG_A_SER_ASSINADO, nomeCertificado, ref XMLAssinado, ref msgResultado);
			if (cStat != 0) { return false; }

			

			string msgRetornoSalvar;
			bool ret = ManipulaArquivo.gravarArquivo(out msgRetornoSalvar, XMLAssinado, arquivoXMLPathOrigem);
			if (!ret) 
			{ 
				// The save error is appended to the signing message with a '|' separator.
				msgResultado = String.Join("|", msgResultado, msgRetornoSalvar); 
				return false; 
			}

			return true;
		}

		private bool ValidaParametros(string arquivoXMLPathOrigem, ref string msgResultado)
		{
			// Confere se o arquivo com o XML a ser assinado existe
			if (!System.IO.File.Exists(arquivoXMLPathOrigem))
			{
				msgResultado = "CTeAssinaro arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
				return true;
			}//o arquivo xml a ser assinado não foi localizado

			return false;
		}
	}
}
