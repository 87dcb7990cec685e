// Stand-in for the DANFE and DACTE renderers of the outside libraries NFe_Util_2G and CTe_Util: instead of
// the printed layout, a one-page PDF 1.4, written by hand, lists the document's access key, issuer and total.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Comum
{
    /// <summary>
    /// PDF de uma página com o resumo do documento fiscal, gravado onde as opções mandam.
    /// </summary>
    internal static class Pdf
    {
        /// <summary>
        /// Grava o resumo (chave, emitente e total) do documento cujo grupo principal é
        /// <paramref name="tagInf"/> (infNFe, infCte). O arquivo é o de "[ARQUIVO=...]", ou o Id do
        /// documento + ".pdf", dentro da pasta de "[PASTA=...]" quando há uma. Devolve false com a
        /// mensagem quando o XML não é do documento ou o arquivo não pode ser gravado.
        /// </summary>
        public static bool GravarResumo(XmlDocument doc, string titulo, string tagInf, string tagTotal, string opcoes,
            out string msg)
        {
            XmlElement inf = doc.SelectSingleNode("//*[local-name()='" + tagInf + "']") as XmlElement;
            if (inf == null)
            {
                msg = "O XML não contém o grupo " + tagInf + ".";
                return false;
            }

            string id = inf.GetAttribute("Id");
            XmlNode emit = inf.SelectSingleNode("*[local-name()='emit']");
            List<string> linhas = new List<string>
            {
                titulo,
                "Chave de acesso: " + id.TrimStart('N', 'F', 'C', 'T', 'e'),
                "Emitente: " + Texto(emit, "xNome") + " - CNPJ " + Texto(emit, "CNPJ"),
                "Valor total: " + Texto(inf, tagTotal)
            };

            string arquivo = Opcao(opcoes, "ARQUIVO");
            string caminho = Path.Combine(Opcao(opcoes, "PASTA"), arquivo == "" ? id + ".pdf" : arquivo);
            try
            {
                File.WriteAllBytes(caminho, Montar(linhas));
            }
            catch (Exception ex)
            {
                msg = "Falha ao gravar o PDF " + caminho + ": " + ex.Message;
                return false;
            }
            msg = "PDF gravado em " + caminho;
            return true;
        }

        /// <summary>
        /// Valor de uma opção "[NOME=valor]", sem espaços nas pontas, ou "" quando ela não existe.
        /// </summary>
        private static string Opcao(string opcoes, string nome)
        {
            int ini = opcoes.IndexOf("[" + nome + "=", StringComparison.OrdinalIgnoreCase);
            if (ini < 0)
                return "";
            ini += nome.Length + 2;
            int fim = opcoes.IndexOf(']', ini);
            return (fim < 0 ? opcoes.Substring(ini) : opcoes.Substring(ini, fim - ini)).Trim();
        }

        private static string Texto(XmlNode no, string tag)
        {
            XmlNode achado = no?.SelectSingleNode(".//*[local-name()='" + tag + "']");
            return achado == null ? "" : achado.InnerText;
        }

        /// <summary>
        /// PDF 1.4 mínimo: catálogo, páginas, uma página A4, fonte Helvetica e um conteúdo com uma
        /// linha de texto por item, seguido da tabela xref e do trailer.
        /// </summary>
        private static byte[] Montar(List<string> linhas)
        {
            StringBuilder conteudo = new StringBuilder("BT /F1 12 Tf 16 TL 50 800 Td\n");
            foreach (string linha in linhas)
                conteudo.Append('(').Append(linha.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            conteudo.Append("ET");

            string[] objetos =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + conteudo.Length + " >>\nstream\n" + conteudo + "\nendstream"
            };

            // Latin-1 coincide com a WinAnsiEncoding nas letras acentuadas, e cada caractere é um byte.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            MemoryStream pdf = new MemoryStream();
            void Escrever(string texto)
            {
                byte[] b = latin1.GetBytes(texto);
                pdf.Write(b, 0, b.Length);
            }

            Escrever("%PDF-1.4\n");
            StringBuilder xref = new StringBuilder("xref\n0 " + (objetos.Length + 1) + "\n0000000000 65535 f \n");
            for (int i = 0; i < objetos.Length; i++)
            {
                xref.Append(pdf.Position.ToString("0000000000")).Append(" 00000 n \n");
                Escrever((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            long inicioXref = pdf.Position;
            Escrever(xref + "trailer\n<< /Size " + (objetos.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + inicioXref + "\n%%EOF\n");
            return pdf.ToArray();
        }
    }
}
