/*
 * Covers the event services of NFeDLL (cancellation, CC-e, EPEC, recipient manifestation, ICMS
 * deferral extension, interested party, delivery proof) and the three GNRE calls, always in
 * homologation. Methods that take plain arguments return results in out parameters. Methods that
 * take an XML parameter string by ref replace it with their result fields, which Campo reads back
 * by tag name. Params builds those strings, and ComQuebra and SemDeclaracao vary the header so the
 * tests show each parser accepts all three forms. Every success path is paired with a caller error
 * whose exact message is compared.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Eventos da NF-e e GNRE pelo NFeDLL, em homologação, com o certificado de teste.
    /// </summary>
    public class NFeEventosTests
    {
        /// <summary>
        /// A fixed 44-character key reused by every event, so the event Ids and file names below
        /// are predictable.
        /// </summary>
        private const string Chave = "35240111222333000181550010000000011000000010";
        private const string Protocolo = "135240000000001";
        private const string Cert = Ambiente.NomeCertificado;
        private readonly string pasta;
        private readonly NFeDLL nfe = new NFeDLL();

        public NFeEventosTests()
        {
            pasta = Ambiente.Pasta();
        }

        /// <summary>
        /// XmlvParams como os parsers pedem: declaração e raiz Param sem espaço entre elas.
        /// </summary>
        private static string Params(params (string tag, object valor)[] campos)
        {
            // Values are inserted as they are, without escaping, so a value can be a ready XML
            // fragment such as the prorrogation items. Text containing "<" or "&" would break the
            // document.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Param>"
                + string.Concat(campos.Select(c => "<" + c.tag + ">" + c.valor + "</" + c.tag + ">")) + "</Param>";
        }

        /// <summary>
        /// Os mesmos parâmetros com uma quebra de linha entre a declaração e a raiz.
        /// </summary>
        private static string ComQuebra(string xmlvParams)
        {
            // Only changes strings that still have the declaration directly before Param. Any
            // other input comes back unchanged.
            return xmlvParams.Replace("?><Param>", "?>\r\n<Param>");
        }

        /// <summary>
        /// Os mesmos parâmetros sem a declaração, como cada método os devolve.
        /// </summary>
        private static string SemDeclaracao(string xmlvParams)
        {
            // IndexOf returns −1 when there is no Param tag, and Substring then throws, so the
            // input must come from Params.
            return xmlvParams.Substring(xmlvParams.IndexOf("<Param>"));
        }

        private static string Campo(string xmlvParams, string tag)
        {
            // Tag lookup is case-sensitive, and each method uses its own casing (cStat,
            // MsgResultado, RetNroProtocolo). A missing tag makes Element return null and the test
            // fails with a NullReferenceException.
            return XDocument.Parse(xmlvParams).Root.Element(tag).Value;
        }

        private string Arquivo(string nome)
        {
            return Path.Combine(pasta, nome);
        }

        [Fact]
        public void CancelarNFeEvRegistraEGravaPedidoERetorno()
        {
            string msgDados = "";
            Assert.True(nfe.CancelarNFeEv("SP", 2, Cert, "4.00", ref msgDados, out string msgRetWS, out int cStat, out string msg,
                Chave, Protocolo, "Cancelamento por erro de digitação", "", out string nProtCanc, out string dProtCanc,
                "", "", "", "", out string xmlRet, pasta, pasta));
            Assert.Equal(135, cStat);
            Assert.Equal("135 - Evento registrado e vinculado a NF-e", msg);
            Assert.Matches(@"^\d{15}$", nProtCanc);
            Assert.NotEqual("", dProtCanc);
            string pedido = File.ReadAllText(Arquivo(Chave + "-ped-can.xml"));
            // The event Id is "ID" plus event type 110111, the key and sequence 01.
            Assert.Contains("Id=\"ID110111" + Chave + "01\"", pedido);
            Assert.Contains("<Signature", pedido);
            Assert.Equal(xmlRet, File.ReadAllText(Arquivo(Chave + "-can.xml")));
            Assert.Contains("<nProt>" + nProtCanc + "</nProt>", xmlRet);
        }

        [Fact]
        public void CancelarNFeEvComChaveInvalidaERejeitado()
        {
            // Replacing the last digit with a letter keeps 44 characters, so only the service's
            // check rejects it. The empty folder afterwards shows that a rejection writes no file.
            string chave = Chave.Substring(0, 43) + "X";
            string msgDados = "";
            Assert.True(nfe.CancelarNFeEv("SP", 2, Cert, "4.00", ref msgDados, out string msgRetWS, out int cStat, out string msg,
                chave, Protocolo, "Cancelamento por erro de digitação", "", out string nProtCanc, out string dProtCanc,
                "", "", "", "", out string xmlRet, pasta, pasta));
            Assert.Equal(236, cStat);
            Assert.Equal("236 - Rejeição: Chave de Acesso inválida.", msg);
            Assert.Equal("", xmlRet);
            // This assertion needs the folder to start empty for the test.
            Assert.Empty(Directory.GetFiles(pasta));

            msgDados = "";
            // The short justification fails locally with false before any request, unlike the
            // rejected key above, which returned true.
            Assert.False(nfe.CancelarNFeEv("SP", 2, Cert, "4.00", ref msgDados, out msgRetWS, out cStat, out msg,
                Chave, Protocolo, "curta", "", out nProtCanc, out dProtCanc, "", "", "", "", out xmlRet));
            Assert.Equal("NFeCancelar: a justificativa do cancelamento deve ter pelo menos 15 caracteres.", msg);
        }

        [Fact]
        public void EnviarCCeRegistraEGravaRetorno()
        {
            string arquivo = Arquivo("cce.xml");
            // Sequence 1 is inside the allowed range. The correction text must appear in the saved
            // file with its accents intact.
            Assert.True(nfe.EnviarCCe("SP", 2, "", "4.00", out string msgDados, out string msgRetWS, out int cStat, out string msg,
                Chave, "Correção do endereço de entrega", 1, "2024-01-10T10:00:00-03:00", out string nProt, out string dhProt,
                out string xmlRet, out string msgGravacao, out int statusGravacao, arquivo, "", "", "", "", 1));
            Assert.Equal(135, cStat);
            Assert.Matches(@"^\d{15}$", nProt);
            Assert.Equal(0, statusGravacao);
            Assert.Contains("<xCorrecao>Correção do endereço de entrega</xCorrecao>", File.ReadAllText(arquivo));

            // Sequence 21 is one past the upper limit of 20, so the call fails before sending.
            Assert.False(nfe.EnviarCCe("SP", 2, Cert, "4.00", out msgDados, out msgRetWS, out cStat, out msg,
                Chave, "Correção do endereço de entrega", 21, "2024-01-10T10:00:00-03:00", out nProt, out dhProt,
                out xmlRet, out msgGravacao, out statusGravacao, arquivo, "", "", "", "", 1));
            Assert.Equal("NFeEnviaCCe: o número da sequência da CC-e deve estar entre 1 e 20!", msg);
        }

        [Fact]
        public void EnviarEPECRegistraSemVinculoEGravaRetorno()
        {
            string origem = Arquivo("nfe.xml"), destino = Arquivo("epec.xml");
            // A minimal NF-e holding only the fields the EPEC event reads: issue date, emitter,
            // recipient UF and the ICMS totals.
            File.WriteAllText(origem, "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe Id=\"NFe" + Chave + "\" versao=\"4.00\">"
                + "<ide><cUF>35</cUF><dhEmi>2024-01-10T10:00:00-03:00</dhEmi><tpNF>1</tpNF></ide>"
                + "<emit><CNPJ>11222333000181</CNPJ><IE>111222333444</IE></emit>"
                + "<dest><CPF>12345678909</CPF><enderDest><UF>RJ</UF></enderDest></dest>"
                + "<total><ICMSTot><vICMS>18.00</vICMS><vST>0.00</vST><vNF>100.00</vNF></ICMSTot></total></infNFe></NFe>");
            Assert.True(nfe.EnviarEPEC("SP", 2, Cert, "4.00", origem, destino, "2024-01-10T10:05:00-03:00", out string msgDados,
                out string msgRetWS, out string xmlEPEC, out int cStat, out string msg, out string nProt, out string dhProt,
                out string pendentes, out string msgGravacao, out int statusGravacao, "", "", "", ""));
            Assert.Equal(136, cStat);
            Assert.Equal("136 - Evento registrado, mas não vinculado a NF-e", msg);
            Assert.Matches(@"^\d{15}$", nProt);
            string gravado = File.ReadAllText(destino);
            Assert.Equal(xmlEPEC, gravado);
            Assert.Contains("<tpEvento>110140</tpEvento>", gravado);
            // The EPEC dest block is rebuilt in a different order from the NF-e: UF first, then
            // CPF, then the note total.
            Assert.Contains("<dest><UF>RJ</UF><CPF>12345678909</CPF><vNF>100.00</vNF>", gravado);

            // An empty destination path is refused with −3 before anything is sent.
            Assert.False(nfe.EnviarEPEC("SP", 2, Cert, "4.00", origem, "", "", out msgDados, out msgRetWS, out xmlEPEC, out cStat,
                out msg, out nProt, out dhProt, out pendentes, out msgGravacao, out statusGravacao, "", "", "", ""));
            Assert.Equal(-3, cStat);
            Assert.Equal("NFeEnviaEPEC: não foi informado o caminho do arquivo de retorno.", msg);
        }

        [Fact]
        public void EnviarManDestRegistraCadaTipoDeEvento()
        {
            // Position i holds the event code expected for type i, so type "0" gives 210200 and
            // type "3" gives 210240.
            string[] codigos = { "210200", "210210", "210220", "210240" };
            for (int tipo = 0; tipo < 4; tipo++)
            {
                string ret = Arquivo("ret" + tipo + ".xml"), ped = Arquivo("ped" + tipo + ".xml");
                Assert.True(nfe.EnviarManDest("AN", 2, Cert, out string msgDados, out string msgRetWS, out string msg, Chave,
                    "11.222.333/0001-81", "", tipo.ToString(), "Operação não realizada pelo cliente", out string nProt,
                    out string dhProt, out string xmlRet, out string msgGravacao, out int statusGravacao, out int cStat,
                    "4.00", "", "", "", "", ret, ped));
                Assert.Equal(135, cStat);
                Assert.Contains("<tpEvento>" + codigos[tipo] + "</tpEvento>", File.ReadAllText(ret));
                // The formatted CNPJ must reach the request file as 14 plain digits.
                Assert.Contains("<CNPJ>11222333000181</CNPJ>", File.ReadAllText(ped));
            }

            // Type "4" is outside 0 to 3 and returns false with code −8.
            Assert.False(nfe.EnviarManDest("AN", 2, Cert, out _, out _, out string erro, Chave, "11222333000181", "", "4", "",
                out _, out _, out _, out _, out _, out int codigo, "4.00", "", "", "", ""));
            Assert.Equal(-8, codigo);
            Assert.Equal("NFeEnviaManDest: o tipo do evento deve ser 0, 1, 2 ou 3.", erro);
        }

        [Fact]
        public void EnviarPedProrrogECancelarOPedido()
        {
            // The item fragment is inserted into the parameters without escaping, and must appear
            // in the return file right after the original protocol.
            string itens = nfe.itemPedProrrog("1", "1.00");
            string xmlvParams = Params(("siglaWS", "SP"), ("tipoAmbiente", 2), ("nomeCertificado", Cert), ("versao", "4.00"),
                ("chaveNFe", Chave), ("nProtocolo", Protocolo), ("itensPedido", itens), ("tpEvento", "111500"),
                ("nroSeq", 1), ("arquivoRetorno", Arquivo("prorrog.xml")), ("licenca", ""));
            Assert.True(nfe.EnviarPedProrrog(ref xmlvParams));
            Assert.Equal("135", Campo(xmlvParams, "cStat"));
            Assert.Contains("<nProt>" + Protocolo + "</nProt>" + itens, File.ReadAllText(Arquivo("prorrog.xml")));

            // The cancellation parser reads capitalized tags. IdPedidoCancelado is built as "ID" +
            // 111500 + key + "01", the Id of the request sent above. The protocol comes from
            // retNroProtocolo of the first call.
            xmlvParams = Params(("SiglaWS", "SP"), ("TipoAmbiente", 2), ("NomeCertificado", Cert), ("Versao", "4.00"),
                ("ChaveNFe", Chave), ("TpEvento", "111502"), ("IdPedidoCancelado", "ID111500" + Chave + "01"),
                ("nProtocolo", Campo(xmlvParams, "retNroProtocolo")), ("NroSeq", 1), ("ArquivoRetorno", Arquivo("canc.xml")));
            Assert.True(nfe.EnviarCancPedProrrog(ref xmlvParams));
            Assert.Equal("135", Campo(xmlvParams, "cStat"));
            // Output field names also change casing between the two methods: retNroProtocolo above
            // and RetNroProtocolo here.
            Assert.Matches(@"^\d{15}$", Campo(xmlvParams, "RetNroProtocolo"));
            Assert.Contains("<idPedidoCancelado>ID111500" + Chave + "01</idPedidoCancelado>", File.ReadAllText(Arquivo("canc.xml")));
        }

        [Fact]
        public void EnviarPedProrrogSemItensECancelamentoSemPedidoFalham()
        {
            // Omitting itensPedido entirely and sending it empty must give the same message, with
            // and without the declaration.
            string xmlvParams = SemDeclaracao(Params(("siglaWS", "SP"), ("tipoAmbiente", 2), ("versao", "4.00"), ("chaveNFe", Chave),
                ("nProtocolo", Protocolo), ("tpEvento", "111500"), ("nroSeq", 1), ("arquivoRetorno", Arquivo("prorrog.xml"))));
            Assert.False(nfe.EnviarPedProrrog(ref xmlvParams));
            Assert.Equal("NFeEnviaPedProrrog: nenhum item informado para prorrogação.", Campo(xmlvParams, "msgResultado"));

            xmlvParams = ComQuebra(Params(("siglaWS", "SP"), ("tipoAmbiente", 2), ("versao", "4.00"), ("chaveNFe", Chave),
                ("nProtocolo", Protocolo), ("itensPedido", ""), ("tpEvento", "111500"), ("nroSeq", 1), ("arquivoRetorno", Arquivo("prorrog.xml"))));
            Assert.False(nfe.EnviarPedProrrog(ref xmlvParams));
            Assert.Equal("NFeEnviaPedProrrog: nenhum item informado para prorrogação.", Campo(xmlvParams, "msgResultado"));

            xmlvParams = ComQuebra(Params(("SiglaWS", "SP"), ("TipoAmbiente", 2), ("Versao", "4.00"), ("ChaveNFe", Chave), ("TpEvento", "111502"),
                ("nProtocolo", Protocolo), ("NroSeq", 1), ("ArquivoRetorno", Arquivo("canc.xml"))));
            Assert.False(nfe.EnviarCancPedProrrog(ref xmlvParams));
            Assert.Equal("NFeEnviaCancPedProrrog: o parâmetro sIdPedidoCancelado não foi informado.", Campo(xmlvParams, "MsgResultado"));
        }

        [Fact]
        public void NFeEnviarAtorInterRegistraOuDevolveAMensagem()
        {
            // Each call builds new parameters because the method replaces the string with its
            // result. The Senha value carries a trailing space that must come back unchanged.
            Func<string, string> param = autorizado => Params(("SiglaWS", "AN"), ("TipoAmbiente", 2), ("NomeCertificado", Cert),
                ("Versao", "1.00"), ("ChaveNFe", Chave), ("CNPJCPFAutor", "11.222.333/0001-81"), ("OrgaoAutor", "35"),
                ("TpAutor", 1), ("VerAplic", "1.0"), ("CNPJCPFAutorizado", autorizado), ("TpAutorizacao", 1),
                ("NroSeqEvento", 1), ("PathArquivoXML", Arquivo("ator.xml")), ("Senha", "segredo "), ("Licenca", ""));
            string xmlvParams = param("99.888.777/0001-66");
            Assert.True(nfe.NFeEnviarAtorInter(ref xmlvParams));
            Assert.Equal("128", Campo(xmlvParams, "cStat"));
            // cStatGravaArq 1 marks a successful write, and −1 below marks a write that failed
            // while the event was still registered.
            Assert.Equal("1", Campo(xmlvParams, "cStatGravaArq"));
            Assert.Equal("segredo ", Campo(xmlvParams, "Senha"));
            Assert.Matches(@"^\d{15}$", Campo(xmlvParams, "NroProtocolo"));
            Assert.Contains("<autXML><CNPJ>99888777000166</CNPJ></autXML>", File.ReadAllText(Arquivo("ator.xml")));

            // Arquivo de destino aberto por outro: o evento vale e a gravação falha com -1.
            using (File.Open(Arquivo("ator.xml"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                xmlvParams = param("99.888.777/0001-66");
                Assert.True(nfe.NFeEnviarAtorInter(ref xmlvParams));
                Assert.Equal("-1", Campo(xmlvParams, "cStatGravaArq"));
            }

            xmlvParams = SemDeclaracao(param(""));
            Assert.False(nfe.NFeEnviarAtorInter(ref xmlvParams));
            Assert.Equal("NFeEnviarAtorInter: CNPJ/CPF do autorizado informado não é válido.", Campo(xmlvParams, "MsgResultado"));
        }

        [Fact]
        public void NFeEnviarCENFEECancelamentoRegistramEGravam()
        {
            string imagem = Arquivo("entrega.jpg");
            // Only the bytes matter, since the DLL hashes their base64 text together with the key.
            File.WriteAllBytes(imagem, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
            string hash;
            using (SHA1 sha1 = SHA1.Create())
                hash = Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(Chave + "/9j/4AECAw==")));

            string xmlvParams = Params(("SiglaWS", "AN"), ("TipoAmbiente", 2), ("NomeCertificado", Cert), ("Versao", "1.00"),
                ("ChaveNFe", Chave), ("NroCENFe", 1), ("VerAplic", "1.0"), ("DhEntrega", "2024-01-10T15:00:00-03:00"),
                ("NDoc", "12345678909"), ("xNome", "Fulano de Tal"), ("LatGPS", "-23,550520"), ("LongGPS", "-46.633308"),
                ("PathComprovante", imagem), ("PathArqXMLRetorno", Arquivo("cenfe.xml")), ("Licenca", ""));
            string autorizado = nfe.NFeEnviarCENFE(ref xmlvParams);
            Assert.Equal("135", Campo(xmlvParams, "cStat"));
            Assert.Contains("<hashComprovante>" + hash + "</hashComprovante>", autorizado);
            Assert.Contains("<latGPS>-23.550520</latGPS><longGPS>-46.633308</longGPS>", autorizado);
            Assert.Equal(autorizado, File.ReadAllText(Arquivo("cenfe.xml")));

            // The cancellation takes the protocol returned by NFeEnviarCENFE and returns the event
            // XML also written to disk. Sequence 1 matches the event being cancelled.
            string cancelado = nfe.NFeEnviarCancCENFe("AN", 2, Cert, "1.00", out string msgDados, out string msgRetWS, out int cStat,
                out string msg, Chave, "", 1, "1.0", Campo(xmlvParams, "NroProtocolo"), out string nProt, out string dhProt,
                "", "", "", "", Arquivo("canc-cenfe.xml"));
            Assert.Equal(135, cStat);
            Assert.Contains("<tpEvento>110131</tpEvento>", cancelado);
            Assert.Equal(cancelado, File.ReadAllText(Arquivo("canc-cenfe.xml")));
        }

        [Fact]
        public void NFeEnviarCENFEECancelamentoSemNumeroDoEventoFalham()
        {
            string xmlvParams = ComQuebra(Params(("SiglaWS", "AN"), ("TipoAmbiente", 2), ("Versao", "1.00"), ("ChaveNFe", Chave),
                ("PathArqXMLRetorno", Arquivo("cenfe.xml"))));
            // Without NroCENFe the method returns an empty string, and the error appears only in
            // MsgResultado.
            Assert.Equal("", nfe.NFeEnviarCENFE(ref xmlvParams));
            Assert.Equal("NFeEnviaCEe: obrigatório informar o número sequencial do evento nroCENFe.", Campo(xmlvParams, "MsgResultado"));

            // Sequence 0 is treated as not informed, and the result is again an empty string.
            Assert.Equal("", nfe.NFeEnviarCancCENFe("AN", 2, Cert, "1.00", out _, out _, out _, out string msg, Chave, "", 0, "1.0",
                Protocolo, out _, out _, "", "", "", "", Arquivo("canc-cenfe.xml")));
            Assert.Equal("NFeEnviaCanCEe: obrigatório informar o número sequencial do evento nroCanCENFe.", msg);
        }

        [Fact]
        public void GNREEnviaLoteBuscaResultadoEConsultaConfiguracao()
        {
            string lote = Arquivo("lote-gnre.xml");
            File.WriteAllText(lote, "<TLote_GNRE xmlns=\"http://www.gnre.pe.gov.br\" versao=\"2.00\"><guias><TDadosGNRE versao=\"2.00\">"
                + "<ufFavorecida>RJ</ufFavorecida><tipoGnre>0</tipoGnre><contribuinteEmitente><identificacao><CNPJ>11222333000181</CNPJ>"
                + "</identificacao></contribuinteEmitente><itensGNRE><item><receita>100099</receita></item></itensGNRE>"
                + "<valorGNRE>10.00</valorGNRE></TDadosGNRE></guias></TLote_GNRE>");
            // Sends the lot file as it is on disk. A success gives code 100, a 15-digit receipt
            // and an estimated time of "500".
            Assert.True(nfe.EnviarGNRE(2, Cert, lote, "2.00", "", out string msgDados, out string msgRetWS, out string msg, out int cStat,
                out string recibo, out string dhRecibo, out string tEstProc, "", "", ""));
            Assert.Equal(100, cStat);
            Assert.Matches(@"^\d{15}$", recibo);
            Assert.NotEqual("", dhRecibo);
            Assert.Equal("500", tEstProc);

            // The result is also flattened into text as UF|revenue|CNPJ|value|GNRE type, taken
            // from the lot: RJ, 100099, the CNPJ, 10.00 and 0.
            Assert.True(nfe.BuscarGNRE(2, Cert, "2.00", "", out msgDados, out msgRetWS, out string texto, recibo, out cStat, out msg,
                "", "", "", Arquivo("resultado-gnre.xml")));
            Assert.Equal(402, cStat);
            Assert.Equal("RJ|100099|11222333000181|10.00|0", texto);
            Assert.Equal(msgRetWS, File.ReadAllText(Arquivo("resultado-gnre.xml")));

            // Queries the configuration for the same UF and revenue code used in the lot, and
            // saves the response unchanged.
            Assert.True(nfe.ConsultarConfigGNRE(2, Cert, "2.00", "", out msgDados, out msgRetWS, "RJ", "100099", out cStat, out msg,
                "", "", "", Arquivo("config-gnre.xml")));
            Assert.Equal(450, cStat);
            Assert.Contains("<receita codigo=\"100099\">", msgRetWS);
            Assert.Equal(msgRetWS, File.ReadAllText(Arquivo("config-gnre.xml")));
        }

        [Fact]
        public void GNREComParametroFaltandoFalha()
        {
            // An empty version is checked first, so the lot path is not read.
            Assert.False(nfe.EnviarGNRE(2, Cert, Arquivo("lote.xml"), "", "", out _, out _, out string msg, out _, out _, out _, out _, "", "", ""));
            Assert.Equal("EnviarGNRE: obrigatório informar a versão.", msg);

            Assert.False(nfe.BuscarGNRE(2, Cert, "2.00", "", out _, out _, out _, "", out _, out msg, "", "", ""));
            Assert.Equal("BuscarGNRE: obrigatório informar o número do recibo do GNRE.", msg);

            Assert.False(nfe.ConsultarConfigGNRE(2, Cert, "2.00", "", out _, out _, "", "100099", out _, out msg, "", "", ""));
            Assert.Equal("ConsultarConfigGNRE: obrigatório informar a UF.", msg);
        }
    }
}
