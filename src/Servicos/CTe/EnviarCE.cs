/*
 * Sends a delivery-proof event for a CT-e, taking all its inputs and returning all its results as
 * one XML string. CTeEnviarCE parses the string into a tParams struct, validates it, resolves the
 * certificate and builds the infEntrega group from the NF-e keys through GrupoInfEntrega. It then
 * encodes the proof file in base64 and hashes it together with the CT-e key before calling the
 * helper's EnviaCECTE. Every exit after parsing rewrites the same ref string with ConverteToXML,
 * so callers read results from the string they passed in.
 */
namespace Garlerex.Servicos.CTe
{
	using System;
	using System.Globalization;
	using System.Xml;
	using System.Xml.Linq;
	using global::Util;

	internal class EnviarCE
	{		
		private CTe_Util.Util cte = new CTe_Util.Util();

		/// <summary>
		/// The ref string is both input and output. It comes in as an XML document whose root
		/// children name the parameters, and goes out as a Param document holding cStat, the
		/// messages, the protocol data and the response XML.
		/// </summary>
		internal bool CTeEnviarCE(ref string XmlvParams)
		{
			// Malformed XML makes LoadXml throw before anything is written back, so in that case
			// the caller's string is left unchanged.
			tParams vParam = TraformarStringXmlToStruct(XmlvParams);

			// The result fields are reset after parsing, so values sent in under the same names do
			// not reach the result.
			vParam.msgDados = "";
			vParam.msgRetWS = "";
			vParam.msgResultado = "";
			vParam.msgResultSalvaArq = "";
			vParam.nroProtocoloCE = "";
			vParam.dhProtocoloCE = "";
			vParam.XMLRet = "";
			vParam.hashEntrega = "";
			vParam.cStat = 0;
			vParam.cStatSalvaArq = 0;

			// Valida os parâmetros recebidos
			if (ValidaEnviarCE(vParam.arqXMLPathCompletoSalva, vParam.tpAmb, ref vParam.msgResultado, vParam.siglaWS, vParam.versao, "EnviaCECTE:", vParam.chCTe, vParam.dhHashEntrega, vParam.pathComprovanteEntrega)) { vParam.cStat = -1; XmlvParams = ConverteToXML(vParam); return false; }

			// Se o nome do certificado não foi informado, verifica se existe apenas um certificado instalado.
			// Se existir apenas 1 deve ser usado.
			if (String.IsNullOrEmpty(vParam.nomeCertificado) && this.cte.PegaNomeCertificado(ref vParam.nomeCertificado, ref vParam.msgResultado) > 1) { XmlvParams = ConverteToXML(vParam); return false; }

			// Gera o grupo de informações de entrega do documento
			GrupoInfEntrega infEntrega = new GrupoInfEntrega();
			// InfEntrega assigns msgResultado and cStat as out arguments, so any message left by
			// the certificate lookup is replaced. It gives cStat 0 with a success message, or -99
			// at the first key that is not 44 characters long.
			string infEntregaDocumentos = infEntrega.InfEntrega("EnviaCECTE:", vParam.chavesNFeEntrega, out vParam.msgResultado, out vParam.cStat);
			// -99 is the only failure code InfEntrega produces.
			if (vParam.cStat == -99) { XmlvParams = ConverteToXML(vParam); return false; }

			// Gera a codificação para o hash da entrega
			string arquivoComprovanteEntrega = cte.encodeBase64(vParam.pathComprovanteEntrega, ref vParam.cStat, ref vParam.msgResultado);
			// encodeBase64 reads the file at pathComprovanteEntrega, whose existence validation
			// has already confirmed. Any status other than 7340 ends the call, so 7340 is the
			// value taken as success here; the message encodeBase64 set is returned as it stands.
			if (vParam.cStat != 7340) { XmlvParams = ConverteToXML(vParam); return false; }
			
			// Gera o hash SHA1 da entrega e a concatenação das informações dos documentos
			vParam.hashEntrega = this.cte.calcSha1(vParam.chCTe + arquivoComprovanteEntrega);

			// Envia o XML ao web service da SEFAZ
			vParam.XMLRet = this.cte.EnviaCECTE(vParam.siglaWS, vParam.tpAmb, vParam.nomeCertificado, vParam.versao, ref vParam.msgDados, ref vParam.msgRetWS, ref	vParam.cStat, ref vParam.msgResultado, vParam.nroCECTe, vParam.chCTe, vParam.nProtCTe, vParam.dhEntrega, vParam.nDocRecebeu, vParam.xNome, vParam.latitude, vParam.longitude, vParam.hashEntrega, vParam.dhHashEntrega, infEntregaDocumentos, vParam.dhEvento, ref vParam.nroProtocoloCE, ref vParam.dhProtocoloCE, vParam.proxy, vParam.usuario, vParam.senha, vParam.licenca);
			// Only status 135 writes the response XML to arqXMLPathCompletoSalva. cStatSalvaArq is
			// 1 after a successful write and 0 otherwise, including when no write was tried.
			if (vParam.cStat == 135)
			{
				bool ret = ManipulaArquivo.gravarArquivo(out vParam.msgResultSalvaArq, vParam.XMLRet, vParam.arqXMLPathCompletoSalva);
				vParam.cStatSalvaArq = ret ? 1 : 0;
			}

			XmlvParams = ConverteToXML(vParam);

			// True means the web service was called, not that the event was accepted; the caller
			// checks cStat inside the returned XML.
			return true;
		}

		/// <summary>
		/// Função para validar os parâmetros da função CTeEnviarCE
		/// </summary>
		private bool ValidaEnviarCE(string arqXMLPathCompletoSalvar, int tipoAmbiente, ref string msgResultado, string siglaWS, string versao, string NOME_FUNCAO, string chaveCTe, string dhHashEntrega, string pathComprovanteEntrega)
		{
			// Checks stop at the first failure. The caller then sets cStat to -1, so all of these
			// share one code and differ only in their message.
			if (String.IsNullOrEmpty(arqXMLPathCompletoSalvar)) { msgResultado = NOME_FUNCAO + "Não foi informado o caminho do arquivo de retorno."; return true; }
			// A bare file name has an empty directory part and is rejected. A trailing separator
			// passes this check but is caught on the next line.
			if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arqXMLPathCompletoSalvar))) { msgResultado = NOME_FUNCAO + "o caminho informado no parâmetro '" + arqXMLPathCompletoSalvar + "' não é válido."; return true; }
			if (arqXMLPathCompletoSalvar.EndsWith("\\")) { msgResultado = NOME_FUNCAO + " nome do arquivo " + arqXMLPathCompletoSalvar + " não é válido."; return true; }
			// The proof file must exist at this point because CTeEnviarCE later encodes and hashes
			// its contents.
			if (String.IsNullOrEmpty(pathComprovanteEntrega) || !System.IO.File.Exists(pathComprovanteEntrega)) { msgResultado = NOME_FUNCAO + " O caminho do arquivo com a imagem do comprovante de entrega, não é válido ou não foi informado! (" + pathComprovanteEntrega + ")"; return true; }
			if (tipoAmbiente < 1 || tipoAmbiente > 2) { msgResultado = NOME_FUNCAO + "O parâmetro iAmbiente deve ser 1 (Produção) ou 2 (Homologação)."; return true; }
			if (String.IsNullOrEmpty(siglaWS)) { msgResultado = NOME_FUNCAO + "a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS."; return true; }
			if (String.IsNullOrEmpty(versao)) { msgResultado = NOME_FUNCAO + "parâmetro 'sVersão' é obrigatório."; return true; }
			if (String.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44) { msgResultado = NOME_FUNCAO + "A chave da CTe não é válida. A chave deve ter exatamente 44 dígitos."; return true; }
			// Only the 25-character length of dhHashEntrega is checked, matching the pattern
			// AAAA-MM-DDThh:mm:ss-hh:mm; the text itself is not parsed.
			if (String.IsNullOrEmpty(dhHashEntrega) || dhHashEntrega.Length != 25) { msgResultado = NOME_FUNCAO + " A data da entrega não está em um formato válido. O formato é AAAA-MM-DDThh:mm:ss-hh:mm!"; return true; }

			return false;
		}

		/// <summary>
		/// Função para converter os dados passado via XML em um struct, evitando 
		/// a necessidade de declarar uma extensa relação de argumentos.
		/// </summary>
		private tParams TraformarStringXmlToStruct(string paramsXml)
		{
			// Fields whose elements are absent keep their defaults, null for strings and 0 for
			// numbers. The validation that follows treats null strings as empty.
			tParams ret = new tParams();
			XmlDocument doc = new XmlDocument();
			// With whitespace preserved, the line breaks and indentation between elements also
			// become child nodes. Their names start with '#', so they fall through to the default
			// case.
			doc.PreserveWhitespace = true;

			doc.LoadXml(paramsXml);

			// The parameter element is the root, whether or not a declaration or a line break
			// comes first.
			var param = doc.DocumentElement;

			// Only direct children of the root are read, and the root's own name is not checked.
			// If a name appears twice, the later element wins.
			for (int i = 0; i < param.ChildNodes.Count; i++)
			{
				var name = param.ChildNodes[i].Name;
				// InnerText joins all the text below the element, so a parameter wrapped in nested
				// markup still yields its text.
				var val = param.ChildNodes[i].InnerText;
				val = val.Trim();

				switch (name)
				{
					case "siglaWS":
						ret.siglaWS = val.Trim();
						break;
					case "tpAmb":
						// A tpAmb that is not an integer stays 0 and is then rejected by the
						// 1-or-2 check in ValidaEnviarCE. A non-numeric nroCECTe likewise stays 0
						// and is passed to EnviaCECTE as 0.
						if (int.TryParse(val, out int tpAmb))
							ret.tpAmb = tpAmb;
						break;
					case "nomeCertificado":
						ret.nomeCertificado = val.Trim();
						break;
					case "versao":
						ret.versao = val.Trim();
						break;
					case "arqXMLPathCompletoSalva":
						ret.arqXMLPathCompletoSalva = val.Trim();
						break;
					case "nroCECTe":
						if (int.TryParse(val, out int nroCECTe))
							ret.nroCECTe = nroCECTe;
						break;
					case "chCTe":
						ret.chCTe = val.Trim();
						break;
					case "nProtCTe":
						ret.nProtCTe = val.Trim();
						break;
					case "dhEntrega":
						ret.dhEntrega = val.Trim();
						break;
					case "nDocRecebeu":
						ret.nDocRecebeu = val.Trim();
						break;
					case "xNome":
						ret.xNome = val.Trim();
						break;
					case "latitude":
						// A comma or a period is taken as the decimal separator, whatever the
						// machine locale. A failed parse leaves 0.
						if (double.TryParse(val.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude))
							ret.latitude = latitude;
						break;
					// For example, "-46,63" becomes "-46.63" and parses to -46.63. "1.234,5"
					// becomes "1.234.5" and fails to parse, leaving 0.
					case "longitude":
						if (double.TryParse(val.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
							ret.longitude = longitude;
						break;
					case "dhHashEntrega":
						ret.dhHashEntrega = val.Trim();
						break;
					case "chavesNFeEntrega":
						ret.chavesNFeEntrega = val.Trim();
						break;
					case "dhEvento":
						ret.dhEvento = val.Trim();
						break;
					case "proxy":
						ret.proxy = val.Trim();
						break;
					case "usuario":
						ret.usuario = val.Trim();
						break;
					case "senha":
						ret.senha = val.Trim();
						break;
					case "licenca":
						ret.licenca = val.Trim();
						break;
					case "hashEntrega":
						ret.hashEntrega = val.Trim();
						break;
					case "pathComprovanteEntrega":
						ret.pathComprovanteEntrega = val.Trim();
						break;
					// Unknown names are ignored without error, including the '#whitespace' and
					// '#comment' nodes.
					default:
						break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Função para converter o struct de retono contendo os dados processados pelo WS em XML
		/// </summary>
		private string ConverteToXML(tParams vParams)
		{
			// A null string field, such as a message never set, yields an empty element. XMLRet is
			// stored as escaped text rather than nested elements, so the caller must read that
			// element's inner text to get the response XML back.
			var retXML = new XDocument(new XElement("Param",
				new XElement("cStat", vParams.cStat),
				new XElement("nomeCertificado", vParams.nomeCertificado),
				new XElement("hashEntrega", vParams.hashEntrega),
				new XElement("msgDados", vParams.msgDados),
				new XElement("msgRetWS", vParams.msgRetWS),
				new XElement("msgResultado", vParams.msgResultado),
				new XElement("nroProtocoloCE", vParams.nroProtocoloCE),
				new XElement("dhProtocoloCE", vParams.dhProtocoloCE),
				new XElement("cStatSalvaArq", vParams.cStatSalvaArq),
				new XElement("msgResultSalvaArq", vParams.msgResultSalvaArq),
				new XElement("XMLRet", vParams.XMLRet)
			));
			// XDocument.ToString writes indented XML with no declaration.
			return retXML.ToString();
		}

		/// <summary>
		/// Because tParams is a struct held as one local in CTeEnviarCE, its fields can be passed
		/// by ref and out directly to the helper calls. ConverteToXML receives a copy.
		/// </summary>
		private struct tParams
		{
			public string siglaWS;
			public int tpAmb;
			public string nomeCertificado;
			public string versao;
			public string arqXMLPathCompletoSalva;
			public int nroCECTe;
			public string chCTe;
			public string nProtCTe;
			public string dhEntrega;
			public string nDocRecebeu;
			public string xNome;
			public double latitude;
			public double longitude;
			public string dhHashEntrega;
			public string chavesNFeEntrega;
			public string dhEvento;
			public string proxy;
			public string usuario;
			public string senha;
			public string licenca;
			public string pathComprovanteEntrega;

			/// <summary>
			/// The fields from here on carry results. ConverteToXML writes these back, plus
			/// nomeCertificado.
			/// </summary>
			public string msgDados;
			public string msgRetWS;
			public int cStat;
			public int cStatSalvaArq;
			public string msgResultado;
			public string msgResultSalvaArq;
			public string XMLRet;
			public string hashEntrega;
			public string nroProtocoloCE;
			public string dhProtocoloCE;
		}
	}
}
