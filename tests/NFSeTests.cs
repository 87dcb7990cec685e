/*
 * Runs NFS-e round trips through NFSeDLL. Helpers write ABRASF request files, a batch or NFS-e is
 * sent, and the returned protocol or note number feeds the cancellation and several of the queries
 * by protocol, RPS, batch situation and taken service. Success paths mostly expect cStat 5000 and
 * look for operation names in the returned XML and SOAP messages. Most tests then try a bad input
 * and check the message of the early exit. All files go to the folder given by Ambiente.Pasta, and
 * helpers overwrite files of the same name.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NFe_DLL.Dll;
using NFSe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Envio e consultas de NFS-e pelo NFSeDLL, em homologação, com lotes ABRASF escritos pelo teste;
    /// a consulta de São Paulo e a do GTIN param na licença (produção).
    /// </summary>
    public class NFSeTests
    {
        private const string Municipio = "3550308";
        /// <summary>
        /// Used as the tomador CNPJ inside every RPS and as the consulting party in the
        /// taken-service query.
        /// </summary>
        private const string Tomador = "11444777000161";
        /// <summary>
        /// Starts with a space so it can follow a root element name directly.
        /// </summary>
        private const string Ns = " xmlns=\"http://www.abrasf.org.br/nfse.xsd\"";
        private readonly string pasta;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own NFSeDLL.
        /// </summary>
        private readonly NFSeDLL nfse = new NFSeDLL();

        public NFSeTests()
        {
            pasta = Ambiente.Pasta();
        }

        /// <summary>
        /// Pairs the configured CNPJ with municipal registration 123, the same value the cancel and
        /// query calls pass as their registration argument.
        /// </summary>
        private static string Prestador => "<Prestador><CpfCnpj><Cnpj>" + Ambiente.CNPJ + "</Cnpj></CpfCnpj><InscricaoMunicipal>123</InscricaoMunicipal></Prestador>";

        /// <summary>
        /// Builds one RPS whose Id is 'R' plus its number, so a different number per test also
        /// gives a different Id.
        /// </summary>
        private static string Rps(string numero) =>
            "<Rps><InfDeclaracaoPrestacaoServico Id=\"R" + numero + "\"><Rps><IdentificacaoRps><Numero>" + numero + "</Numero><Serie>A</Serie><Tipo>1</Tipo>"
            + "</IdentificacaoRps><DataEmissao>2024-03-05</DataEmissao></Rps><Servico><Valores><ValorServicos>100.00</ValorServicos></Valores></Servico>"
            + Prestador + "<Tomador><IdentificacaoTomador><CpfCnpj><Cnpj>" + Tomador + "</Cnpj></CpfCnpj></IdentificacaoTomador></Tomador>"
            + "</InfDeclaracaoPrestacaoServico></Rps>";

        /// <summary>
        /// Overwrites any file of that name in the test folder and returns the full path.
        /// </summary>
        private string Arquivo(string nome, string xml)
        {
            string caminho = Path.Combine(pasta, nome);
            File.WriteAllText(caminho, xml);
            return caminho;
        }

        /// <summary>
        /// Writes a one-RPS batch to a file named after its root. Root EnviarLoteRpsEnvio with
        /// number 7 gives EnviarLoteRpsEnvio.xml holding LoteRps Id L7, NumeroLote 7 and RPS number
        /// 7.
        /// </summary>
        private string Lote(string raiz, string numero) =>
            Arquivo(raiz + ".xml", "<" + raiz + Ns + "><LoteRps Id=\"L" + numero + "\" versao=\"2.03\"><NumeroLote>" + numero + "</NumeroLote>" + Prestador
                    + "<QuantidadeRps>1</QuantidadeRps><ListaRps>" + Rps(numero) + "</ListaRps></LoteRps></" + raiz + ">");

        private static string Numero(string listaNFSe) =>
            XDocument.Parse(listaNFSe).Descendants().First(e => e.Name.LocalName == "Numero").Value;

        /// <summary>
        /// Envia um lote assíncrono e devolve o protocolo.
        /// </summary>
        private string EnviarLote(string numero, out string resposta)
        {
            string msg = "";
            // Every batch answer goes to the same ret.xml, overwriting the previous one.
            resposta = nfse.EnviaLoteRPSAssinc(Municipio, Ambiente.NomeCertificado, 2, "2.03", Lote("EnviarLoteRpsEnvio", numero), Path.Combine(pasta, "ret.xml"),
                out int cStat, ref msg, Ambiente.CNPJ, out string nrLote, out string dtRecebimento, out string protocolo, out string lista, "", "", "", "");
            Assert.True(cStat == 5000, msg);
            // The batch number read back must equal the number written into NumeroLote.
            Assert.Equal(numero, nrLote);
            Assert.NotEqual("", dtRecebimento);
            return protocolo;
        }

        private string GerarNFSe(string numero)
        {
            // The response is both returned and written to gerar-ret.xml; the assert below
            // requires the two to be identical.
            string ret = nfse.GerarNFSeEnvioV2(Municipio, Ambiente.NomeCertificado, 2, "2.03", Arquivo("gerar.xml", "<GerarNfseEnvio" + Ns + ">" + Rps(numero) + "</GerarNfseEnvio>"),
                Path.Combine(pasta, "gerar-ret.xml"), out int cStat, out string msg, out string listaNFSe, out string alertas, out string lista, out string tx, out string rx, "", "", "", "");
            Assert.True(cStat == 5000, msg);
            // tx and rx hold the outgoing and incoming SOAP messages, which are checked by their
            // operation names.
            Assert.Contains("GerarNfseRequest", tx);
            Assert.Contains("GerarNfseResposta", rx);
            Assert.Equal(ret, File.ReadAllText(Path.Combine(pasta, "gerar-ret.xml")));
            return listaNFSe;
        }

        [Fact]
        public void EnviaLoteAssincronoERecebeProtocolo()
        {
            string protocolo = EnviarLote("7", out string resposta);
            Assert.Matches(@"^\d{15}$", protocolo);
            Assert.Contains("EnviarLoteRpsResposta", resposta);

            string msg = "";
            // A missing input file must give an empty return string and a message, not an
            // exception.
            Assert.Equal("", nfse.EnviaLoteRPSAssinc(Municipio, Ambiente.NomeCertificado, 2, "2.03", Path.Combine(pasta, "nao-existe.xml"), Path.Combine(pasta, "ret.xml"),
                out int cStat, ref msg, Ambiente.CNPJ, out string nrLote, out string dt, out protocolo, out string lista, "", "", "", ""));
            Assert.Contains("não foi localizado", msg);
        }

        [Fact]
        public void EnviaLoteSincronoDevolveNFSeEMensagensSoap()
        {
            string entrada = Lote("EnviarLoteRpsSincronoEnvio", "8");
            string msgDados = "";
            string resposta = nfse.EnviaLoteRPSSincrono_v2(Municipio, Ambiente.NomeCertificado, 2, "2.03", entrada, Path.Combine(pasta, "ret.xml"), ref msgDados,
                out int cStat, out string msg, Ambiente.CNPJ, out string nrLote, out string dt, out string protocolo, out string listaNFSe, out string lista,
                out string alertas, out string listaLote, out string tx, out string rx, "", "", "", "");
            Assert.True(cStat == 5000, msg);
            // Splitting on the tag and subtracting one counts its occurrences: two signature tags
            // split the text into three parts, giving 2.
            Assert.Equal(2, msgDados.Split(new[] { "<Signature xmlns" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<IdentificacaoRps><Numero>8</Numero>", listaNFSe);
            Assert.Contains("<CodigoVerificacao>", listaNFSe);
            Assert.Contains("RecepcionarLoteRpsSincronoRequest", tx);
            Assert.Contains("EnviarLoteRpsSincronoResposta", rx);
            Assert.Contains(protocolo, resposta);

            // Using the input file also as the response file must be refused with the message
            // below.
            nfse.EnviaLoteRPSSincrono_v2(Municipio, Ambiente.NomeCertificado, 2, "2.03", entrada, entrada, ref msgDados, out cStat, out msg, Ambiente.CNPJ,
                out nrLote, out dt, out protocolo, out listaNFSe, out lista, out alertas, out listaLote, out tx, out rx, "", "", "", "");
            Assert.Contains("não pode ser o mesmo do arquivo de resposta", msg);
        }

        [Fact]
        public void GeraNFSeGravaARespostaECancela()
        {
            // The number comes from a freshly generated NFS-e, so the cancellation targets a note
            // that exists.
            string numero = Numero(GerarNFSe("9"));

            // msgDados returns the signed cancel request, whose InfPedidoCancelamento Id is 'C'
            // plus the note number.
            string resposta = nfse.CancelarNFSe(Municipio, Ambiente.NomeCertificado, 2, "2.03", out string msgDados, out int cStat, out string msg, Ambiente.CNPJ, "123",
                numero, "", "1", "Erro na emissão", out string sucesso, out string dtHora, out string lista, "", "", "", "");
            Assert.True(cStat == 5000, msg);
            Assert.Equal("true", sucesso);
            Assert.NotEqual("", dtHora);
            Assert.Contains("<InfPedidoCancelamento Id=\"C" + numero + "\">", msgDados);
            Assert.Contains("<Signature", msgDados);
            Assert.Contains("CancelarNfseResposta", resposta);

            Assert.Equal("", nfse.GerarNFSeEnvioV2(Municipio, Ambiente.NomeCertificado, 2, "2.03", Path.Combine(pasta, "nao-existe.xml"), Path.Combine(pasta, "r.xml"),
                out cStat, out msg, out string listaNFSe, out string alertas, out lista, out string tx, out string rx, "", "", "", ""));
            Assert.StartsWith("NFSeGeraNFSe_V2: Erro: o arquivo de entrada", msg);

            // With both the municipality code and the reason empty, the message must name the
            // municipality.
            nfse.CancelarNFSe("", Ambiente.NomeCertificado, 2, "2.03", out msgDados, out cStat, out msg, Ambiente.CNPJ, "123",
                numero, "", "1", "", out sucesso, out dtHora, out lista, "", "", "", "");
            Assert.Equal("NFSeCancelarNFSe: o código do município não foi informado.", msg);
        }

        [Fact]
        public void ConsultaLoteRPSPeloProtocolo()
        {
            string protocolo = EnviarLote("10", out _);
            // xmlEnvio goes in empty and comes back holding the built request, which must carry
            // the protocol.
            string xmlEnvio = "";
            Assert.True(nfse.ConsultarLoteRPS(Municipio, Ambiente.NomeCertificado, 2, "2.03", ref xmlEnvio, out string xmlRetorno, out int cStat, out string msg,
                Ambiente.CNPJ, "123", protocolo, out string lista, "", "", "", ""), msg);
            Assert.Contains("<Protocolo>" + protocolo + "</Protocolo>", xmlEnvio);
            Assert.Contains("<IdentificacaoRps><Numero>10</Numero>", xmlRetorno);

            xmlEnvio = "";
            // The unknown protocol 999 must give code E86 both as the message prefix and as a
            // Codigo element in lista.
            Assert.False(nfse.ConsultarLoteRPS(Municipio, Ambiente.NomeCertificado, 2, "2.03", ref xmlEnvio, out xmlRetorno, out cStat, out msg,
                Ambiente.CNPJ, "123", "999", out lista, "", "", "", ""));
            Assert.StartsWith("E86 - ", msg);
            Assert.Contains("<Codigo>E86</Codigo>", lista);
        }

        [Fact]
        public void ConsultaNFSePeloRPS()
        {
            // The batch is sent first so that RPS 11 exists to be found; its protocol is not
            // needed.
            EnviarLote("11", out _);
            string arquivo = Arquivo("consulta.xml", "<ConsultarNfseRpsEnvio" + Ns + "><IdentificacaoRps><Numero>11</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>"
                                                     + Prestador + "</ConsultarNfseRpsEnvio>");
            string xmlEnvio = "";
            Assert.True(nfse.ConsultarNFSeRPS(Municipio, Ambiente.NomeCertificado, 2, "2.03", ref xmlEnvio, arquivo, Path.Combine(pasta, "saida.xml"),
                out int cStat, out string msg, out string xmlRetorno, Ambiente.CNPJ, "123", "11", "A", "1", out string lista, "", "", "", ""), msg);
            // Here the request comes from the file, and xmlEnvio must return its exact text.
            Assert.Equal(File.ReadAllText(arquivo), xmlEnvio);
            Assert.Contains("<ConsultarNfseRpsResposta", xmlRetorno);
            Assert.Contains("<CompNfse>", xmlRetorno);

            // The output path sits in a folder that does not exist, which makes the call return
            // false with a directory message.
            Assert.False(nfse.ConsultarNFSeRPS(Municipio, Ambiente.NomeCertificado, 2, "2.03", ref xmlEnvio, arquivo, Path.Combine(pasta, "nada", "saida.xml"),
                out cStat, out msg, out xmlRetorno, Ambiente.CNPJ, "123", "11", "A", "1", out lista, "", "", "", ""));
            Assert.StartsWith("NFSeConsultaNFSeRPS: Diretório informado", msg);
        }

        [Fact]
        public void ConsultaSituacaoDoLote()
        {
            string protocolo = EnviarLote("12", out _);
            string arquivo = Arquivo("situacao.xml", "<ConsultarSituacaoLoteRpsEnvio" + Ns + ">" + Prestador + "<Protocolo>" + protocolo + "</Protocolo></ConsultarSituacaoLoteRpsEnvio>");
            Assert.True(nfse.ConsultarSituacaoLoteRPS(Municipio, Ambiente.NomeCertificado, 2, "2.03", out string xmlEnvio, arquivo, out string xmlRetorno, out int cStat,
                out string msg, Ambiente.CNPJ, "123", protocolo, out string nrLote, out string situacao, out string lista, "", "", "", ""), msg);
            // The batch number is read back from the situation answer and must match the 12 sent.
            Assert.Equal("12", nrLote);
            Assert.Equal("4", situacao);
            Assert.Contains("ConsultarSituacaoLoteRpsResposta", xmlRetorno);

            Assert.False(nfse.ConsultarSituacaoLoteRPS(Municipio, Ambiente.NomeCertificado, 2, "2.03", out xmlEnvio, Path.Combine(pasta, "nao-existe.xml"), out xmlRetorno,
                out cStat, out msg, Ambiente.CNPJ, "123", protocolo, out nrLote, out situacao, out lista, "", "", "", ""));
            Assert.Contains("não localizado!", msg);
        }

        [Fact]
        public void ConsultaNFSeDeServicoTomadoPorXml()
        {
            string numero = Numero(GerarNFSe("13"));
            // This query takes all its inputs as one XML string and rewrites that string by ref,
            // adding cStat, MsgResultado, ListaNFSe, MsgDados and SoapMsgTx elements.
            string parametros = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Param><CdMunicipio>" + Municipio + "</CdMunicipio><NomeCertificado>" + Ambiente.NomeCertificado
                                + "</NomeCertificado><TipoAmbiente>2</TipoAmbiente><Versao>2.03</Versao><CNPJCPFConsulente>" + Tomador + "</CNPJCPFConsulente>"
                                + "<NumeroNfse>" + numero + "</NumeroNfse><DataInicialEmissao>01/01/2024</DataInicialEmissao><Pagina>1</Pagina><Licenca></Licenca></Param>";
            string xml = parametros;
            string resposta = nfse.ConsultarNFSeServicoTomado(ref xml);
            XElement param = XElement.Parse(xml);
            Assert.True(param.Element("cStat").Value == "5000", param.Element("MsgResultado").Value);
            Assert.Contains("<Numero>" + numero + "</Numero>", param.Element("ListaNFSe").Value);
            // The day/month/year start date in the parameters must appear as year-month-day in the
            // request.
            Assert.Contains("<DataInicial>2024-01-01</DataInicial>", param.Element("MsgDados").Value);
            Assert.Contains("ConsultarNfseServicoTomadoRequest", param.Element("SoapMsgTx").Value);
            Assert.Contains("ConsultarNfseServicoTomadoResposta", resposta);

            // Nas saídas antecipadas (validação, licença em produção) o XML volta com cStat e a mensagem.
            xml = parametros.Replace("<TipoAmbiente>2<", "<TipoAmbiente>3<");
            // TipoAmbiente 3 fails validation, giving an empty return and cStat -1.
            Assert.Equal("", nfse.ConsultarNFSeServicoTomado(ref xml));
            Assert.Equal("-1", XElement.Parse(xml).Element("cStat").Value);
            Assert.StartsWith("NFSeConsultarServicoTomado:", XElement.Parse(xml).Element("MsgResultado").Value);

            // TipoAmbiente 1 reaches the license check and gets -99; a line break after the XML
            // declaration must not stop the parameters from being read and rewritten.
            xml = parametros.Replace("<TipoAmbiente>2<", "<TipoAmbiente>1<").Replace("?><Param>", "?>\r\n<Param>");
            Assert.Equal("", nfse.ConsultarNFSeServicoTomado(ref xml));
            Assert.Equal("-99", XElement.Parse(xml).Element("cStat").Value);
            Assert.StartsWith("NFSeConsultarServicoTomado: Erro ao consultar a licença.", XElement.Parse(xml).Element("MsgResultado").Value);

            // Consulta só pelo período (sem NumeroNfse), com data inválida.
            xml = parametros.Replace("<NumeroNfse>" + numero + "</NumeroNfse>", "").Replace("01/01/2024", "32/01/2024");
            // Day 32 must be quoted back in the message with cStat -1.
            Assert.Equal("", nfse.ConsultarNFSeServicoTomado(ref xml));
            Assert.Equal("-1", XElement.Parse(xml).Element("cStat").Value);
            Assert.Equal("NFSeConsultarServicoTomado: a data '32/01/2024' não é válida.", XElement.Parse(xml).Element("MsgResultado").Value);
        }

        [Fact]
        public void ConsultaNFSeRecebidasSPParaNaLicenca()
        {
            // Elapsed time is measured so that the license failure must come back within 30
            // seconds.
            DateTime inicio = DateTime.Now;
            Assert.False(nfse.ConsultarNFSeRecebidasSP("1", Ambiente.CNPJ, Ambiente.CNPJ, "", "01/03/2024", "31/03/2024", 1, "", out int cStat,
                out string nfes, out string alertas, out string erros, out string msg));
            Assert.Equal(-99, cStat);
            // The expected message has two spaces after the colon.
            Assert.StartsWith("ConsultarNFSeRecebidasSP:  Erro ao consultar a licença.", msg);
            Assert.True(DateTime.Now - inicio < TimeSpan.FromSeconds(30));

            // Data vazia não lança: termina com mensagem e cStat.
            Assert.False(nfse.ConsultarNFSeRecebidasSP("1", Ambiente.CNPJ, Ambiente.CNPJ, "", "", "31/03/2024", 1, "", out cStat,
                out nfes, out alertas, out erros, out msg));
            Assert.Equal(-99, cStat);
            Assert.StartsWith("ConsultarNFSeRecebidasSP: ", msg);
        }

        [Fact]
        public void ConsultaGTINParaNaLicenca()
        {
            NFeDLL nfe = new NFeDLL();
            // A well-formed GTIN reaches the license check and gets -99, while the short code
            // '123' below gets a message calling the code blank.
            Assert.False(nfe.ConsultarGTIN(Ambiente.NomeCertificado, "1.00", "7891000100103", out string msgDados, out string ret, out int cStat, out string msg,
                out string dhResp, out string xProd, out string ncm, out string cest, out string cest2, out string cest3, "", "", "", ""));
            Assert.Equal(-99, cStat);
            Assert.StartsWith("Erro ao consultar a licença.", msg);

            Assert.False(nfe.ConsultarGTIN(Ambiente.NomeCertificado, "1.00", "123", out msgDados, out ret, out cStat, out msg,
                out dhResp, out xProd, out ncm, out cest, out cest2, out cest3, "", "", "", ""));
            Assert.StartsWith("NFeConsultarGTIN: o código GTIN está em branco", msg);
        }
    }
}
