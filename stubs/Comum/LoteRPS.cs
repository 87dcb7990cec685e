// Stand-in for the RPS batch text reading of the outside library NFSe_Util, whose text layout is not
// known: one RPS a line, "campo=valor" pairs split by "|", written from its callers.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Comum
{
    /// <summary>
    /// Leitura do texto do lote RPS e montagem dos elementos dos RPS.
    /// </summary>
    internal static class LoteRPS
    {
        /// <summary>
        /// Lê um RPS por linha, com pares campo=valor separados por "|". O campo pode ser um
        /// caminho de elementos, como Servico/Valores/ValorServicos. Cada erro vai para a lista.
        /// </summary>
        public static List<List<string[]>> Ler(string texto, List<string> erros)
        {
            List<List<string[]>> lista = new List<List<string[]>>();
            string[] linhas = texto.Split('\n');
            for (int n = 0; n < linhas.Length; n++)
            {
                if (linhas[n].Trim() == "")
                    continue;

                List<string[]> pares = new List<string[]>();
                foreach (string par in linhas[n].Split('|').Where(p => p.Trim() != ""))
                {
                    int i = par.IndexOf('=');
                    string campo = i < 0 ? "" : par.Substring(0, i).Trim();
                    if (campo.Split('/').Any(nome => !NomeValido(nome)))
                        erros.Add("Linha " + (n + 1) + ": '" + par.Trim() + "' não é um par campo=valor.");
                    else
                        pares.Add(new[] { campo, par.Substring(i + 1).Trim() });
                }
                lista.Add(pares);
            }

            if (lista.Count == 0)
                erros.Add("Nenhum RPS informado no texto do lote.");
            return lista;
        }

        private static bool NomeValido(string nome)
        {
            return nome != "" && XmlConvert.IsStartNCNameChar(nome[0]) && nome.All(XmlConvert.IsNCNameChar);
        }

        /// <summary>
        /// Acrescenta ao elemento os campos do RPS, no seu namespace, criando os grupos dos
        /// caminhos; campos seguidos do mesmo grupo ficam no mesmo elemento.
        /// </summary>
        public static void Campos(XmlElement destino, List<string[]> pares)
        {
            foreach (string[] par in pares)
            {
                XmlElement atual = destino;
                string[] nomes = par[0].Split('/');
                for (int i = 0; i < nomes.Length; i++)
                {
                    XmlElement ultimo = atual.LastChild as XmlElement;
                    if (i < nomes.Length - 1 && ultimo != null && ultimo.LocalName == nomes[i])
                        atual = ultimo;
                    else
                        atual = Filho(atual, nomes[i], destino.NamespaceURI);
                }
                atual.InnerText = par[1];
            }
        }

        public static string Valor(List<string[]> pares, string campo)
        {
            string[] par = pares.FirstOrDefault(p => p[0] == campo);
            return par == null ? "" : par[1];
        }

        public static XmlElement Filho(XmlNode pai, string nome, string ns, string texto = null)
        {
            XmlDocument doc = pai as XmlDocument ?? pai.OwnerDocument;
            XmlElement elemento = (XmlElement)pai.AppendChild(doc.CreateElement(nome, ns));
            if (texto != null)
                elemento.InnerText = texto;
            return elemento;
        }

        /// <summary>
        /// Parte comum dos cabeçalhos de São Paulo e DSF: transação, período das datas de
        /// emissão, quantidade de RPS e totais dos campos de serviços e deduções informados
        /// (São Paulo: ValorServicos e ValorDeducoes; DSF: ValorTotal dos itens e ValorDeduzir das deduções).
        /// </summary>
        public static void Cabecalho(XmlElement cabecalho, List<List<string[]>> lista, string campoData, string campoServicos, string campoDeducoes)
        {
            List<string> datas = lista.Select(p => Valor(p, campoData)).Where(d => d != "")
                                      .Select(d => d.Length > 10 ? d.Substring(0, 10) : d).OrderBy(d => d).ToList();
            Filho(cabecalho, "transacao", "", "true");
            Filho(cabecalho, "dtInicio", "", datas.FirstOrDefault() ?? "");
            Filho(cabecalho, "dtFim", "", datas.LastOrDefault() ?? "");
            Filho(cabecalho, "QtdRPS", "", lista.Count.ToString());
            Filho(cabecalho, "ValorTotalServicos", "", Soma(lista, campoServicos));
            Filho(cabecalho, "ValorTotalDeducoes", "", Soma(lista, campoDeducoes));
        }

        private static string Soma(List<List<string[]>> lista, string campo)
        {
            return lista.SelectMany(p => p).Where(p => p[0] == campo)
                        .Sum(p => decimal.TryParse(p[1], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal v) ? v : 0)
                        .ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
