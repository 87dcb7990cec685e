/*
 * Exercises the CT-e event calls of CTeDLL (cancellation, GTV, service disagreement, correction
 * letter, delivery and failed-delivery events and their cancellations) against the test
 * environment. Each test sends one accepted event and then at least one rejected input. The tests
 * share a fixed event timestamp, and xUnit builds a fresh instance, folder and CTeDLL for every
 * test. Keys come from DadosCTe. The delivery and failed-delivery calls take their inputs as a
 * Param XML built by Param and return their outputs in that same string, which Saida reads back.
 * Accepted events are checked for status 135, the event data sent and the file written to the
 * destination.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CTe_DLL.DLL;
using Xunit;

namespace Garlerex.Tests
{
    public class CTeEventosTests
    {
        /// <summary>
        /// Fixed event timestamp with offset, reused as dhEvento and as the delivery, attempt and
        /// hash times in the Param-based calls.
        /// </summary>
        private const string DhEvento = "2024-01-10T10:00:00-03:00";
        /// <summary>
        /// Working folder from Ambiente.Pasta, set in the constructor; every file a test writes
        /// goes here.
        /// </summary>
        private readonly string pasta;
        private readonly CTeDLL cte = new CTeDLL();

        public CTeEventosTests()
        {
            pasta = Ambiente.Pasta();
        }

        /// <summary>
        /// XML de parâmetros de CTeEnviarIE/CTeEnviarCE: declaração e Param sem espaço entre eles.
        /// </summary>
        private static string Param(params string[] pares)
        {
            // Pairs alternate name then value, so Param("a","1","b","2") gives the declaration
            // followed directly by <Param><a>1</a><b>2</b></Param>. Values are inserted without
            // XML escaping. With an odd count the trailing name is dropped, because Length / 2
            // rounds down.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Param>" +
                   string.Concat(Enumerable.Range(0, pares.Length / 2).Select(i => "<" + pares[2 * i] + ">" + pares[2 * i + 1] + "</" + pares[2 * i] + ">")) +
                   "</Param>";
        }

        private static string Saida(string xml, string tag)
        {
            // Returns the text of the named child of the root element; a missing child makes
            // Element return null, so the call throws and fails the test.
            return XDocument.Parse(xml).Root.Element(tag).Value;
        }

        [Fact]
        public void CTeCancelarRegistraOEventoEOCTePassaACancelado()
        {
            // Authorizes a CT-e with number 10 first, so the cancellation targets a key that is
            // already authorized.
            string chave = DadosCTe.Autorizar(pasta, 10, out _);
            // Copied to a local because the directory is passed by ref and the call may change it.
            string diretorio = pasta;
            Assert.True(cte.CTeCancelar("SP", "SP", 2, Ambiente.NomeCertificado, "4.00", out string dados, out _, chave, "135240000000001",
                                        "Erro na digitação do valor", ref diretorio, DhEvento, out string dhProt, out string nProt,
                                        out string xml, out string msg, out int cStat, "", "", "", ""), msg);
            Assert.Equal(135, cStat);
            Assert.Contains("<tpEvento>110111</tpEvento>", dados);
            Assert.StartsWith("<procEventoCTe", xml);
            // The returned procEventoCTe must match the file saved in the folder as the key plus
            // -can.xml.
            Assert.Equal(xml, File.ReadAllText(Path.Combine(pasta, chave + "-can.xml")));
            // After cancellation, the status query for the same key is expected to return 101,
            // rather than the 100 that CTeConsultarCTeInformaOCTeAutorizado sees for an authorized
            // CT-e.
            Assert.Equal(101, cte.CTeConsultarCTe("SP", "SP", 2, "", "4.00", out _, out _, out msg, chave, "", "", ""));

            // A five-character justification fails locally with the minimum-length message.
            Assert.False(cte.CTeCancelar("SP", "SP", 2, "", "4.00", out dados, out _, chave, "135240000000001", "curta", ref diretorio,
                                         DhEvento, out dhProt, out nProt, out xml, out msg, out cStat, "", "", "", ""));
            Assert.Contains("pelo menos 15 caracteres", msg);
        }

        [Fact]
        public void CTeOsEnviarGTVRegistraOEventoERecusaChaveInvalida()
        {
            // A model 67 key with number 11; it is generated but not authorized beforehand.
            string chave = DadosCTe.Chave("67", 11);
            string infGTV = Path.Combine(pasta, "infGTV.xml");
            // The GTV group is read from this file, whose path is passed as the next-to-last
            // argument.
            File.WriteAllText(infGTV, "<infGTV><nDoc>1</nDoc><id>GTV1</id><dEmi>2024-01-10</dEmi><nDV>1</nDV><qCarga>1.0000</qCarga>" +
                                      "<infEspecie><tpEspecie>1</tpEspecie><vEspecie>1000.00</vEspecie></infEspecie></infGTV>");
            string destino = Path.Combine(pasta, "gtv.xml");
            Assert.True(cte.CTeOsEnviarGTV(out string xml, "SP", 2, Ambiente.NomeCertificado, "4.00", out _, out _, out int cStat,
                                           out string msg, chave, 1, DhEvento, out string nProt, out _, "", "", "", "", infGTV, destino), msg);
            Assert.Equal(135, cStat);
            Assert.Contains("<chCTe>" + chave + "</chCTe>", xml);
            // The destination file holds exactly the XML returned in the first out parameter.
            Assert.Equal(xml, File.ReadAllText(destino));

            // Chave com 43 dígitos: a autoridade rejeita o evento.
            Assert.False(cte.CTeOsEnviarGTV(out xml, "SP", 2, Ambiente.NomeCertificado, "4.00", out _, out string retWS, out cStat,
                                            out msg, chave.Substring(1), 1, DhEvento, out nProt, out _, "", "", "", "", infGTV, destino));
            Assert.Equal(236, cStat);
            Assert.Equal("236 - Rejeição: Chave de Acesso inválida", msg);
            // Even on rejection, nProt stays empty while the raw response in retWS echoes the
            // truncated key.
            Assert.Equal("", nProt);
            Assert.Contains("<chCTe>" + chave.Substring(1) + "</chCTe>", retWS);

            // An empty GTV file path fails with the required-group message.
            Assert.False(cte.CTeOsEnviarGTV(out xml, "SP", 2, "", "4.00", out _, out _, out cStat, out msg, chave, 1, DhEvento,
                                            out nProt, out _, "", "", "", "", "", destino));
            Assert.Contains("obrigatório informar o grupo de informações do GTV", msg);
        }

        [Fact]
        public void CTeEnviarPrestDesacordoRegistraOEventoDoTomador()
        {
            // A model 57 key with number 12; the CNPJ argument is given formatted with dots, slash
            // and dash.
            string chave = DadosCTe.Chave("57", 12), destino = Path.Combine(pasta, "desacordo.xml");
            // This call returns the XML string itself instead of a bool; the second call shows
            // that an empty string signals failure.
            string xml = cte.CTeEnviarPrestDesacordo("SP", 2, Ambiente.NomeCertificado, "4.00", destino, out string dados, out _,
                                                     out int cStat, out string msg, chave, "11.222.333/0001-81",
                                                     "Serviço não foi prestado como contratado", DhEvento, out string nProt, out _,
                                                     "", "", "", "");
            Assert.Equal(135, cStat);
            Assert.Contains("<tpEvento>610110</tpEvento>", dados);
            Assert.Equal(xml, File.ReadAllText(destino));
            // The returned XML embeds the protocol number handed back in nProt.
            Assert.Contains("<nProt>" + nProt + "</nProt>", xml);

            // The justification must be 15 to 255 characters long, so "curta" is rejected and the
            // call returns an empty string.
            Assert.Equal("", cte.CTeEnviarPrestDesacordo("SP", 2, "", "4.00", destino, out dados, out _, out cStat, out msg, chave,
                                                         Ambiente.CNPJ, "curta", DhEvento, out nProt, out _, "", "", "", ""));
            Assert.Contains("entre 15 e 255 caracteres", msg);
        }

        [Fact]
        public void CTeEnviarCCeRegistraACorrecaoSemAcentos()
        {
            string chave = DadosCTe.Chave("57", 13), destino = Path.Combine(pasta, "cce.xml");
            // The correction is passed as an infCorrecao fragment containing accented text.
            string correcao = "<infCorrecao><grupoAlterado>ide</grupoAlterado><campoAlterado>natOp</campoAlterado>" +
                              "<valorAlterado>PRESTAÇÃO DE SERVIÇO</valorAlterado></infCorrecao>";
            // The second integer after the fragment is 1 here and 21 in the call below, which is
            // rejected with a 1-to-20 message.
            Assert.True(cte.CTeEnviarCCe("SP", 2, Ambiente.NomeCertificado, "4.00", out _, out _, out int cStat, out string msg,
                                         out int cStatSalvar, out _, chave, correcao, 0, 1, DhEvento, out string nProt, out _,
                                         out string xml, destino, "", "", "", ""), msg);
            Assert.Equal(135, cStat);
            // cStatSalvar is expected to be 1 here, with a destination file given.
            Assert.Equal(1, cStatSalvar);
            // The saved file has the accents removed: PRESTAÇÃO DE SERVIÇO becomes PRESTACAO DE
            // SERVICO.
            Assert.Contains("<valorAlterado>PRESTACAO DE SERVICO</valorAlterado>", File.ReadAllText(destino));

            Assert.False(cte.CTeEnviarCCe("SP", 2, "", "4.00", out _, out _, out cStat, out msg, out cStatSalvar, out _, chave,
                                          correcao, 0, 21, DhEvento, out nProt, out _, out xml, destino, "", "", "", ""));
            Assert.Contains("entre 1 e 20", msg);
        }

        [Fact]
        public void CTeEnviarCancCERegistraOCancelamentoDoComprovante()
        {
            string chave = DadosCTe.Chave("57", 14), destino = Path.Combine(pasta, "canc-ce.xml");
            // The second protocol argument, 135240000000002, appears in the event data as nProtCE.
            Assert.True(cte.CTeEnviarCancCE("SP", 2, Ambiente.NomeCertificado, "4.00", destino, out string dados, out _,
                                            out int cStat, out string msg, 1, chave, "135240000000001", "135240000000002", DhEvento,
                                            out string nProt, out _, out string xml, "", "", "", ""), msg);
            Assert.Equal(135, cStat);
            Assert.Contains("<nProtCE>135240000000002</nProtCE>", dados);
            Assert.Equal(xml, File.ReadAllText(destino));

            // A 43-digit key combined with one-digit protocols gives the local status -6.
            Assert.False(cte.CTeEnviarCancCE("SP", 2, "", "4.00", destino, out dados, out _, out cStat, out msg, 1, chave.Substring(1),
                                             "1", "2", DhEvento, out nProt, out _, out xml, "", "", "", ""));
            Assert.Equal(-6, cStat);
        }

        [Fact]
        public void CTeEnviarIERegistraOInsucessoComOHashDaImagem()
        {
            // A small image file; the call puts a hash of its content into hashTentativaEntrega.
            string chave = DadosCTe.Chave("57", 15), destino = Path.Combine(pasta, "ie.xml"), imagem = Path.Combine(pasta, "foto.jpg");
            File.WriteAllBytes(imagem, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Names and values alternate. Index 21 is the tpMotivo value and indices 8 and 9 are
            // the arquivoDestino pair, and both are relied on below. The latitude uses a decimal
            // comma and the longitude a dot.
            string[] pares = { "siglaWS", "SP", "tipoAmbiente", "2", "nomeCertificado", Ambiente.NomeCertificado, "versao", "4.00",
                               "arquivoDestino", destino, "nroSeqIECTe", "1", "chaveCTe", chave, "protocoloCTe", "135240000000001",
                               "dhTentativaEntrega", DhEvento, "nroTentativaEntrega", "1", "tpMotivo", "1", "latitude", "-23,55",
                               "longitude", "-46.63", "arqTentativaEntrega", imagem, "dhHashTentativaEntrega", DhEvento,
                               "chavesNFeEntrega", DadosCTe.Chave("55", 1), "dhEvento", DhEvento };
            string parametros = Param(pares);
            // The call reads its inputs from the string and replaces it through ref with a result
            // XML whose root children include cStat, msgDados and retornoXML. The same string
            // serves as the assertion message on failure.
            Assert.True(cte.CTeEnviarIE(ref parametros), parametros);
            Assert.Equal("135", Saida(parametros, "cStat"));
            Assert.Contains("<hashTentativaEntrega>", Saida(parametros, "msgDados"));
            // Both coordinates come back with a dot and six decimals: -23,55 becomes -23.550000
            // and -46.63 becomes -46.630000.
            Assert.Contains("<latitude>-23.550000</latitude><longitude>-46.630000</longitude>", Saida(parametros, "msgDados"));
            // The destination file matches the retornoXML element of the result.
            Assert.Equal(Saida(parametros, "retornoXML"), File.ReadAllText(destino));

            // Sem arquivoDestino e com quebra de linha depois da declaração: o motivo inválido é apontado.
            pares[21] = "5";
            // Take(8) keeps the first four pairs and Skip(10) resumes right after arquivoDestino,
            // so only that pair is removed, while index 21 now holds tpMotivo 5.
            parametros = Param(pares.Take(8).Concat(pares.Skip(10)).ToArray()).Replace("?><", "?>\n<");
            Assert.False(cte.CTeEnviarIE(ref parametros));
            // With tpMotivo 5 the result carries status -7.
            Assert.Equal("-7", Saida(parametros, "cStat"));
        }

        [Fact]
        public void CTeEnviarCERegistraOComprovanteDeEntrega()
        {
            string chave = DadosCTe.Chave("57", 16), destino = Path.Combine(pasta, "ce.xml"), imagem = Path.Combine(pasta, "recibo.jpg");
            File.WriteAllBytes(imagem, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Index 27 is the value of dhHashEntrega, which is changed below; the
            // pathComprovanteEntrega pair comes last.
            string[] pares = { "siglaWS", "SP", "tpAmb", "2", "nomeCertificado", Ambiente.NomeCertificado, "versao", "4.00",
                               "arqXMLPathCompletoSalva", destino, "nroCECTe", "1", "chCTe", chave, "nProtCTe", "135240000000001",
                               "dhEntrega", DhEvento, "nDocRecebeu", "12345678900", "xNome", "RECEBEDOR TESTE", "latitude", "-23,55",
                               "longitude", "-46.63", "dhHashEntrega", DhEvento, "chavesNFeEntrega", DadosCTe.Chave("55", 1),
                               "dhEvento", DhEvento, "pathComprovanteEntrega", imagem };
            string parametros = Param(pares);
            // The result fields read from this call are cStat, cStatSalvaArq, hashEntrega,
            // msgDados, XMLRet and, on failure, msgResultado.
            Assert.True(cte.CTeEnviarCE(ref parametros), parametros);
            Assert.Equal("135", Saida(parametros, "cStat"));
            Assert.Equal("1", Saida(parametros, "cStatSalvaArq"));
            // The hash returned in hashEntrega is the one embedded as hashEntregaCTe in the event
            // data.
            Assert.Contains("<hashEntregaCTe>" + Saida(parametros, "hashEntrega") + "</hashEntregaCTe>", Saida(parametros, "msgDados"));
            Assert.Contains("<latitude>-23.550000</latitude><longitude>-46.630000</longitude>", Saida(parametros, "msgDados"));
            Assert.Equal(Saida(parametros, "XMLRet"), File.ReadAllText(destino));

            // Replaces the dhHashEntrega value with a bare date that has no time or offset.
            pares[27] = "2024-01-10";
            parametros = Param(pares).Replace("?><", "?>\n<");
            Assert.False(cte.CTeEnviarCE(ref parametros));
            // This failure is checked through the text in msgResultado, not through cStat.
            Assert.Contains("data da entrega não está em um formato válido", Saida(parametros, "msgResultado"));
        }

        [Fact]
        public void CTeEnviarCancIERegistraOCancelamentoDoInsucesso()
        {
            string chave = DadosCTe.Chave("57", 17), destino = Path.Combine(pasta, "canc-ie.xml");
            // The second protocol, 135240000000003, is expected in the event data as nProtIE.
            Assert.True(cte.CTeEnviarCancIE("SP", 2, Ambiente.NomeCertificado, "4.00", destino, out string dados, out _, out int cStat,
                                            out int cStatSalva, out string msg, out _, 1, chave, "135240000000001", "135240000000003",
                                            DhEvento, out string nProt, out _, out string xml, "", "", "", ""), msg);
            Assert.Equal(135, cStat);
            // cStatSalva is expected to be 0 here even though a destination is given, unlike the 1
            // from CTeEnviarCCe, and the file still matches the returned XML.
            Assert.Equal(0, cStatSalva);
            Assert.Contains("<nProtIE>135240000000003</nProtIE>", dados);
            Assert.Equal(xml, File.ReadAllText(destino));

            // An empty CT-e protocol gives the status -11.
            Assert.False(cte.CTeEnviarCancIE("SP", 2, "", "4.00", destino, out dados, out _, out cStat, out cStatSalva, out msg, out _,
                                             1, chave, "", "135240000000003", DhEvento, out nProt, out _, out xml, "", "", "", ""));
            Assert.Equal(-11, cStat);
        }
    }
}
