/*
 * Tests the signing and validation calls of the NFe, CTe and NFSe wrappers on real files. Each
 * test writes its input into the fresh folder from Ambiente.Pasta, signs it with the test
 * certificate and checks the status codes together with the text of the messages. The signatures
 * of all three document kinds are checked by the same NFeDLL.ValidarAssinatura call, through
 * ConferirAssinatura, which is given either a file path or XML text. Failure cases pass blank or
 * missing inputs and expect false with a message, not an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CTe_DLL.DLL;
using NFe_DLL.Dll;
using NFSe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class AssinaturaTests
    {
        /// <summary>
        /// The 44-digit key is used both as the suffix of each document's Id and as the first QR
        /// code parameter, so a change here moves the expected Reference URI and hash with it.
        /// </summary>
        private const string Chave = "35240111222333000181650010000000011000000010";
        private readonly string pasta;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        public AssinaturaTests()
        {
            pasta = Ambiente.Pasta();
        }

        private string Arquivo(string nome, string conteudo)
        {
            string caminho = Path.Combine(pasta, nome);
            File.WriteAllText(caminho, conteudo);
            return caminho;
        }

        /// <summary>
        /// The smallest NF-e the calls accept: only ide and emit, with mod 65 and tpAmb 2 feeding
        /// the NFC-e QR code test.
        /// </summary>
        private static string NFe()
        {
            return "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe Id=\"NFe" + Chave + "\" versao=\"4.00\"><ide><cUF>35</cUF>" +
                   "<mod>65</mod><nNF>1</nNF><tpAmb>2</tpAmb></ide><emit><CNPJ>" + Ambiente.CNPJ + "</CNPJ></emit></infNFe></NFe>";
        }

        /// <summary>
        /// Only cStat is returned; the certificate details other than holder and CNPJ are
        /// discarded.
        /// </summary>
        private static int ConferirAssinatura(string xml, out string msg, out string titular, out string cnpj)
        {
            new NFeDLL().ValidarAssinatura(xml, out msg, out titular, out cnpj, out string serie, out string emissor, out string inicio,
                                           out string fim, out int cStat);
            return cStat;
        }

        [Fact]
        public void NFeAssinaEAssinaturaConfereAteSerAlterada()
        {
            string arquivo = Arquivo("nfe.xml", NFe());
            // Assinar writes the signed XML back into the same file (statusGravacao 0), which is
            // why the file, not only the returned text, is searched for the Reference.
            Assert.True(new NFeDLL().Assinar("infNFe", Ambiente.NomeCertificado, out int cStat, out string msg, out string assinado,
                                             out string msgGravacao, out int statusGravacao, arquivo));
            Assert.Equal(5300, cStat);
            Assert.Equal(0, statusGravacao);
            Assert.Contains("<Reference URI=\"#NFe" + Chave + "\">", File.ReadAllText(arquivo));

            Assert.Equal(5600, ConferirAssinatura(arquivo, out msg, out string titular, out string cnpj));
            Assert.Equal(Ambiente.Titular, titular);
            Assert.Equal(Ambiente.CNPJ, cnpj);

            // Changing nNF after signing leaves the digest unmatched, so validation falls from
            // 5600 to 5601.
            string alterado = Arquivo("alterada.xml", assinado.Replace("<nNF>1</nNF>", "<nNF>2</nNF>"));
            Assert.Equal(5601, ConferirAssinatura(alterado, out msg, out titular, out cnpj));
            Assert.Contains("inválida", msg);
        }

        [Fact]
        public void NFeAssinarSemTagEValidarAssinaturaSemXMLFalham()
        {
            // A single space as the tag counts as no tag.
            Assert.False(new NFeDLL().Assinar(" ", "", out int cStat, out string msg, out string assinado, out string msgGravacao,
                                              out int statusGravacao, Arquivo("nfe.xml", NFe())));
            Assert.Contains("informar a tag que será assinada", msg);

            // A blank sXML gives -4 rather than a signature code.
            Assert.Equal(-4, ConferirAssinatura(" ", out msg, out string titular, out string cnpj));
            Assert.Contains("sXML não foi informado", msg);
        }

        [Fact]
        public void NFCeAssinadaLevaQRCodeVersao2ELote()
        {
            string arquivo = Arquivo("nfce.xml", NFe());
            const string url = "https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode";
            Assert.True(new NFeDLL().AssinarNFCE400(arquivo, "", "000001", "CSC123", "200", url, "https://consulta.nfce", "1",
                                                    out string xml, out int cStat, out string msg, out string lote, out string urlNFCe));
            Assert.Equal(5300, cStat);

            // The parameters are the key, QR version 2, tpAmb 2 read from the XML and token
            // "000001" as 1. The hash is the SHA-1 of these parameters followed by the CSC, in
            // upper-case hex with the dashes of BitConverter removed.
            string parametros = Chave + "|2|2|1";
            string hash = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(parametros + "CSC123"))).Replace("-", "");
            Assert.Equal(url + "?p=" + parametros + "|" + hash, urlNFCe);
            string gravado = File.ReadAllText(arquivo);
            // infNFeSupl must sit between infNFe and Signature, and the signature must still
            // validate after it is inserted.
            Assert.Contains("</infNFe><infNFeSupl><qrCode>" + urlNFCe + "</qrCode><urlChave>https://consulta.nfce</urlChave></infNFeSupl><Signature", gravado);
            // The lote wraps the signed NFe in enviNFe with idLote 1 and indSinc 1.
            Assert.StartsWith("<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><idLote>1</idLote><indSinc>1</indSinc><NFe", lote);
            Assert.Equal(5600, ConferirAssinatura(gravado, out msg, out string titular, out string cnpj));
        }

        [Fact]
        public void NFCeComTokenCurtoNaVersao100Falha()
        {
            // With version "100" the token must have 6 digits, so "12" is refused.
            Assert.False(new NFeDLL().AssinarNFCE400(Arquivo("nfce.xml", NFe()), "", "12", "CSC123", "100", "u", "c", "0",
                                                     out string xml, out int cStat, out string msg, out string lote, out string urlNFCe));
            Assert.Contains("sIdToken deve ter 6 dígitos", msg);
        }

        [Fact]
        public void NFeValidarXMLConfereDocumentoEListaCadaErro()
        {
            NFeDLL nfe = new NFeDLL();
            // Type 1 checks an NF-e: 5501 with zero errors.
            Assert.True(nfe.ValidarXML(1, Arquivo("nfe.xml", NFe()), out string msg, out int cStat, out string erros, out int qtde));
            Assert.Equal(5501, cStat);
            Assert.Equal(0, qtde);

            // A root in another namespace under type 3 gives 5502 and two listed errors, one
            // naming the expected envEvento.
            nfe.ValidarXML(3, Arquivo("outro.xml", "<retEnvEvento xmlns=\"http://outro\"/>"), out msg, out cStat, out erros, out qtde);
            Assert.Equal(5502, cStat);
            Assert.Equal(2, qtde);
            Assert.Contains("envEvento", erros);

            // Valid content is still refused when the file is not .xml.
            Assert.False(nfe.ValidarXML(1, Arquivo("nfe.txt", NFe()), out msg, out cStat, out erros, out qtde));
            Assert.Contains("não é válido", msg);

            // Caminho vazio ou arquivo que não existe: falso com a mensagem, sem exceção.
            foreach (string caminho in new[] { "", Path.Combine(pasta, "falta.xml") })
            {
                Assert.False(nfe.ValidarXML(1, caminho, out msg, out cStat, out erros, out qtde));
                Assert.Contains("não é válido", msg);
            }
        }

        [Fact]
        public void NFeGeraGrupoInfRespTecComHashCSRT()
        {
            NFeDLL nfe = new NFeDLL();
            Assert.True(nfe.GerarHashCSRT("11.222.333/0001-81", "Fulano", "f@x.com", "(11) 5555-0000", "01", "CSRT123", Chave,
                                          out string msg, out string grupo));
            // hashCSRT is the Base64 SHA-1 of the CSRT followed by the key. The expected group
            // also shows CNPJ and phone reduced to digits.
            string hash = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("CSRT123" + Chave)));
            Assert.Equal("<infRespTec><CNPJ>11222333000181</CNPJ><xContato>Fulano</xContato><email>f@x.com</email><fone>1155550000</fone>" +
                         "<idCSRT>01</idCSRT><hashCSRT>" + hash + "</hashCSRT></infRespTec>", grupo);

            // A contact of only a space counts as not informed; the asserted message carries the
            // NFeGeraDANFe prefix.
            Assert.False(nfe.GerarHashCSRT("11222333000181", " ", "f@x.com", "1", "", "", "", out msg, out grupo));
            Assert.Equal("NFeGeraDANFe: parâmetro sxContato não foi informado!", msg);
        }

        [Fact]
        public void NFeItemDoPedidoDeProrrogacao()
        {
            Assert.Equal("<itemPedido numItem=\"1\"><qtdeItem>10.0000</qtdeItem></itemPedido>", new NFeDLL().itemPedProrrog("1", "10.0000"));
        }

        [Fact]
        public void NFePegaInfoDoArquivoOuAvisaQueNaoExiste()
        {
            NFeDLL nfe = new NFeDLL();
            string arquivo = Arquivo("info.xml", "x");
            // The regex checks only the shape dd/dd/dddd dd:dd:dd of the modification time, not
            // its value.
            Assert.True(nfe.PegarInfoArquivo(ref arquivo, out string versao, out string data, out string alteracao, out string msg));
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d$", alteracao);

            string ausente = Path.Combine(pasta, "nao-existe.dll");
            Assert.False(nfe.PegarInfoArquivo(ref ausente, out versao, out data, out alteracao, out msg));
            Assert.Contains("não localizado", msg);
        }

        [Fact]
        public void CTeAssinaEValidaOXML()
        {
            CTeDLL cte = new CTeDLL();
            // CTeAssinar reports success with cStat 0, unlike the 5300 of the NF-e calls, yet its
            // signature passes the same check.
            string arquivo = Arquivo("cte.xml", "<CTe xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCte Id=\"CTe" + Chave +
                                                "\" versao=\"4.00\"><ide><tpAmb>2</tpAmb></ide></infCte></CTe>");
            Assert.True(cte.CTeAssinar(arquivo, out int cStat, out string msg, out string assinado, Ambiente.NomeCertificado));
            Assert.Equal(0, cStat);
            Assert.Equal(5600, ConferirAssinatura(File.ReadAllText(arquivo), out msg, out string titular, out string cnpj));

            // The same signed CTe passes under type 1 and fails under type 4, which reports one
            // error naming eventoCTe.
            Assert.True(cte.CTeValidarSchemaXML(arquivo, 1, out msg, out int qtde, out string erros, out int codigo));
            Assert.Equal(0, codigo);
            Assert.False(cte.CTeValidarSchemaXML(arquivo, 4, out msg, out qtde, out erros, out codigo));
            Assert.Equal(1, qtde);
            Assert.Contains("eventoCTe", erros);
        }

        [Fact]
        public void CTeAssinarEValidarSemArquivoFalham()
        {
            CTeDLL cte = new CTeDLL();
            string ausente = Path.Combine(pasta, "nao-existe.xml");
            Assert.False(cte.CTeAssinar(ausente, out int cStat, out string msg, out string assinado, ""));
            Assert.Contains("não foi localizado", msg);
            Assert.False(cte.CTeValidarSchemaXML(ausente, 1, out msg, out int qtde, out string erros, out int codigo));
            Assert.Contains("não foi localizado", msg);
        }

        [Fact]
        public void NFSeAssinaNaTagEValidaOXML()
        {
            NFSeDLL nfse = new NFSeDLL();
            string entrada = Arquivo("rps.xml", "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps Id=\"lote1\">" +
                                                "<NumeroLote>1</NumeroLote></LoteRps></EnviarLoteRpsEnvio>");
            string saida = Path.Combine(pasta, "rps-assinado.xml");
            // AssinarNFSe signs the LoteRps element by its Id attribute and writes to a separate
            // output file, whose content must equal the returned text.
            Assert.True(nfse.AssinarNFSe(entrada, saida, "LoteRps", "Id", "", out int cStat, out string msg, out string assinado,
                                         out string msgGravacao, out int statusGravacao));
            Assert.Equal(5300, cStat);
            Assert.Equal(assinado, File.ReadAllText(saida));
            Assert.Equal(5600, ConferirAssinatura(saida, out msg, out string titular, out string cnpj));

            Assert.True(nfse.ValidarXML(saida, "3550308", out cStat, out msg, out string erros, out int qtde));
            Assert.Equal(5501, cStat);
        }

        [Fact]
        public void NFSeAssinarEValidarSemArquivoFalham()
        {
            NFSeDLL nfse = new NFSeDLL();
            string ausente = Path.Combine(pasta, "nao-existe.xml");
            Assert.False(nfse.AssinarNFSe(ausente, ausente, "", "", "", out int cStat, out string msg, out string assinado,
                                          out string msgGravacao, out int statusGravacao));
            Assert.Contains("não localizado", msg);
            // A path of only a space fails before any file is read.
            Assert.False(nfse.ValidarXML(" ", "3550308", out cStat, out msg, out string erros, out int qtde));
            Assert.Contains("não foi informado ou não é válido", msg);
        }
    }
}
