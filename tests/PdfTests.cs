/*
 * Tests PDF generation for NF-e (DANFE) and CT-e (DACTE) documents. Each test writes a minimal XML
 * into the folder from Ambiente.Pasta() and calls the generator with that folder as the output. It
 * then reads the PDF back as text and checks that the access key, the emitter line and the total
 * appear in it. The failure tests check the exact status and message returned for an invalid
 * parameter or a missing input file.
 */
using System.IO;
using System.Text;
using CTe_DLL.DLL;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class PdfTests
    {
        /// <summary>
        /// Each key appears after an "NFe" or "CTe" prefix in the Id attribute, and the asserts
        /// expect the bare key in the PDF text.
        /// </summary>
        private const string ChaveNFe = "35240111222333000181550010000001231000001234";
        private const string ChaveCTe = "35240111222333000181570010000000451000000456";
        private readonly string pasta;

        public PdfTests()
        {
            pasta = Ambiente.Pasta();
        }

        /// <summary>
        /// ISO-8859-1 maps every byte to one character, so a binary PDF can be searched as a
        /// string, and accented text stored in Latin-1 matches the test literals.
        /// </summary>
        private static string Conteudo(string arquivo)
        {
            return File.ReadAllText(arquivo, Encoding.GetEncoding("ISO-8859-1"));
        }

        [Fact]
        public void NFeGerarPdfDANFEDeArquivoANSIGravaOPdfNaPasta()
        {
            // Arquivo gravado em ANSI: a leitura em UTF-8 falha (7908) e o DANFE é refeito com LeArquivoANSI.
            string xml = Path.Combine(pasta, "nfe.xml");
            // The file is written as code page 1252 but declares ISO-8859-1; the letters Ç and Ú
            // have the same bytes in both encodings.
            File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">" +
                "<infNFe Id=\"NFe" + ChaveNFe + "\" versao=\"4.00\"><emit><CNPJ>11222333000181</CNPJ><xNome>AÇÚCAR TESTE LTDA</xNome></emit>" +
                "<total><ICMSTot><vNF>150.00</vNF></ICMSTot></total></infNFe></NFe>", Encoding.GetEncoding(1252));

            bool ok = new NFeDLL().GerarPdfDANFE(xml, "", "S", "N", "N", "", "L", "[PASTA=" + pasta + "][ARQUIVO=danfe.pdf]",
                out int cStat, out string msg);

            Assert.True(ok);
            Assert.Equal(7900, cStat);
            string pdf = Conteudo(Path.Combine(pasta, "danfe.pdf"));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains(ChaveNFe, pdf);
            Assert.Contains("AÇÚCAR TESTE LTDA - CNPJ 11222333000181", pdf);
            Assert.Contains("150.00", pdf);
        }

        [Fact]
        public void NFeGerarPdfDANFEComQuadroReciboInvalidoFalha()
        {
            // "X" is rejected by the receipt-frame check, and the method returns false with that
            // message.
            bool ok = new NFeDLL().GerarPdfDANFE(Path.Combine(pasta, "nfe.xml"), "", "X", "N", "N", "", "L", "", out int cStat, out string msg);

            Assert.False(ok);
            Assert.Equal("NFeGeraDANFe: parâmetro sQuadroRecibo não foi informado ou é inválido. Deve ser informado 'S' ou 'I'.", msg);
        }

        [Fact]
        public void CTeGerarDACTeGravaOPdfNaPasta()
        {
            string xml = Path.Combine(pasta, "cte.xml");
            // No XML declaration and the default UTF-8 encoding, unlike the NF-e test.
            File.WriteAllText(xml, "<CTe xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCte Id=\"CTe" + ChaveCTe + "\" versao=\"4.00\">" +
                "<emit><CNPJ>11222333000181</CNPJ><xNome>EMPRESA TESTE LTDA</xNome></emit><vPrest><vTPrest>320.50</vTPrest></vPrest></infCte></CTe>");

            // Unlike the NF-e call, this returns an int status that is 0 on success, and the file
            // name and folder are separate arguments.
            int cStat = new CTeDLL().CTeGerarDACTe(xml, "", "", "", "dacte.pdf", pasta, "", 1, false, "", false, false, "", "", 0, "",
                false, false, false, "", "", out string msg);

            Assert.Equal(0, cStat);
            string pdf = Conteudo(Path.Combine(pasta, "dacte.pdf"));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains(ChaveCTe, pdf);
            Assert.Contains("EMPRESA TESTE LTDA - CNPJ 11222333000181", pdf);
            Assert.Contains("320.50", pdf);
        }

        [Fact]
        public void CTeGerarDACTeSemArquivoFalha()
        {
            // Both an empty path and a nonexistent one give -1, with the path quoted verbatim in
            // the message.
            int cStat = new CTeDLL().CTeGerarDACTe("", "", "", "", "dacte.pdf", pasta, "", 1, false, "", false, false, "", "", 0, "",
                false, false, false, "", "", out string msg);

            Assert.Equal(-1, cStat);
            Assert.Equal("CTeGeraDACTe: O arquivo '' não foi encontrado. Verifique se o caminho é válido!", msg);

            string falta = Path.Combine(pasta, "falta.xml");
            cStat = new CTeDLL().CTeGerarDACTe(falta, "", "", "", "dacte.pdf", pasta, "", 1, false, "", false, false, "", "", 0, "",
                false, false, false, "", "", out msg);
            Assert.Equal(-1, cStat);
            Assert.Equal("CTeGeraDACTe: O arquivo '" + falta + "' não foi encontrado. Verifique se o caminho é válido!", msg);
        }
    }
}
