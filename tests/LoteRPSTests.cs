/*
 * Builds NFS-e RPS batches from line-based text and from JSON, then parses the output with
 * XmlDocument to check the root element, totals and the number of XML signatures. Each text line
 * is one RPS made of path=value fields joined by '|', with the path naming nested elements. Some
 * tests pass the produced XML to NFeDLL.ValidarAssinatura, and one also sends the JSON-built batch
 * through EnviaLoteRPSAssinc.
 */
using System.Xml;
using Garlerex.Servicos.NFSe;
using NFe_DLL.Dll;
using NFSe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class LoteRPSTests
    {
        /// <summary>
        /// Two RPS with the same series and municipal registration; their values 100.50 and 20 add
        /// up to the 120.50 total expected in the São Paulo test.
        /// </summary>
        private const string Texto =
            "IdentificacaoRps/Numero=1|IdentificacaoRps/Serie=A|DataEmissao=2024-01-10|ValorServicos=100.50|Prestador/InscricaoMunicipal=12345\n" +
            "IdentificacaoRps/Numero=2|IdentificacaoRps/Serie=A|DataEmissao=2024-01-12|ValorServicos=20|Prestador/InscricaoMunicipal=12345\n";

        public LoteRPSTests()
        {
            Ambiente.Pasta();
        }

        private static XmlDocument Ler(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        private static int Assinaturas(XmlDocument doc)
        {
            // Counts Signature elements only in the XML-DSig namespace, whatever prefix they use.
            return doc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#").Count;
        }

        [Fact]
        public void GerarLoteRPSMontaEAssinaLoteABRASF10()
        {
            string cert = "";
            Assert.True(new NFSeDLL().GerarLoteRPS("3550308", ref cert, Texto, out string xml, "7", out int cStat, out string msg,
                                                   out string erros, ""));
            Assert.Equal(5800, cStat);
            XmlDocument doc = Ler(xml);
            Assert.Equal("EnviarLoteRpsEnvio", doc.DocumentElement.Name);
            // The Cnpj is not in the text lines, so it must come from outside this input.
            Assert.Equal("11222333000181", doc.GetElementsByTagName("Cnpj")[0].InnerText);
            Assert.Equal(2, doc.GetElementsByTagName("InfRps").Count);
            Assert.Equal("2", doc.GetElementsByTagName("Numero")[1].InnerText);
            Assert.Equal(3, Assinaturas(doc));

            // The same XML must pass the NFe signature validator with status 5600.
            new NFeDLL().ValidarAssinatura(xml, out msg, out string titular, out string cnpj, out string serie, out string emissor,
                                           out string inicio, out string fim, out cStat);
            Assert.Equal(5600, cStat);
        }

        [Fact]
        public void GerarLoteRPSComTextoOuTipoErradoFalha()
        {
            NFSeDLL nfse = new NFSeDLL();
            string cert = "";
            // The second line has no '=', and the error list must name it by line number and
            // quoted text.
            Assert.False(nfse.GerarLoteRPS("3550308", ref cert, "Numero=1\nNumero2\n", out string xml, "7", out int cStat,
                                           out string msg, out string erros, ""));
            Assert.Equal(5801, cStat);
            Assert.Contains("Linha 2: 'Numero2'", erros);

            // With valid text, the last argument 9 must be rejected as a batch type, as the
            // message shows.
            Assert.False(nfse.GerarLoteRPS_v2("3550308", ref cert, Texto, out xml, "7", out cStat, out msg, out erros, "", "9"));
            Assert.Contains("tipoLote '9' inválido", msg);
        }

        [Fact]
        public void GerarLoteRPSv2MontaLoteSincronoABRASF2()
        {
            string cert = "";
            Assert.True(new NFSeDLL().GerarLoteRPS_v2("3550308", ref cert, Texto, out string xml, "8", out int cStat, out string msg,
                                                      out string erros, "", "2"));
            XmlDocument doc = Ler(xml);
            Assert.Equal("EnviarLoteRpsSincronoEnvio", doc.DocumentElement.Name);
            Assert.Equal("2.03", ((XmlElement)doc.GetElementsByTagName("LoteRps")[0]).GetAttribute("versao"));
            Assert.Equal("12345", doc.GetElementsByTagName("InscricaoMunicipal")[0].InnerText);
            Assert.Equal(2, doc.GetElementsByTagName("InfDeclaracaoPrestacaoServico").Count);
            Assert.Equal(3, Assinaturas(doc));
        }

        [Fact]
        public void GerarLoteRPSSP2MontaPedidoDeSaoPaulo()
        {
            string cert = Ambiente.NomeCertificado;
            Assert.True(new NFSeDLL().GerarLoteRPSSP2("3550308", ref cert, Texto, out string xml, "1", out int cStat, out string msg,
                                                      "11.222.333/0001-81", out string erros, ""));
            XmlDocument doc = Ler(xml);
            Assert.Equal("PedidoEnvioLoteRPS", doc.DocumentElement.Name);
            Assert.Equal("11222333000181", doc.GetElementsByTagName("CNPJ")[0].InnerText);
            // dtInicio must match the first line's emission date, and ValorTotalServicos is 100.50
            // + 20 = 120.50.
            Assert.Equal("2024-01-10", doc.GetElementsByTagName("dtInicio")[0].InnerText);
            Assert.Equal("120.50", doc.GetElementsByTagName("ValorTotalServicos")[0].InnerText);
            Assert.Equal(2, doc.GetElementsByTagName("RPS").Count);
            // The signature must be the last child of the root element.
            Assert.Equal("Signature", doc.DocumentElement.LastChild.LocalName);
        }

        [Fact]
        public void GerarLoteRPSDSFMontaEAssinaOLote()
        {
            // DSF uses other field names; the item values 800.00 and 1200.00 must total 2000.00,
            // and the single deduction gives 30.50.
            string texto = "NumeroRPS=1|DataEmissaoRPS=2024-01-10|Itens/Item/ValorTotal=800.00|Deducoes/Deducao/ValorDeduzir=30.50\n" +
                           "NumeroRPS=2|DataEmissaoRPS=2024-01-12|Itens/Item/ValorTotal=1200.00\n";
            Assert.True(new NFSeDLL().GerarLoteRPSDSF("6291", "", texto, out string xml, "3", "11222333000181", "EMPRESA TESTE",
                                                      out int cStat, out string msg, out string erros, ""));
            XmlDocument doc = Ler(xml);
            Assert.Equal("ReqEnvioLoteRPS", doc.DocumentElement.LocalName);
            Assert.Equal("6291", doc.GetElementsByTagName("CodCidade")[0].InnerText);
            Assert.Equal("2", doc.GetElementsByTagName("QtdRPS")[0].InnerText);
            Assert.Equal("2000.00", doc.GetElementsByTagName("ValorTotalServicos")[0].InnerText);
            Assert.Equal("30.50", doc.GetElementsByTagName("ValorTotalDeducoes")[0].InnerText);
            // The batch signature references 'lote' plus the batch number 3 given above.
            Assert.Contains("<Reference URI=\"#lote3\">", xml);
        }

        [Fact]
        public void GerarLoteRPSV2JsonAssinaORpsEMontaOEnvio()
        {
            // One RPS in element form, where keys starting with '@' become attributes, including
            // the namespace and the Ids d1 and r1.
            string json = "{\"InfDeclaracaoPrestacaoServico\":{\"@xmlns\":\"http://www.abrasf.org.br/nfse.xsd\",\"@Id\":\"d1\"," +
                          "\"Rps\":{\"@Id\":\"r1\",\"IdentificacaoRps\":{\"Numero\":\"1\"}},\"Competencia\":\"2024-01-10\"," +
                          "\"Prestador\":{\"CpfCnpj\":{\"Cnpj\":\"11222333000181\"},\"InscricaoMunicipal\":\"12345\"}}}";
            string xml = new GeraLoteRPSV2Json().GerarLoteRPSV2Json("3550308", Ambiente.NomeCertificado, "9", json);
            XmlDocument doc = Ler(xml);
            Assert.Equal("EnviarLoteRpsEnvio", doc.DocumentElement.Name);
            Assert.Equal("9", doc.GetElementsByTagName("NumeroLote")[0].InnerText);
            Assert.Equal("11222333000181", doc.GetElementsByTagName("Cnpj")[0].InnerText);
            Assert.Equal("12345", doc.GetElementsByTagName("InscricaoMunicipal")[0].InnerText);
            // The signature references the Rps Id r1 rather than the declaration Id d1, and the
            // whole document holds two signatures.
            Assert.Contains("<Reference URI=\"#r1\">", xml);
            Assert.Equal(2, Assinaturas(doc));
            Assert.Equal(1, doc.GetElementsByTagName("LoteRps").Count);
            XmlNode rps = doc.GetElementsByTagName("ListaRps")[0].FirstChild;
            // The JSON root ends up wrapped in an Rps element inside ListaRps.
            Assert.Equal("Rps/InfDeclaracaoPrestacaoServico", rps.Name + "/" + rps.FirstChild.Name);

            new NFeDLL().ValidarAssinatura(xml, out string msg, out string titular, out string cnpj, out string serie, out string emissor,
                                           out string inicio, out string fim, out int cStat);
            Assert.True(cStat == 5600, msg);

            string arquivo = System.IO.Path.Combine(Ambiente.Pasta(), "lote.xml");
            System.IO.File.WriteAllText(arquivo, xml);
            // The send call takes file paths, so the batch is written first; the response path is
            // the same name plus '.ret'.
            new NFSeDLL().EnviaLoteRPSAssinc("3550308", Ambiente.NomeCertificado, 2, "2.03", arquivo, arquivo + ".ret", out cStat, ref msg, "11222333000181",
                                             out string nrLote, out string dtRecebimento, out string protocolo, out string lista, "", "", "", "");
            Assert.True(cStat == 5000, msg);

            // An unknown certificate name must give an empty string rather than an exception.
            Assert.Equal("", new GeraLoteRPSV2Json().GerarLoteRPSV2Json("3550308", "CN=NAO EXISTE", "9", json));

            // Prestador identificado pelo CPF: o lote leva o mesmo CPF.
            xml = new GeraLoteRPSV2Json().GerarLoteRPSV2Json("3550308", Ambiente.NomeCertificado, "10",
                json.Replace("{\"Cnpj\":\"11222333000181\"}", "{\"Cpf\":\"52998224725\"}"));
            // The expected prefix fixes the element order: the version attribute, then NumeroLote,
            // then CpfCnpj with Cpf.
            Assert.Contains("<LoteRps versao=\"2.03\"><NumeroLote>10</NumeroLote><CpfCnpj><Cpf>52998224725</Cpf></CpfCnpj>", xml);
        }
    }
}
