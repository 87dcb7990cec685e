namespace Garlerex.Servicos.CTe
{
	using System;
	using global::Util;

	internal class Buscar
	{		
		private CTe_Util.Util cte = new CTe_Util.Util();

		/// <summary>
		/// Returns true only for status 100 or 301 to 306, and then saves the returned XML over
		/// arquivoXML. All other statuses return false.
		/// </summary>
		internal bool CTeBuscar(string arquivoXML, string siglaWS, int tpAmbiente, string UF, string nrReciboEnvio, out string nrProtAutorizacao, 
										out string dtAutorizacao, string nomeCertificado, string versaoXML, out string msgDados, out string msgRetWS, 
										out string msgResultado, out int cStat, 
										string proxy, string usuario, string senha, string licencaDLL)
		{
			string XMLRetorno = "";
			cStat = 0;
			dtAutorizacao = "";
			msgDados = "";
			msgResultado = "";
			msgRetWS = "";
			nrProtAutorizacao = "";
			licencaDLL = licencaDLL.Trim();
			nomeCertificado = nomeCertificado.Trim();
			nrReciboEnvio = nrReciboEnvio.Trim();
			proxy = proxy.Trim();
			senha = senha.Trim();
			siglaWS = siglaWS.Trim();
			UF = UF.Trim();
			usuario = usuario.Trim();

			// Valida os parâmetros recebidos
			if (ValidaParametros("CTeBuscar:", arquivoXML, siglaWS, versaoXML, tpAmbiente, UF, ref msgResultado, ref cStat)) { return false; }

			// Lê o XML com a CTe da nota a ser verificada
			string xmlCTe = System.IO.File.ReadAllText(arquivoXML);

			// Se o nome do certificado não foi informado, verifica se existe apenas um certificado instalado.
			// Se existir apenas 1 deve ser usado.
			if (String.IsNullOrEmpty(nomeCertificado) && cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 1) { return false; }


			// Chama a função passando os parâmetros recebidos e se o resultado for diferente de 0 (zero) sai fora 
			// retornando para a função chamadora false informando o erro
			cStat = cte.BuscaCTe(siglaWS, tpAmbiente, UF, ref xmlCTe, ref nrReciboEnvio, ref XMLRetorno, ref nrProtAutorizacao, ref 
											dtAutorizacao, nomeCertificado, versaoXML, ref msgDados, ref msgRetWS, ref msgResultado, proxy, usuario, senha, licencaDLL);

			// Se o status da nota for de autorizado (100) ou denegada (301 a 306), entao
			if (cStat == 100 || (cStat >= 301 && cStat <= 306))
			{
				string msgRetornoSalvar;
				// The save result is not checked, and true is returned even if writing fails. Only
				// the message reports the failure.
				ManipulaArquivo.gravarArquivo(out msgRetornoSalvar, XMLRetorno, arquivoXML);
				msgResultado = String.Join(". ", msgResultado, msgRetornoSalvar);
				return true;
			}
			return false;
		}

		private bool ValidaParametros(string NOME_FUNCAO, string arquivoXML, string siglaWS, string versaoXML, int tpAmbiente, string UF, ref string msgResultado, ref int cStat )
		{
			// Confere se o arquivo com o XML existe
			if (!System.IO.File.Exists(arquivoXML))
			{
				msgResultado = NOME_FUNCAO + "o arquivo XML '" + arquivoXML + "' informado não foi localizado. Verifique se o caminho é válido!";
				cStat = -3;
				return true;
			}//o arquivo com o documento da CTe a ser verificado não foi localizado

			// Confere se a sigla do WS foi informada
			if (string.IsNullOrEmpty(siglaWS)) 
			{
				msgResultado = NOME_FUNCAO + "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
				cStat = -4;
				return true;
			}//nenhuma sigla de web service foi informada

			// Confere se a versão do XML foi informada
			if (string.IsNullOrEmpty(versaoXML)) 
			{
				msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Entre em contato com o administrador do sistema.";
				return true;
			}//não foi informada a versão do XML

			// Verifica se o ambiente é válido, ou seja, 1 (produção) ou 2 (homologação)
			if (tpAmbiente != 1 && tpAmbiente != 2) 
			{
				msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
				return true;
			}//código do tipo de ambiente é inválido          

			if (string.IsNullOrEmpty(UF)) 
			{
				msgResultado = NOME_FUNCAO + " o parâmetro {sUF} é obrigatóri0.";
				return true;
			} //a UF do parâmetro não foi informada

			return false;
		}
	}
}
