/*
 * Builds the infEntrega XML fragment from a '|'-separated list of NF-e keys. The whole list is
 * rejected at the first key that is not 44 characters long.
 */
namespace Garlerex.Servicos.CTe
{
	using System;
	using System.Xml.Linq;

	internal class GrupoInfEntrega
	{
		public string InfEntrega(string NOME_FUNCAO, string chavesNFe, out string msgResultado, out int cStat)
		{
			string infEntrega = "";
			// An empty string splits into one empty key, which fails. A trailing '|' adds an empty
			// key, which also fails.
			string[] arrayChavesNFe = chavesNFe.Split('|');
			for (int i = 0; i < arrayChavesNFe.Length; i++)
			{
				if (arrayChavesNFe[i].Length != 44)
				{
					cStat = -99;
					msgResultado = NOME_FUNCAO + " a chave NF-e " + arrayChavesNFe[i] + " informada não é válida!";
					return "";
				}

				var grupoInfEntrega = new XElement("infEntrega",
					new XElement("chNFe", arrayChavesNFe[i]));
				
				// Groups are joined with no wrapper; two valid keys give two infEntrega elements
				// one after the other.
				infEntrega += grupoInfEntrega.ToString();
			}

			cStat = 0;
			msgResultado = NOME_FUNCAO + "Grupo infEntrega gerado com sucesso.";
			return infEntrega;
		}
	}
}
