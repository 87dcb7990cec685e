/*
 * Builds minimal CT-e test documents and keys in DadosCTe, and exercises CTeDLL's authorization,
 * query, proc-building, status and distribution calls against the test environment. Chave makes a
 * key with its check digit, and Escrever writes a CTe, CTeOS or GTVe file named after that key.
 * Autorizar chains both through a synchronous CTeEnviar, so that later tests start from an
 * authorized CT-e. Each test checks a successful path with its expected status and files, then an
 * invalid input with its message or negative status. The tests pass different numbers to Chave, so
 * their keys and files differ.
 */
using System.IO;
using CTe_DLL.DLL;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// CT-e compactos dos testes (versão 4.00, homologação, emitente do certificado de teste).
    /// </summary>
    internal static class DadosCTe
    {
        /// <summary>
        /// Chave de 44 dígitos (UF 35, série 1, emissão normal) com o dígito verificador.
        /// </summary>
        public static string Chave(string modelo, int numero)
        {
            // The fixed parts are 352401, then the CNPJ (which needs 14 digits to keep the base at
            // 43), the model, series 001, the nine-digit number, a 1 and eight fixed digits.
            string chave = "352401" + Ambiente.CNPJ + modelo + "001" + numero.ToString("000000000") + "1" + "12345678";
            int soma = 0;
            // Weights run 2 to 9 from the rightmost digit leftward and then restart: i=0 weighs
            // chave[42] by 2, i=7 weighs chave[35] by 9, and i=8 weighs chave[34] by 2 again.
            for (int i = 0; i < 43; i++)
                soma += (chave[42 - i] - '0') * (2 + i % 8);
            // A remainder of 3 gives digit 8; a remainder of 0 or 1 gives 11 or 10, and the next
            // line replaces both with 0.
            int dv = 11 - soma % 11;
            return chave + (dv > 9 ? 0 : dv);
        }

        /// <summary>
        /// Grava o documento (raiz CTe, CTeOS ou GTVe) na pasta e devolve o caminho.
        /// </summary>
        public static string Escrever(string pasta, string raiz, string chave)
        {
            // Overwrites any earlier file for the same key in the folder.
            string caminho = Path.Combine(pasta, chave + ".xml");
            // Only the CTe root omits versao. mod and nCT are read back from the key at offsets 20
            // and 25, so number 7, stored as 000000007, is written as 7 by int.Parse.
            File.WriteAllText(caminho, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><" + raiz + " xmlns=\"http://www.portalfiscal.inf.br/cte\"" +
                (raiz == "CTe" ? "" : " versao=\"4.00\"") + "><infCte versao=\"4.00\" Id=\"CTe" + chave + "\"><ide><cUF>35</cUF>" +
                "<CFOP>5353</CFOP><natOp>PRESTACAO DE SERVICO DE TRANSPORTE</natOp><mod>" + chave.Substring(20, 2) + "</mod>" +
                "<serie>1</serie><nCT>" + int.Parse(chave.Substring(25, 9)) + "</nCT><dhEmi>2024-01-10T10:00:00-03:00</dhEmi>" +
                "<tpAmb>2</tpAmb></ide><emit><CNPJ>" + Ambiente.CNPJ + "</CNPJ><xNome>" + Ambiente.Titular + "</xNome></emit>" +
                "<vPrest><vTPrest>150.00</vTPrest><vRec>150.00</vRec></vPrest></infCte></" + raiz + ">");
            return caminho;
        }

        /// <summary>
        /// Autoriza um CT-e pelo envio síncrono; devolve a chave e o caminho do cteProc.
        /// </summary>
        public static string Autorizar(string pasta, int numero, out string autorizado)
        {
            // Always model 57. The document is sent synchronously (the false flag) and the proc is
            // written to autorizado-N.xml; the assertion fails the calling test if authorization
            // fails.
            string chave = Chave("57", numero);
            autorizado = Path.Combine(pasta, "autorizado-" + numero + ".xml");
            Assert.True(new CTeDLL().CTeEnviar(Escrever(pasta, "CTe", chave), "SP", out _, Ambiente.NomeCertificado, "", "", "", "",
                                               out string msg, out _, out _, "4.00", out _, false, autorizado), msg);
            return chave;
        }
    }

    public class CTeTests
    {
        /// <summary>
        /// Per-instance folder; xUnit creates a new instance for every test.
        /// </summary>
        private readonly string pasta;
        private readonly CTeDLL cte = new CTeDLL();

        public CTeTests()
        {
            pasta = Ambiente.Pasta();
        }

        [Fact]
        public void CTeEnviarSincronoGravaOCteProcAutorizado()
        {
            // CTeEnviar receives the path of this file, not the XML text.
            string xml = DadosCTe.Escrever(pasta, "CTe", DadosCTe.Chave("57", 1));
            string autorizado = Path.Combine(pasta, "autorizado.xml");
            // The certificate name is empty here. The false flag selects synchronous sending, and
            // the last argument is where the cteProc is written.
            Assert.True(cte.CTeEnviar(xml, "SP", out string recibo, "", "", "", "", "", out string msg, out int cdRetorno,
                                      out string dhProtocolo, "4.00", out string msgDados, false, autorizado), msg);
            Assert.Equal(100, cdRetorno);
            Assert.StartsWith("100 - Autorizado", msg);
            Assert.NotEqual("", dhProtocolo);
            Assert.Contains("<Signature", msgDados);
            string proc = File.ReadAllText(autorizado);
            Assert.StartsWith("<cteProc", proc);
            Assert.Matches("<nProt>\\d{15}</nProt>", proc);
            // The input file is rewritten too and ends up identical to the saved proc.
            Assert.Equal(proc, File.ReadAllText(xml));

            // Reusing the input path as the destination is refused.
            Assert.False(cte.CTeEnviar(xml, "SP", out recibo, "", "", "", "", "", out msg, out cdRetorno, out dhProtocolo, "4.00",
                                       out msgDados, false, xml));
            Assert.Contains("não pode ser o mesmo", msg);
        }

        [Fact]
        public void CTeEnviarPorReciboECTeBuscarCompletaOProtocolo()
        {
            string xml = DadosCTe.Escrever(pasta, "CTe", DadosCTe.Chave("57", 2));
            // With the flag set to true, the call returns status 103 and a 15-digit recibo and
            // signs the input file in place.
            Assert.True(cte.CTeEnviar(xml, "SP", out string recibo, Ambiente.NomeCertificado, "", "", "", "", out string msg,
                                      out int cdRetorno, out _, "4.00", out _, true, ""), msg);
            Assert.Equal(103, cdRetorno);
            Assert.Matches("^\\d{15}$", recibo);
            Assert.Contains("<Signature", File.ReadAllText(xml));

            // CTeBuscar uses the recibo and rewrites the input file as a cteProc that contains the
            // returned nProt.
            Assert.True(cte.CTeBuscar(xml, "SP", 2, "SP", recibo, out string nProt, out string dtAutorizacao, Ambiente.NomeCertificado,
                                      "4.00", out _, out _, out msg, out int cStat, "", "", "", ""), msg);
            Assert.Equal(100, cStat);
            Assert.NotEqual("", dtAutorizacao);
            Assert.StartsWith("<cteProc", File.ReadAllText(xml));
            Assert.Contains("<nProt>" + nProt + "</nProt>", File.ReadAllText(xml));

            // Sem recepção síncrona para a sigla (cdRetorno 3), o envio segue pelo recibo.
            Assert.True(cte.CTeEnviar(DadosCTe.Escrever(pasta, "CTe", DadosCTe.Chave("57", 3)), "SVC-RS", out recibo,
                                      Ambiente.NomeCertificado, "", "", "", "", out msg, out cdRetorno, out _, "4.00", out _, false,
                                      Path.Combine(pasta, "autorizado.xml")), msg);
            Assert.Equal(103, cdRetorno);

            // A path with no file behind it gives -3 and the not-found message.
            Assert.False(cte.CTeBuscar(Path.Combine(pasta, "nada.xml"), "SP", 2, "SP", recibo, out nProt, out dtAutorizacao,
                                       "", "4.00", out _, out _, out msg, out cStat, "", "", "", ""));
            Assert.Equal(-3, cStat);
            Assert.Contains("não foi localizado", msg);
        }

        [Fact]
        public void CTeOSEnviarAutorizaEJuntaAMensagemDaAutoridadeAoErroDeGravacao()
        {
            string xml = DadosCTe.Escrever(pasta, "CTeOS", DadosCTe.Chave("67", 4));
            string autorizado = Path.Combine(pasta, "os.xml");
            // Expects status 100, the signed XML in assinado, a 15-digit nProt and a cteOSProc
            // file at the destination.
            Assert.True(cte.CTeOSEnviar(xml, autorizado, "SP", "4.00", Ambiente.NomeCertificado, out _, out _, out int cStat,
                                        out string msg, out string assinado, out string nProt, out string dhProt, "", "", "", ""), msg);
            Assert.Equal(100, cStat);
            Assert.Contains("<Signature", assinado);
            Assert.Matches("^\\d{15}$", nProt);
            Assert.StartsWith("<cteOSProc", File.ReadAllText(autorizado));

            // O destino é uma pasta: a gravação falha depois da autorização.
            Directory.CreateDirectory(Path.Combine(pasta, "destino"));
            Assert.False(cte.CTeOSEnviar(xml, Path.Combine(pasta, "destino"), "SP", "4.00", Ambiente.NomeCertificado, out _, out _,
                                         out cStat, out msg, out assinado, out nProt, out dhProt, "", "", "", ""));
            // The message keeps the authority's text first and joins the save error after a pipe.
            Assert.StartsWith("100 - Autorizado o uso do CT-e|", msg);
        }

        [Fact]
        public void CTeGTVeEnviarGravaAGTVeAssinada()
        {
            string xml = DadosCTe.Escrever(pasta, "GTVe", DadosCTe.Chave("64", 5));
            string destino = Path.Combine(pasta, "gtve.xml");
            // Unlike the other calls, the source and destination paths come last; the file written
            // is the signed GTVe itself, equal to assinado.
            Assert.True(cte.CTeGTVeEnviar("SP", "4.00", Ambiente.NomeCertificado, out _, out _, out int cStat, out string msg,
                                          out string assinado, out string nProt, out _, "", "", "", "", xml, destino), msg);
            Assert.Equal(100, cStat);
            Assert.NotEqual("", nProt);
            Assert.Equal(assinado, File.ReadAllText(destino));
            Assert.Contains("<Signature", assinado);

            // Using the source path as the destination is refused.
            Assert.False(cte.CTeGTVeEnviar("SP", "4.00", "", out _, out _, out cStat, out msg, out assinado, out nProt, out _,
                                           "", "", "", "", xml, xml));
            Assert.Contains("não pode ser o mesmo", msg);
        }

        [Fact]
        public void CTeConsultarCTeInformaOCTeAutorizado()
        {
            string chave = DadosCTe.Autorizar(pasta, 6, out _);
            // Returns the status code directly, while msg and retWS carry the text and the raw
            // response.
            Assert.Equal(100, cte.CTeConsultarCTe("SP", "SP", 2, "", "4.00", out string dados, out string retWS, out string msg,
                                                  chave, "", "", ""));
            Assert.StartsWith("100 - Autorizado", msg);
            Assert.Contains(chave, retWS);

            // A blank key returns 0, with a message naming the missing sChaveCTe parameter.
            Assert.Equal(0, cte.CTeConsultarCTe("SP", "SP", 2, "", "4.00", out dados, out retWS, out msg, " ", "", "", ""));
            Assert.Contains("sChaveCTe não foi informado", msg);
        }

        [Fact]
        public void CTeCriarProcGeraOProcComOProtocoloConsultado()
        {
            // origem is the cteProc path from Autorizar and is passed by ref, together with
            // destino.
            DadosCTe.Autorizar(pasta, 7, out string origem);
            string destino = Path.Combine(pasta, "proc.xml");
            Assert.True(cte.CTeCriarProc("SP", ref origem, out string protocolo, out int cStat, Ambiente.NomeCertificado,
                                         out string msg, out string proc, ref destino, "", "", ""), msg);
            // A successful build reports 6201, and the proc embeds the protocol found by the
            // query.
            Assert.Equal(6201, cStat);
            Assert.Contains("<nProt>" + protocolo + "</nProt>", proc);
            Assert.Equal(proc, File.ReadAllText(destino));

            // A destination inside a folder that does not exist fails with the not-found message.
            destino = Path.Combine(pasta, "nao-existe", "proc.xml");
            Assert.False(cte.CTeCriarProc("SP", ref origem, out protocolo, out cStat, "", out msg, out proc, ref destino, "", "", ""));
            Assert.Contains("não foi localizado", msg);
        }

        [Fact]
        public void CTeConsultarStatusRespondeEmOperacao()
        {
            // Expects status 107 and data that carries cUF 35 for SP.
            Assert.True(cte.CTeConsultarStatus("SP", "SP", 2, "", "4.00", out int cStat, out string dados, out string retWS,
                                               out string msg, "", "", ""), msg);
            Assert.Equal(107, cStat);
            Assert.Contains("<cUF>35</cUF>", dados);

            // An empty second UF argument gives -8.
            Assert.False(cte.CTeConsultarStatus("SP", "", 2, "", "4.00", out cStat, out dados, out retWS, out msg, "", "", ""));
            Assert.Equal(-8, cStat);
        }

        [Fact]
        public void CTeDistribuirNSUDFeEntregaOsDocumentosDoCNPJ()
        {
            DadosCTe.Autorizar(pasta, 8, out _);
            // Queries AN from NSU zero with version 1.00 and the CNPJ, after authorizing one CT-e.
            // Expects status 138, at least one document, a docZip in the response and a 15-digit
            // ultNSU.
            Assert.True(cte.CTeDistribuirNSUDFe("AN", "SP", "000000000000000", 2, "", "1.00", Ambiente.CNPJ, out _, out _,
                                                out int cStat, out string msg, out _, out string dhResp, out string ultNSU,
                                                out string maxNSU, out string xmlRet, out int qtde, "", "", "", ""), msg);
            Assert.Equal(138, cStat);
            Assert.True(qtde >= 1);
            Assert.Contains("<docZip", xmlRet);
            Assert.Matches("^\\d{15}$", ultNSU);

            // Environment type 3 is rejected as invalid.
            Assert.False(cte.CTeDistribuirNSUDFe("AN", "SP", "0", 3, "", "1.00", Ambiente.CNPJ, out _, out _, out cStat, out msg,
                                                 out _, out dhResp, out ultNSU, out maxNSU, out xmlRet, out qtde, "", "", "", ""));
            Assert.Contains("tipo de ambiente não é válido", msg);
        }

        [Fact]
        public void CTeDistribuirDFeEntregaODocumentoDoNSU()
        {
            DadosCTe.Autorizar(pasta, 9, out _);
            // Fetches NSU 1 alone; the document XML contains the CNPJ and its schema name starts
            // with proc.
            Assert.True(cte.CTeDistribuirDFe("AN", "SP", "000000000000001", 2, "", "1.00", Ambiente.CNPJ, out _, out _,
                                             out int cStat, out string msg, out _, out _, out _, out _, out string nsuXML,
                                             out string schema, out _, "", "", "", ""), msg);
            Assert.Equal(138, cStat);
            Assert.Contains(Ambiente.CNPJ, nsuXML);
            Assert.StartsWith("proc", schema);

            // An empty first argument gives -4.
            Assert.False(cte.CTeDistribuirDFe("", "SP", "1", 2, "", "1.00", Ambiente.CNPJ, out _, out _, out cStat, out msg,
                                              out _, out _, out _, out _, out nsuXML, out schema, out _, "", "", "", ""));
            Assert.Equal(-4, cStat);
        }
    }
}
