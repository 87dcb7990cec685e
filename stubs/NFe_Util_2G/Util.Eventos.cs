// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Comum;

namespace NFe_Util_2G
{
    public partial class Util
    {
        private const string NsEventoNFe = "http://www.portalfiscal.inf.br/nfe";
        private const string NsGNRE = "http://www.gnre.pe.gov.br";
        private const string VerAplicEvento = "NFe_Util_2G";
        private const string CondicaoUsoCCe = "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, "
            + "de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, "
            + "desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de "
            + "calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados "
            + "cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.";
        private const string CondicaoUsoAtor = "O emitente ou destinatario da NF-e, declara que permite o transportador declarado "
            + "no campo CNPJ/CPF deste evento a autorizar os transportadores subcontratados ou redespachados a terem acesso ao "
            + "download da NF-e";

        /// <summary>
        /// Monta o envEvento com um evento (Id "ID" + tpEvento + chave + nSeq com 2 dígitos), assina o
        /// infEvento, envia ao serviço de eventos e lê o retEvento para cStat, msg, protocolo e data.
        /// Retorna o procEventoNFe (evento + retEvento) quando registrado (135/136), senão "".
        /// Sem documento do autor, usa o CNPJ/CPF do certificado; sem dhEvento, a hora atual.
        /// Fora da homologação, a licença não se confirma: "" com -99, sem nada enviar.
        /// </summary>
        private string EventoNFe(string cert, int tpAmb, string cOrgao, string documento, string chave, string dhEvento,
            string tpEvento, int nSeq, string detEvento, ref string msgDados, ref string msgRetWS, ref int cStat,
            ref string msg, ref string nProt, ref string dhProt)
        {
            if (Licenca.Recusar(tpAmb, out cStat, out msg))
                return "";
            X509Certificate2 certificado = Certificados.Buscar(cert, out msg);
            if (certificado == null)
            {
                cStat = 5403;
                return "";
            }
            if (string.IsNullOrEmpty(documento))
                Certificados.Titular(certificado, out _, out documento);
            if (string.IsNullOrEmpty(dhEvento))
                dhEvento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

            string evento = "<evento versao=\"1.00\"><infEvento Id=\"ID" + tpEvento + chave + nSeq.ToString("00") + "\">"
                + TagEvento("cOrgao", cOrgao) + TagEvento("tpAmb", tpAmb) + TagEvento(documento.Length == 11 ? "CPF" : "CNPJ", documento)
                + TagEvento("chNFe", chave) + TagEvento("dhEvento", dhEvento) + TagEvento("tpEvento", tpEvento)
                + TagEvento("nSeqEvento", nSeq) + TagEvento("verEvento", "1.00")
                + "<detEvento versao=\"1.00\">" + detEvento + "</detEvento></infEvento></evento>";
            msgDados = AssinaturaXml.Assinar("<envEvento xmlns=\"" + NsEventoNFe + "\" versao=\"1.00\"><idLote>1</idLote>"
                + evento + "</envEvento>", "infEvento", "Id", certificado);
            msgRetWS = Autoridades.NFeRecepcaoEvento(msgDados);

            XmlNode retEvento = Autoridades.Ler(msgRetWS).GetElementsByTagName("retEvento", NsEventoNFe)[0];
            cStat = int.Parse(Autoridades.Texto(retEvento, "cStat"));
            msg = cStat + " - " + Autoridades.Texto(retEvento, "xMotivo");
            if (cStat != 135 && cStat != 136)
                return "";
            nProt = Autoridades.Texto(retEvento, "nProt");
            dhProt = Autoridades.Texto(retEvento, "dhRegEvento");
            XmlNode assinado = Autoridades.Ler(msgDados).GetElementsByTagName("evento", NsEventoNFe)[0];
            return "<procEventoNFe xmlns=\"" + NsEventoNFe + "\" versao=\"1.00\">" + assinado.OuterXml + retEvento.OuterXml + "</procEventoNFe>";
        }

        private static string TagEvento(string nome, object valor)
        {
            return "<" + nome + ">" + SecurityElement.Escape(Convert.ToString(valor, CultureInfo.InvariantCulture)) + "</" + nome + ">";
        }

        public string CancelaNFEvento(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string nProt, string justif,
            string dhEvento, ref string nProtCanc, ref string dProtCanc, string proxy, string usuario, string senha,
            string licenca)
        {
            string det = TagEvento("descEvento", "Cancelamento") + TagEvento("nProt", nProt) + TagEvento("xJust", justif);
            return EventoNFe(cert, tpAmb, chave.Substring(0, 2), "", chave, dhEvento, "110111", 1, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref nProtCanc, ref dProtCanc);
        }

        public string EnviaCCe2G(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string texto, int textoAcentuado,
            int nSeq, string dataCorrecao, ref string nroProt, ref string dhProt, string proxy, string usuario,
            string senha, string licenca)
        {
            string det = TagEvento("descEvento", "Carta de Correcao") + TagEvento("xCorrecao", texto) + TagEvento("xCondUso", CondicaoUsoCCe);
            return EventoNFe(cert, tpAmb, chave.Substring(0, 2), "", chave, dataCorrecao, "110110", nSeq, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref nroProt, ref dhProt);
        }

        /// <summary>
        /// Evento EPEC (110140) com os dados lidos do XML da NF-e (chave, emitente, destinatário, totais).
        /// </summary>
        public string EnviaEPEC(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string xmlText, string dhEvento, ref string nProt,
            ref string dhProt, ref string listaChavesPendentes, string proxy, string usuario, string senha,
            string licenca)
        {
            XmlDocument nfe = Autoridades.Ler(xmlText);
            Func<string, string, string> campo = (pai, tag) =>
            {
                XmlNode no = nfe.SelectSingleNode("//*[local-name()='" + pai + "']/*[local-name()='" + tag + "']");
                return no == null ? "" : no.InnerText;
            };
            XmlNode id = nfe.SelectSingleNode("//*[local-name()='infNFe']/@Id");
            string chave = id == null ? "" : id.Value.Replace("NFe", "");
            string emitente = campo("emit", "CNPJ") != "" ? campo("emit", "CNPJ") : campo("emit", "CPF");
            string dest = campo("dest", "CNPJ") != "" ? TagEvento("CNPJ", campo("dest", "CNPJ")) : TagEvento("CPF", campo("dest", "CPF"));
            string det = TagEvento("descEvento", "EPEC") + TagEvento("cOrgaoAutor", campo("ide", "cUF")) + TagEvento("tpAutor", 1)
                + TagEvento("verAplic", VerAplicEvento) + TagEvento("dhEmi", campo("ide", "dhEmi")) + TagEvento("tpNF", campo("ide", "tpNF"))
                + TagEvento("IE", campo("emit", "IE")) + "<dest>" + TagEvento("UF", campo("enderDest", "UF")) + dest
                + TagEvento("vNF", campo("ICMSTot", "vNF")) + TagEvento("vICMS", campo("ICMSTot", "vICMS"))
                + TagEvento("vST", campo("ICMSTot", "vST")) + "</dest>";
            return EventoNFe(cert, tpAmb, "91", emitente, chave, dhEvento, "110140", 1, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref nProt, ref dhProt);
        }

        /// <summary>
        /// Manifestação do destinatário: tpEvento 0-3 → 210200, 210210, 210220, 210240 (este com xJust).
        /// </summary>
        public string EnviaManDest(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string CNPJAutor, string dhEvento,
            int tpEvento, string justif, ref string nProt, ref string dhProt, string proxy, string usuario,
            string senha, string licenca)
        {
            string[] codigos = { "210200", "210210", "210220", "210240" };
            string[] descricoes = { "Confirmacao da Operacao", "Ciencia da Operacao", "Desconhecimento da Operacao", "Operacao nao Realizada" };
            string det = TagEvento("descEvento", descricoes[tpEvento]) + (tpEvento == 3 ? TagEvento("xJust", justif) : "");
            return EventoNFe(cert, tpAmb, "91", CNPJAutor, chave, dhEvento, codigos[tpEvento], 1, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref nProt, ref dhProt);
        }

        public string EnviaPedProrrog(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string nProt, string itensPedido,
            string tpEvento, int textoAcentuado, int nroSeq, string dataEvento, ref string retNroProt,
            ref string retDhProt, string proxy, string usuario, string senha, string licenca)
        {
            string det = TagEvento("descEvento", "Pedido de Prorrogacao") + TagEvento("nProt", nProt) + itensPedido;
            return EventoNFe(cert, tpAmb, chave.Substring(0, 2), "", chave, dataEvento, tpEvento, nroSeq, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref retNroProt, ref retDhProt);
        }

        public string EnviaCancPedProrrog(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string tpEvento, string idPedidoCancelado,
            string nProt, int textoAcentuado, int nroSeq, string dataEvento, ref string retNroProt,
            ref string retDhProt, string proxy, string usuario, string senha, string licenca)
        {
            string det = TagEvento("descEvento", "Cancelamento de Pedido de Prorrogacao")
                + TagEvento("idPedidoCancelado", idPedidoCancelado) + TagEvento("nProt", nProt);
            return EventoNFe(cert, tpAmb, chave.Substring(0, 2), "", chave, dataEvento, tpEvento, nroSeq, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref retNroProt, ref retDhProt);
        }

        /// <summary>
        /// Evento ator interessado (110150); registrado, devolve o cStat do lote (128).
        /// </summary>
        public string EnviaAtorInter(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string CNPJCPFAutor, string dhEvento,
            string orgaoAutor, int tpAutor, string verAplic, string CNPJCPFAutorizado, int tpAutorizacao,
            int nroSeqEvento, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario,
            string senha, string licenca)
        {
            string det = TagEvento("descEvento", "Ator interessado na NF-e") + TagEvento("cOrgaoAutor", orgaoAutor)
                + TagEvento("tpAutor", tpAutor) + TagEvento("verAplic", verAplic)
                + "<autXML>" + TagEvento(CNPJCPFAutorizado.Length == 11 ? "CPF" : "CNPJ", CNPJCPFAutorizado) + "</autXML>"
                + TagEvento("tpAutorizacao", tpAutorizacao) + (tpAutorizacao == 1 ? TagEvento("xCondUso", CondicaoUsoAtor) : "");
            string procEvento = EventoNFe(cert, tpAmb, "91", CNPJCPFAutor, chave, dhEvento, "110150", nroSeqEvento, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref nroProtocolo, ref dhProtocolo);
            // Evento registrado: o código devolvido é o do lote (128), como os chamadores esperam.
            if (cStat == 135)
            {
                XmlDocument retorno = Autoridades.Ler(msgRetWS);
                cStat = int.Parse(Autoridades.Texto(retorno, "cStat"));
                msg = cStat + " - " + Autoridades.Texto(retorno, "xMotivo");
            }
            return procEvento;
        }

        /// <summary>
        /// Conteúdo do arquivo em Base64: 7340 codificado, 7341 arquivo não lido.
        /// </summary>
        public string encodeBase64(string path, ref int cStat, ref string msg)
        {
            try
            {
                string base64 = Convert.ToBase64String(File.ReadAllBytes(path));
                cStat = 7340;
                msg = "Arquivo codificado em Base64.";
                return base64;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                cStat = 7341;
                msg = "Não foi possível ler o arquivo '" + path + "': " + e.Message;
                return "";
            }
        }

        /// <summary>
        /// SHA-1 do texto (UTF-8) em Base64.
        /// </summary>
        public string calcSha1(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        public string EnviaCENFE(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string dhEvento, int nroCENFe,
            string verAplic, string dhEntrega, string nDoc, string xNome, double lat, double @long, string hash,
            string dhHash, ref string nroProt, ref string dhProt, string proxy, string usuario, string senha,
            string licenca)
        {
            string det = TagEvento("descEvento", "Comprovante de Entrega da NF-e") + TagEvento("cOrgaoAutor", chave.Substring(0, 2))
                + TagEvento("tpAutor", 1) + TagEvento("verAplic", verAplic) + TagEvento("dhEntrega", dhEntrega)
                + TagEvento("nDoc", nDoc) + TagEvento("xNome", xNome)
                + TagEvento("latGPS", lat.ToString("0.000000", CultureInfo.InvariantCulture))
                + TagEvento("longGPS", @long.ToString("0.000000", CultureInfo.InvariantCulture))
                + TagEvento("hashComprovante", hash) + TagEvento("dhHashComprovante", dhHash);
            return EventoNFe(cert, tpAmb, "91", "", chave, dhEvento, "110130", nroCENFe, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref nroProt, ref dhProt);
        }

        public string EnviaCancCENFe(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string chave, string dhEvento, int nroCENFe,
            string verAplic, string nProtEvento, ref string nroProt, ref string dhProt, string proxy, string usuario,
            string senha, string licenca)
        {
            string det = TagEvento("descEvento", "Cancelamento Comprovante de Entrega da NF-e")
                + TagEvento("cOrgaoAutor", chave.Substring(0, 2)) + TagEvento("tpAutor", 1)
                + TagEvento("verAplic", verAplic) + TagEvento("nProtEvento", nProtEvento);
            return EventoNFe(cert, tpAmb, "91", "", chave, dhEvento, "110131", nroCENFe, det,
                ref msgDados, ref msgRetWS, ref cStat, ref msg, ref nroProt, ref dhProt);
        }

        /// <summary>
        /// Envia o lote GNRE (msgDados) e devolve o código da recepção (100), com recibo, data e tempo estimado.
        /// </summary>
        public int EnviaGNRE(int tpAmb, string cert, string versao, ref string msgDados, ref string msgRetWS,
            ref string msg, ref string nroRecibo, ref string dhRecibo, ref string tEstProc, string proxy,
            string usuario, string senha)
        {
            if (Certificados.Buscar(cert, out msg) == null)
                return 5403;
            msgRetWS = Autoridades.GNRERecepcaoLote(msgDados, tpAmb);
            XmlDocument retorno = Autoridades.Ler(msgRetWS);
            int cStat = int.Parse(Autoridades.Texto(retorno, "codigo"));
            msg = cStat + " - " + Autoridades.Texto(retorno, "descricao");
            nroRecibo = Autoridades.Texto(retorno, "numero");
            dhRecibo = Autoridades.Texto(retorno, "dataHoraRecibo");
            tEstProc = Autoridades.Texto(retorno, "tempoEstimadoProc");
            return cStat;
        }

        /// <summary>
        /// Resultado do lote GNRE pelo recibo: devolve o texto do resultado; cStat é a situação do lote.
        /// </summary>
        public string BuscaGNRE(int tpAmb, string cert, string versao, ref string msgDados, ref string msgRetWS,
            string nroRecibo, ref int cStat, ref string msg, string proxy, string usuario, string senha)
        {
            if (Certificados.Buscar(cert, out msg) == null)
            {
                cStat = 5403;
                return "";
            }
            XNamespace ns = NsGNRE;
            msgDados = new XElement(ns + "TConsLote_GNRE", new XElement(ns + "ambiente", tpAmb),
                new XElement(ns + "numeroRecibo", nroRecibo), new XElement(ns + "incluirPDFGuias", "N"))
                .ToString(SaveOptions.DisableFormatting);
            msgRetWS = Autoridades.GNREResultadoLote(msgDados);
            XmlDocument retorno = Autoridades.Ler(msgRetWS);
            cStat = int.Parse(Autoridades.Texto(retorno, "codigo"));
            msg = cStat + " - " + Autoridades.Texto(retorno, "descricao");
            return Autoridades.Texto(retorno, "resultado");
        }

        /// <summary>
        /// Configuração da GNRE para a UF e a receita: devolve o XML de retorno.
        /// </summary>
        public string ConsultaConfigGNRE(int tpAmb, string cert, string versao, ref string msgDados, string UF,
            string codReceita, ref int cStat, ref string msg, string proxy, string usuario, string senha)
        {
            if (Certificados.Buscar(cert, out msg) == null)
            {
                cStat = 5403;
                return "";
            }
            XNamespace ns = NsGNRE;
            XElement consulta = new XElement(ns + "TConsultaConfigUf", new XElement(ns + "ambiente", tpAmb), new XElement(ns + "uf", UF));
            if (!string.IsNullOrEmpty(codReceita))
                consulta.Add(new XElement(ns + "receita", new XAttribute("courier", "N"), codReceita));
            msgDados = consulta.ToString(SaveOptions.DisableFormatting);
            string resposta = Autoridades.GNREConsultaConfigUf(msgDados);
            XmlDocument retorno = Autoridades.Ler(resposta);
            cStat = int.Parse(Autoridades.Texto(retorno, "codigo"));
            msg = cStat + " - " + Autoridades.Texto(retorno, "descricao");
            return resposta;
        }
    }
}
