/*
 * Builds a processed CT-e document from a local XML file and saves it to a destination path.
 * CriarProcCTeLocal validates both paths and the WS acronym, then resolves a certificate name if
 * needed. It reads the whole source file and passes its text to CriaProcCTe, writing the returned
 * string only when cStat is 6201 or 6217. Both paths are ref parameters, so callers get back their
 * trimmed forms.
 */
using System.IO;

namespace Garlerex.Servicos.CTe
{
	class CriarProcCTe
	{
        CTe_Util.Util cte = new CTe_Util.Util();

		internal bool CriarProcCTeLocal(string siglaWS, ref string arquivoXMLPathOrigem, out string protocolo, out int cStat, string nomeCertificado, out string msgResultado, out string procCTe, ref string arquivoXMLPathDestino, string proxy, string usuario, string senha)
		{
			protocolo = "";
			cStat = 0;
			msgResultado = "";
			procCTe = "";

			siglaWS = siglaWS.Trim();
			arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
			arquivoXMLPathDestino = arquivoXMLPathDestino.Trim();
			nomeCertificado = nomeCertificado.Trim();
			proxy = proxy.Trim();
			usuario = usuario.Trim();
			senha = senha.Trim();

			if (ValidaParametros(arquivoXMLPathOrigem, ref msgResultado, siglaWS, arquivoXMLPathDestino))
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

			// The whole file becomes one string. CriaProcCTe receives it by ref, so retEnviCTe may
			// differ after that call.
			StreamReader objReader = new StreamReader(arquivoXMLPathOrigem);
			string retEnviCTe = objReader.ReadToEnd();
			objReader.Close();

			string pdf = null;
			procCTe = cte.CriaProcCTe(siglaWS, ref retEnviCTe, ref protocolo, ref pdf, ref cStat, nomeCertificado, ref msgResultado, proxy, usuario, senha);

			// Any other cStat returns false before the write, with procCTe still holding whatever
			// CriaProcCTe returned.
			if (cStat != 6201 && cStat != 6217)
			{
				return false; //Retorna as mensagens de erro dos possíveis status de retorno
			}

			if (!global::Util.ManipulaArquivo.gravarArquivo(out string msgOutput, procCTe, arquivoXMLPathDestino))
			{                                                                
				// A failed write keeps the service message and appends the file error after a
				// pipe, for example "A|B".
				msgResultado = string.Join("|", msgResultado, msgOutput);
				return false;
			}
			return true;
		}

		private bool ValidaParametros(string arquivoXMLPathOrigem, ref string msgResultado, string siglaWS, string arquivoXMLPathDestino)
		{
			if (!File.Exists(arquivoXMLPathOrigem))
			{
				msgResultado = "CTeCriarProco arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
				return true;
			}
			if (string.IsNullOrEmpty(siglaWS))
			{
				msgResultado = "CTeCriarProc: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
				return true;
			}
			if (string.IsNullOrEmpty(arquivoXMLPathDestino))
			{
				msgResultado = "CTeCriarProc: local onde o arquivo XML será salvo não foi informado.";
				return true;
			}
			// For a bare file name Path.GetDirectoryName yields an empty string, and
			// Directory.Exists returns false for it, so the destination must include an existing
			// directory.
			if (!Directory.Exists(Path.GetDirectoryName(arquivoXMLPathDestino)))
			{
				msgResultado = "CTeCriarProc: o diretório '" + Path.GetDirectoryName(arquivoXMLPathDestino) + "' informado não foi localizado.";
				return true;
			}
			return false;
		}
	}
}
