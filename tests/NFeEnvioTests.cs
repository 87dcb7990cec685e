/*
 * Exercises NFeDLL against the NF-e web services in homologation, where each test builds its own
 * XML, sends it and checks both the output parameters and the files written. Chave produces a
 * fresh access key, NFe wraps it in a minimal 4.00 document, Gravar puts it in the test folder,
 * and Enviar chains the three into a synchronous send. Most tests start from a successful
 * authorization and then go through the follow-up services: consultation, lot receipt, DF-e
 * distribution, cancellation and the procNFe file. The remaining tests check the exact error text
 * and code that each method returns for bad caller input or a production call that is refused.
 */
using System;
using System.IO;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class NFeEnvioTests
    {
        /// <summary>
        /// Namespace used on every generated NFe root and on the enviNFe lot, so the DLL finds the
        /// elements it reads.
        /// </summary>
        private const string Ns = "http://www.portalfiscal.inf.br/nfe";
        /// <summary>
        /// Shared by every test, so the keys drawn in one run come from a single sequence; Next's
        /// upper bound is exclusive, so cNF stays 8 digits (10000000 to 99999998) and nNF runs from
        /// 1 to 999999998 before padding.
        /// </summary>
        private static readonly Random sorteio = new Random();
        /// <summary>
        /// Folder obtained once per test instance, since xUnit builds a new instance for each test;
        /// every input, output and proc file of a test goes here.
        /// </summary>
        private readonly string pasta;
        private readonly NFeDLL nfe = new NFeDLL();

        public NFeEnvioTests()
        {
            pasta = Ambiente.Pasta();
        }

        /// <summary>
        /// Chave de acesso de 44 dígitos (SP, modelo 55, série 1) com número sorteado e dígito verificador.
        /// </summary>
        private static string Chave()
        {
            // Concatenates UF 35, year and month, the CNPJ, model 55 with series 001, a 9-digit
            // number, emission type 1 and an 8-digit cNF, which gives 43 characters when the CNPJ
            // has 14. The offsets used later in NFe depend on that length.
            string chave = "35" + DateTime.Now.ToString("yyMM") + Ambiente.CNPJ + "55001" + sorteio.Next(1, 999999999).ToString("D9") + "1" + sorteio.Next(10000000, 99999999);
            int soma = 0;
            // Walks the 43 digits right to left with weights 2, 3, …, 9 and then back to 2, the
            // modulo-11 weighting of the access key.
            for (int i = 42, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;
            // A remainder of 0 or 1 gives check digit 0, and any other remainder r gives 11 − r.
            // For example, a sum of 250 leaves 250 % 11 = 8, so the digit is 3 and the key reaches
            // 44 characters.
            return chave + (soma % 11 < 2 ? 0 : 11 - soma % 11);
        }

        /// <summary>
        /// NF-e 4.00 compacta: ide, emitente de teste, destinatário, um item e os totais.
        /// </summary>
        private static string NFe(string chave, string tpAmb = "2", string destCNPJ = "99888777000166")
        {
            // Takes cNF from key offset 35 (8 chars), nNF from offset 25 (9 chars, with leading
            // zeros dropped, so 000001234 becomes 1234) and cDV from the last character. The key
            // and these fields have to agree for the service to accept the note.
            return "<NFe xmlns=\"" + Ns + "\"><infNFe versao=\"4.00\" Id=\"NFe" + chave + "\"><ide><cUF>35</cUF><cNF>" + chave.Substring(35, 8)
                + "</cNF><natOp>VENDA</natOp><mod>55</mod><serie>1</serie><nNF>" + chave.Substring(25, 9).TrimStart('0') + "</nNF><dhEmi>"
                + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEmi><tpNF>1</tpNF><idDest>1</idDest><cMunFG>3550308</cMunFG><tpImp>1</tpImp>"
                + "<tpEmis>1</tpEmis><cDV>" + chave.Substring(43) + "</cDV><tpAmb>" + tpAmb + "</tpAmb><finNFe>1</finNFe><indFinal>0</indFinal>"
                + "<indPres>1</indPres><procEmi>0</procEmi><verProc>1.0</verProc></ide><emit><CNPJ>" + Ambiente.CNPJ + "</CNPJ><xNome>"
                + Ambiente.Titular + "</xNome><enderEmit><xLgr>RUA A</xLgr><nro>1</nro><xBairro>CENTRO</xBairro><cMun>3550308</cMun>"
                + "<xMun>SAO PAULO</xMun><UF>SP</UF><CEP>01001000</CEP></enderEmit><IE>111111111111</IE><CRT>3</CRT></emit><dest><CNPJ>"
                + destCNPJ + "</CNPJ><xNome>NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xNome><indIEDest>9</indIEDest></dest>"
                + "<det nItem=\"1\"><prod><cProd>1</cProd><cEAN>SEM GTIN</cEAN><xProd>PRODUTO</xProd><NCM>61091000</NCM><CFOP>5102</CFOP>"
                + "<uCom>UN</uCom><qCom>1.0000</qCom><vUnCom>10.00</vUnCom><vProd>10.00</vProd><cEANTrib>SEM GTIN</cEANTrib><uTrib>UN</uTrib>"
                + "<qTrib>1.0000</qTrib><vUnTrib>10.00</vUnTrib><indTot>1</indTot></prod><imposto><ICMS><ICMS40><orig>0</orig><CST>41</CST>"
                + "</ICMS40></ICMS></imposto></det><total><ICMSTot><vBC>0.00</vBC><vICMS>0.00</vICMS><vProd>10.00</vProd><vNF>10.00</vNF>"
                + "</ICMSTot></total><transp><modFrete>9</modFrete></transp><pag><detPag><tPag>01</tPag><vPag>10.00</vPag></detPag></pag>"
                + "</infNFe></NFe>";
        }

        private string Gravar(string nome, string xml)
        {
            string arquivo = Path.Combine(pasta, nome);
            // Overwrites any existing file of that name, so tests that reuse "nfe.xml" always
            // start from their own content.
            File.WriteAllText(arquivo, xml);
            return arquivo;
        }

        /// <summary>
        /// Envio síncrono da NF-e; devolve o caminho do arquivo autorizado.
        /// </summary>
        private string Enviar(string chave, string destCNPJ, out int cStat, out string msg)
        {
            // The authorized file is named after the key, so tests that call Enviar more than once
            // in the same folder never collide.
            string autorizado = Path.Combine(pasta, chave + "-aut.xml");
            // Always sends in homologation (tpAmb 2) with the test certificate, and discards every
            // output except cStat and the message.
            nfe.NFeEnviar("SP", Gravar(chave + ".xml", NFe(chave, "2", destCNPJ)), "4.00", out _, out _, out cStat, out msg, out _, out _,
                          out _, "", "", "", "", autorizado, Ambiente.NomeCertificado);
            return autorizado;
        }

        [Fact]
        public void EnviaNFeSincronaGravaAAutorizadaEConsultaASituacao()
        {
            // The authorized output goes to a separate file, because passing the input path as the
            // output is refused (see the error test).
            string chave = Chave(), arquivo = Gravar("nfe.xml", NFe(chave)), autorizado = Path.Combine(pasta, "nfe-aut.xml");
            // An empty certificate name is passed here, while Enviar passes
            // Ambiente.NomeCertificado; both forms are expected to authorize.
            string assinada = nfe.NFeEnviar("SP", arquivo, "4.00", out string msgDados, out string msgRetWS, out int cStat, out string msg,
                                            out string recibo, out string dhRecbto, out string tMed, "", "", "", "", autorizado, "");
            Assert.Equal(100, cStat);
            Assert.Equal("100 - Autorizado o uso da NF-e", msg);
            // The request the DLL built is expected to ask for synchronous processing (indSinc 1)
            // when a single NF-e is sent.
            Assert.Contains("<indSinc>1</indSinc>", msgDados);
            Assert.Contains("<Signature", assinada);
            Assert.Contains("<nProt>", msgRetWS);
            Assert.NotEqual("", dhRecbto);
            string procNFe = File.ReadAllText(autorizado);
            Assert.StartsWith("<nfeProc", procNFe);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", procNFe);
            // After authorization the input file is expected to hold the same nfeProc as the
            // output file, so the original unsigned content is not kept.
            Assert.Equal(procNFe, File.ReadAllText(arquivo));

            Assert.True(nfe.ConsultarNFe("SP", 2, "", "4.00", out cStat, out msgDados, out msgRetWS, out msg, chave, "", "", ""));
            Assert.Equal(100, cStat);
            Assert.Contains("<protNFe", msgRetWS);

            string proc = Path.Combine(pasta, "proc.xml");
            // Builds the procNFe from the file that the previous step rewrote. Code 6201 is what
            // this path returns when the note has no cancellation event, and 6217 is returned in
            // the cancellation test.
            Assert.True(nfe.CriarProcNFe(arquivo, out string protocolo, out _, out cStat, "", out msg, out _, out int gravacao, "", "", "", proc, "", out string retXml));
            Assert.Equal(6201, cStat);
            Assert.Equal(0, gravacao);
            // Both the returned protocol and the file written are checked against retXml, so the
            // output parameter and the disk content must match exactly.
            Assert.Matches(@"^\d{15}$", protocolo);
            Assert.Equal(retXml, File.ReadAllText(proc));
            Assert.Contains("<nProt>" + protocolo + "</nProt>", retXml);
        }

        [Fact]
        public void LoteDeDuasNFeCaiDoSincronoParaOAssincronoESaiPeloRecibo()
        {
            string chave1 = Chave(), chave2 = Chave(), autorizado = Path.Combine(pasta, "lote-aut.xml");
            // A lot of two NF-e that asks for synchronous processing. The DLL is expected to
            // rewrite it to indSinc 0, because synchronous mode only takes one note.
            string arquivo = Gravar("lote.xml", "<enviNFe versao=\"4.00\" xmlns=\"" + Ns + "\"><idLote>1</idLote><indSinc>1</indSinc>"
                                                + NFe(chave1) + NFe(chave2) + "</enviNFe>");
            string assinado = nfe.NFeEnviar("SP", arquivo, "4.00", out string msgDados, out _, out int cStat, out string msg,
                                            out string recibo, out _, out _, "", "", "", "", autorizado, Ambiente.NomeCertificado);
            Assert.Equal(103, cStat);
            Assert.Equal("103 - Lote recebido com sucesso", msg);
            Assert.Contains("<indSinc>0</indSinc>", msgDados);
            Assert.Matches(@"^\d{15}$", recibo);
            // Splitting on the closing signature tag and subtracting one counts the signatures, so
            // exactly two means each NF-e was signed once.
            Assert.Equal(2, assinado.Split(new[] { "</Signature>" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(assinado, File.ReadAllText(arquivo));

            // The lot file is passed as the last argument. The search by receipt must return 104
            // and an authorization (cStat 100) for each of the two keys.
            string retorno = nfe.NFeBuscarLoteV3("SP", 2, "", "4.00", out msgDados, out cStat, out msg, recibo, out _, out _, "", "", "", arquivo);
            Assert.Equal(104, cStat);
            Assert.Contains("<nRec>" + recibo + "</nRec>", msgDados);
            Assert.Contains("<chNFe>" + chave1 + "</chNFe>", retorno);
            Assert.Contains("<chNFe>" + chave2 + "</chNFe>", retorno);
            Assert.Equal(2, retorno.Split(new[] { "<cStat>100</cStat>" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void DistribuiDFeAPartirDoNSUPeloNSUEPelaChave()
        {
            // Destination CNPJ is "9" plus 9 random digits plus "0001", which gives 14 characters.
            // A fresh recipient means the distribution holds only the note sent just below, so
            // qtde is 1 and ultNSU equals maxNSU.
            string destinatario = "9" + sorteio.Next(100000000, 999999999) + "0001", chave = Chave();
            Enviar(chave, destinatario, out int cStat, out _);
            Assert.Equal(100, cStat);

            // Starts from NSU "0" with the last flag false, which the request shows as
            // distNSU/ultNSU 0.
            string lote = nfe.NFeDistribuirDFe("AN", 2, "", "1.01", out string msgDados, out _, out cStat, out string msg, destinatario, "35",
                                               "0", out string verAplic, out _, out string ultNSU, out string maxNSU, out _, out _,
                                               out int qtde, false, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.Contains("<distNSU><ultNSU>0</ultNSU></distNSU>", msgDados);
            Assert.Equal(1, qtde);
            Assert.Equal(maxNSU, ultNSU);
            Assert.Contains("<docZip NSU=\"" + ultNSU + "\"", lote);

            // Looking up the same document by key must give back the NSU found above and the
            // procNFe schema name.
            string porChave = nfe.NFeConsultarChNFe("AN", 2, "", "1.01", out _, out _, out cStat, out msg, destinatario, chave, out verAplic,
                                                    out string nsu, out string schema, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.Equal(ultNSU, nsu);
            Assert.Equal("procNFe_v4.00.xsd", schema);
            Assert.StartsWith("<nfeProc", porChave);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", porChave);

            // With the flag true and the NSU passed, the call returns that single document, which
            // must be identical to the lookup by key.
            string porNSU = nfe.NFeDistribuirDFe("AN", 2, "", "1.01", out _, out _, out cStat, out msg, destinatario, "35", nsu, out _, out _,
                                                 out _, out _, out string nsuXML, out _, out _, true, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.Equal(nsu, nsuXML);
            Assert.Equal(porChave, porNSU);
        }

        [Fact]
        public void ConsultaStatusDoServicoECadastro()
        {
            Assert.True(nfe.ConsultarStatus("SP", "SP", 2, "", "4.00", out int cStat, out string msgDados, out _, out string msg, "", "", ""));
            Assert.Equal(107, cStat);
            Assert.Equal("107 - Serviço em Operação", msg);
            Assert.Contains("<cUF>35</cUF>", msgDados);

            // The CNPJ is given formatted with dots, slash and dash. The request must carry only
            // digits, which this assertion compares against Ambiente.CNPJ.
            Assert.True(nfe.ConsultarCadastro("SP", 2, 1, "11.222.333/0001-81", "", "2.00", out cStat, out msgDados, out string msgRetWS, out msg, "", "", ""));
            Assert.Equal(111, cStat);
            Assert.Contains("<CNPJ>" + Ambiente.CNPJ + "</CNPJ>", msgDados);
            Assert.Contains("<infCad><CNPJ>" + Ambiente.CNPJ + "</CNPJ><UF>SP</UF>", msgRetWS);
        }

        [Fact]
        public void InutilizaFaixaDeNumerosEGravaOArquivo()
        {
            // Parameters travel as one XML string passed by ref, and the method replaces it with
            // the result fields, so the same variable is read back below.
            string parametros = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Param><siglaWS>SP</siglaWS><tipoAmbiente>2</tipoAmbiente>"
                + "<nomeCertificado></nomeCertificado><cdEstado>35</cdEstado><ano>24</ano><cnpj>" + Ambiente.CNPJ + "</cnpj><modelo>55</modelo>"
                + "<serie>1</serie><nrNFIni>15</nrNFIni><nrNFFim>20</nrNFFim><justificativa>Numeracao pulada por falha do sistema</justificativa>"
                + "<licenca></licenca><diretorioXML>" + pasta + "</diretorioXML><versao>4.00</versao></Param>";
            Assert.True(nfe.InutilizarNroNF(ref parametros));
            Assert.Contains("<cStat>102</cStat>", parametros);
            Assert.Contains("<nrNFIni>15</nrNFIni>", parametros);
            Assert.Matches("<nProtocoloInut>\\d{15}</nProtocoloInut>", parametros);
            Assert.Contains("<statusGravacao>0</statusGravacao>", parametros);
            // File name is year, CNPJ, model, series without padding, then start and end numbers
            // padded to 9 digits. Here that is 24 + CNPJ + 55 + 1 + 000000015 + 000000020 +
            // "-inu.xml".
            string inutilizada = File.ReadAllText(Path.Combine(pasta, "24" + Ambiente.CNPJ + "551000000015000000020-inu.xml"));
            // The Id, unlike the file name, adds UF 35 and pads the series to 3 digits (001).
            Assert.Contains("<infInut Id=\"ID3524" + Ambiente.CNPJ + "55001000000015000000020\">", inutilizada);
            Assert.Contains("<Signature", inutilizada);
            Assert.Contains("<retInutNFe", inutilizada);
        }

        [Fact]
        public void ChaveDeAcessoSemQuarentaEQuatroDigitosERejeitada()
        {
            // Dropping the first character leaves 43 characters, which the service rejects with
            // 236. The distribution lookup below rejects the same key with the same code.
            string chave = Chave().Substring(1);
            string autorizado = Enviar(chave, "99888777000166", out int cStat, out string msg);
            Assert.Equal(236, cStat);
            Assert.Equal("236 - Rejeição: Chave de Acesso inválida", msg);
            // The output file is still read, so it exists, but it must not contain an nfeProc.
            Assert.DoesNotContain("<nfeProc", File.ReadAllText(autorizado));

            nfe.NFeConsultarChNFe("AN", 2, "", "1.01", out _, out _, out cStat, out msg, Ambiente.CNPJ, chave, out _, out _, out _, "", "", "", "");
            Assert.Equal(236, cStat);
        }

        [Fact]
        public void ErrosDoChamadorVoltamComAMensagemDeCadaMetodo()
        {
            string arquivo = Gravar("nfe.xml", NFe(Chave()));
            // Input and output paths are the same file here, which NFeEnviar refuses by returning
            // the string "Erro" without sending.
            Assert.Equal("Erro", nfe.NFeEnviar("SP", arquivo, "4.00", out _, out _, out _, out string msg, out _, out _, out _, "", "", "", "", arquivo, ""));
            Assert.Equal("NFeEnviar: o arquivo informado no parâmetro 'sArquivoXML' não pode ser o mesmo arquivo informado.", msg);

            nfe.NFeBuscarLoteV3("SP", 2, "", "4.00", out _, out int cStat, out msg, "", out _, out _, "", "", "", arquivo);
            Assert.Equal(-99, cStat);
            Assert.Equal("NFeBuscar: obrigatório informar o número do recibo do GNRE.", msg);

            // A 4-character key fails the 44-character check before any request is made, so the
            // method returns false.
            Assert.False(nfe.ConsultarNFe("SP", 2, "", "4.00", out _, out _, out _, out msg, "3524", "", "", ""));
            Assert.Equal("NFeConsultar: a chave da NF-e está em branco, ou não possui 44 caracteres.", msg);

            // An unknown UF acronym still returns true but reports 5203, so callers must check
            // cStat as well as the boolean.
            Assert.True(nfe.ConsultarNFe("XX", 2, "", "4.00", out cStat, out _, out _, out msg, Chave(), "", "", ""));
            Assert.Equal(5203, cStat);
            Assert.Equal("Não há web service de NF-e para a sigla 'XX'.", msg);

            Assert.False(nfe.ConsultarStatus("SP", "", 2, "", "4.00", out _, out _, out _, out msg, "", "", ""));
            Assert.Equal("NFeConsultaStatus: a sigla da UF é obrigatória.", msg);

            // Document type 3 is outside what ConsultarCadastro accepts, while type 1 succeeds in
            // the status test.
            Assert.False(nfe.ConsultarCadastro("SP", 2, 3, Ambiente.CNPJ, "", "2.00", out _, out _, out _, out msg, "", "", ""));
            Assert.Equal("NFeConsultaCadastro: o tipo do documento não é válida.", msg);

            // An infNFe with no children leaves no emitter UF to read.
            string semEmitente = Gravar("sem-emitente.xml", "<NFe xmlns=\"" + Ns + "\"><infNFe Id=\"NFe" + Chave() + "\"/></NFe>");
            Assert.False(nfe.CriarProcNFe(semEmitente, out _, out _, out cStat, "", out msg, out _, out _, "", "", "", Path.Combine(pasta, "proc.xml"), "", out _));
            Assert.Equal("NFeCriaProcNFe: Não foi possível localizar a UF do emitente no arquivo!", msg);

            string falta = Path.Combine(pasta, "falta.xml");
            Assert.False(nfe.CriarProcNFe(falta, out _, out _, out cStat, "", out msg, out _, out _, "", "", "", Path.Combine(pasta, "proc.xml"), "", out _));
            Assert.Equal("NFeCriaProcNFe: local informado no parâmetro sXMLNFeAssinado não é válido (" + falta + ").", msg);

            // The justification "curta" has fewer than 15 characters, and the error comes back
            // inside msgResultado of the rewritten parameters.
            string parametros = "<Param><siglaWS>SP</siglaWS><tipoAmbiente>2</tipoAmbiente><justificativa>curta</justificativa></Param>";
            Assert.False(nfe.InutilizarNroNF(ref parametros));
            Assert.Contains("<msgResultado>NFeInutilizar: a justificativa da inutilização deve ter pelo menos 15 caracteres.</msgResultado>", parametros);

            nfe.NFeDistribuirDFe("AN", 2, "", "1.01", out _, out _, out _, out msg, "", "35", "0", out _, out _, out _, out _, out _, out _, out _, false, "", "", "", "");
            Assert.Equal("NFeDistribuicaoDFe: CNPJ informado não é válido.", msg);

            nfe.NFeConsultarChNFe("AN", 2, "", "1.01", out _, out _, out _, out msg, Ambiente.CNPJ, "", out _, out _, out _, "", "", "", "");
            Assert.Equal("NFeConsChNFe: obrigatório informar a chave da NF-e.", msg);
        }

        [Fact]
        public void CancelamentoRegistradoChegaAConsultaEAoProcNFe()
        {
            string chave = Chave(), autorizado = Enviar(chave, "99888777000166", out int cStat, out _);
            Assert.Equal(100, cStat);
            string msgDados = "";
            // msgDados is passed by ref and must be initialized first. The cancellation uses the
            // fixed protocol text, not the one from the authorization.
            nfe.CancelarNFeEv("SP", 2, "", "4.00", ref msgDados, out _, out cStat, out _, chave, "135240000000001",
                "Cancelamento por erro de digitação", "", out string nProtCanc, out _, "", "", "", "", out _, "", "");
            Assert.Equal(135, cStat);

            string proc = Path.Combine(pasta, "proc-can.xml");
            // With a registered cancellation, CriarProcNFe returns 6217 and also returns the
            // cancellation event, whose nProt must match the protocol from the cancel call.
            Assert.True(nfe.CriarProcNFe(autorizado, out string protocolo, out string retCancNFe, out cStat, "", out string msg, out _,
                out int gravacao, "", "", "", proc, "", out string retXml));
            Assert.Equal(6217, cStat);
            Assert.StartsWith("<procEventoNFe", retCancNFe);
            Assert.Contains("<nProt>" + nProtCanc + "</nProt>", retCancNFe);
            Assert.Equal(retXml, File.ReadAllText(proc));
            Assert.Contains("<nProt>" + protocolo + "</nProt>", retXml);

            // After cancellation the consultation reports 101 and includes the event.
            Assert.True(nfe.ConsultarNFe("SP", 2, "", "4.00", out cStat, out _, out string msgRetWS, out msg, chave, "", "", ""));
            Assert.Equal(101, cStat);
            Assert.Contains("<procEventoNFe", msgRetWS);
        }

        [Fact]
        public void CancelamentoEmProducaoERecusadoPelaLicencaSemRegistrarNemGravar()
        {
            string chave = Chave();
            Enviar(chave, "99888777000166", out int cStat, out _);
            string msgDados = "", saida = Path.Combine(pasta, "producao");
            Directory.CreateDirectory(saida);
            // tipoAmbiente 1 together with a licence makes the call depend on the licence service.
            // The call returns true but with cStat −99, leaves every output empty and writes
            // nothing to the output folder.
            Assert.True(nfe.CancelarNFeEv("SP", 1, "", "4.00", ref msgDados, out string msgRetWS, out cStat, out string msg, chave,
                "135240000000001", "Cancelamento por erro de digitação", "", out string nProtCanc, out _, "", "", "",
                "ABCD-1234-EFGH", out string xmlRet, saida, saida));
            Assert.Equal(-99, cStat);
            Assert.Equal("Não foi possível confirmar a licença: o serviço de licenças não está acessível nesta máquina.", msg);
            Assert.Equal("", msgDados + msgRetWS + nProtCanc + xmlRet);
            Assert.Empty(Directory.GetFiles(saida));

            // The note is consulted in homologation afterwards and is still authorized (100), so
            // the refused production cancellation did not reach the service.
            Assert.True(nfe.ConsultarNFe("SP", 2, "", "4.00", out cStat, out _, out _, out _, chave, "", "", ""));
            Assert.Equal(100, cStat);
        }

        [Fact]
        public void ProducaoSemServicoDeLicencaNaoEnviaNFe()
        {
            // tpAmb "1" marks the NF-e itself as production, which together with the licence
            // argument makes the send check the licence first.
            string xml = NFe(Chave(), "1"), arquivo = Gravar("producao.xml", xml), autorizado = Path.Combine(pasta, "producao-aut.xml");
            Assert.Equal("Erro", nfe.NFeEnviar("SP", arquivo, "4.00", out string msgDados, out _, out int cStat, out string msg, out _, out _,
                                               out _, "", "", "", "LICENCA-TESTE", autorizado, Ambiente.NomeCertificado));
            Assert.Equal(-99, cStat);
            Assert.StartsWith("NFeEnviar: Erro ao consultar a licença.", msg);
            Assert.Equal("", msgDados);
            // The refused send must neither create the authorized file nor rewrite the input,
            // which still equals the XML generated.
            Assert.False(File.Exists(autorizado));
            Assert.Equal(xml, File.ReadAllText(arquivo));
        }
    }
}
