// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using Comum;

namespace NFe_Util_2G
{
    public partial class Util
    {
        private static readonly XNamespace nsNFe = "http://www.portalfiscal.inf.br/nfe";

        /// <summary>
        /// Siglas com web service de NF-e próprio (autorizadoras, virtuais e o Ambiente Nacional);
        /// outra sigla dá 5203 nas consultas de situação.
        /// </summary>
        private static readonly string[] siglasNFe = { "AM", "BA", "CE", "GO", "MG", "MS", "MT", "PE", "PR", "RS", "SP", "SVAN", "SVRS", "SCAN", "SVC-AN", "SVC-RS", "AN" };

        /// <summary>
        /// Retorna o XML assinado; a NF-e autorizada (100) com o seu protocolo (nfeProc) sai em NFAssinada.
        /// </summary>
        public string EnviaNFSincrono(string sigla, string xmlText, string cert, string versao, out string msgDados,
            out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhProtocolo,
            out string NFAssinada, string proxy, string usuario, string senha, string licenca)
        {
            nroRecibo = "";
            NFAssinada = "";
            string assinado = EnviarLoteNFe(xmlText, cert, versao, "1", out msgDados, out msgRetWS, out cStat, out msgResultado, out XmlDocument ret);
            dhProtocolo = ret == null ? "" : Autoridades.Texto(ret, "dhRecbto");
            XmlNode prot = ret?.SelectSingleNode("//*[local-name()='protNFe']");
            if (prot != null)
            {
                cStat = int.Parse(Autoridades.Texto(prot, "cStat"));
                msgResultado = cStat + " - " + Autoridades.Texto(prot, "xMotivo");
                if (cStat == 100)
                    NFAssinada = ProcNFe(assinado, prot);
            }
            return assinado;
        }

        /// <summary>
        /// Retorna o XML assinado (também em NFAssinada); 103 traz o recibo do lote.
        /// </summary>
        public string EnviaNFe2G(string sigla, ref string xmlText, string cert, string versao, out string msgDados,
            out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhRecbto,
            out string NFAssinada, string proxy, string usuario, string senha, string licenca)
        {
            NFAssinada = EnviarLoteNFe(xmlText, cert, versao, "0", out msgDados, out msgRetWS, out cStat, out msgResultado, out XmlDocument ret);
            nroRecibo = ret == null ? "" : Autoridades.Texto(ret, "nRec");
            dhRecbto = ret == null ? "" : Autoridades.Texto(ret, "dhRecbto");
            return NFAssinada;
        }

        /// <summary>
        /// Assina o infNFe de cada NF-e do XML (quando ainda não assinado), manda o lote (enviNFe) e
        /// devolve o XML assinado; sem certificado devolve "" com 5403, e fora da homologação "" com a
        /// recusa da licença (-99); nesses casos a resposta fica null.
        /// </summary>
        private static string EnviarLoteNFe(string xmlText, string cert, string versao, string indSinc, out string msgDados,
            out string msgRetWS, out int cStat, out string msg, out XmlDocument ret)
        {
            msgDados = "";
            msgRetWS = "";
            ret = null;
            X509Certificate2 certificado = Certificados.Buscar(cert, out msg);
            if (certificado == null)
            {
                cStat = 5403;
                return "";
            }
            string assinado = xmlText.Contains("<Signature") ? xmlText : AssinaturaXml.Assinar(xmlText, "infNFe", "Id", certificado);
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(assinado);
            if (Licenca.Recusar(Autoridades.Texto(doc, "tpAmb"), out cStat, out msg))
                return "";
            msgDados = "<enviNFe versao=\"" + versao + "\" xmlns=\"" + nsNFe.NamespaceName + "\"><idLote>" + DateTime.Now.ToString("yyMMddHHmmssfff")
                + "</idLote><indSinc>" + indSinc + "</indSinc>"
                + string.Concat(doc.GetElementsByTagName("NFe", nsNFe.NamespaceName).Cast<XmlElement>().Select(n => n.OuterXml)) + "</enviNFe>";
            ret = TrocarNFe(Autoridades.NFeAutorizacao, msgDados, out msgRetWS, out cStat, out msg);
            return assinado;
        }

        /// <summary>
        /// Retorna a resposta (retConsReciNFe); cStat é o do lote (104 processado, 106 não localizado).
        /// </summary>
        public string BuscaLoteV3(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref int cStat, ref string msg, string nroRecibo, ref string cMsg, ref string xMsg, string proxy,
            string usuario, string senha)
        {
            if (Certificados.Buscar(cert, out msg) == null)
            {
                cStat = 5403;
                return "";
            }
            msgDados = PedidoNFe("consReciNFe", versao, tpAmb, new XElement(nsNFe + "nRec", nroRecibo));
            XmlDocument ret = TrocarNFe(Autoridades.NFeRetAutorizacao, msgDados, out string msgRetWS, out cStat, out msg);
            cMsg = Autoridades.Texto(ret, "cMsg");
            xMsg = Autoridades.Texto(ret, "xMsg");
            return msgRetWS;
        }

        public int ConsultaNF2G(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref string msg, string chave, string proxy, string usuario, string senha)
        {
            if (!siglasNFe.Contains(sigla))
            {
                msg = "Não há web service de NF-e para a sigla '" + sigla + "'.";
                return 5203;
            }
            if (Certificados.Buscar(cert, out msg) == null)
                return 5403;
            msgDados = PedidoNFe("consSitNFe", versao, tpAmb, new XElement(nsNFe + "xServ", "CONSULTAR"), new XElement(nsNFe + "chNFe", chave));
            TrocarNFe(Autoridades.NFeConsultaProtocolo, msgDados, out msgRetWS, out int cStat, out msg);
            return cStat;
        }

        public int ConsultaStatus2G(string sigla, string siglaUF, int tpAmb, string cert, string versao,
            ref string msgDados, ref string msgRetWS, ref string msg, string proxy, string usuario, string senha)
        {
            if (Certificados.Buscar(cert, out msg) == null)
                return 5403;
            const string ufs = "RO11AC12AM13RR14PA15AP16TO17MA21PI22CE23RN24PB25PE26AL27SE28BA29MG31ES32RJ33SP35PR41SC42RS43MS50MT51GO52DF53";
            int i = ufs.IndexOf(siglaUF.ToUpper());
            string cUF = i >= 0 && i % 4 == 0 ? ufs.Substring(i + 2, 2) : siglaUF;
            msgDados = PedidoNFe("consStatServ", versao, tpAmb, new XElement(nsNFe + "cUF", cUF), new XElement(nsNFe + "xServ", "STATUS"));
            TrocarNFe(Autoridades.NFeStatusServico, msgDados, out msgRetWS, out int cStat, out msg);
            return cStat;
        }

        /// <summary>
        /// tipoDoc "1" consulta o CNPJ, "2" o CPF e outro valor a IE, na UF da sigla.
        /// </summary>
        public int ConsultaCad2G(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref string msg, string tipoDoc, string documento, string proxy, string usuario,
            string senha)
        {
            if (Certificados.Buscar(cert, out msg) == null)
                return 5403;
            string tag = tipoDoc == "1" ? "CNPJ" : tipoDoc == "2" ? "CPF" : "IE";
            msgDados = new XElement(nsNFe + "ConsCad", new XAttribute("versao", versao), new XElement(nsNFe + "infCons",
                new XElement(nsNFe + "xServ", "CONS-CAD"), new XElement(nsNFe + "UF", sigla), new XElement(nsNFe + tag, documento)))
                .ToString(SaveOptions.DisableFormatting);
            TrocarNFe(Autoridades.NFeConsultaCadastro, msgDados, out msgRetWS, out int cStat, out msg);
            return cStat;
        }

        /// <summary>
        /// Consulta a situação da NF-e assinada (na sua tpAmb) e, autorizada, retorna o nfeProc com 6201;
        /// cancelada (101), com 6217 e o procEventoNFe do cancelamento em retCancNFe.
        /// Os códigos até 6000 (sigla sem serviço, certificado, NF-e não localizada) levam o chamador
        /// à próxima sigla.
        /// </summary>
        public string CriaProcNFe2G(string sigla, ref string xmlText, ref string protocolo, ref string retCancNFe,
            ref int cStat, string cert, ref string msg, string proxy, string usuario, string senha)
        {
            XmlDocument doc = Autoridades.Ler(xmlText);
            string chave = (doc.SelectSingleNode("//*[local-name()='infNFe']/@Id")?.Value ?? "").Replace("NFe", "");
            int.TryParse(Autoridades.Texto(doc, "tpAmb"), out int tpAmb);
            string msgDados = "", msgRetWS = "";
            cStat = ConsultaNF2G(sigla, tpAmb, cert, "4.00", ref msgDados, ref msgRetWS, ref msg, chave, proxy, usuario, senha);
            if (cStat != 100 && cStat != 101)
                return "";
            XmlDocument ret = Autoridades.Ler(msgRetWS);
            XmlNode prot = ret.SelectSingleNode("//*[local-name()='protNFe']");
            protocolo = Autoridades.Texto(prot, "nProt");
            if (cStat == 101)
                retCancNFe = ret.SelectSingleNode("//*[local-name()='procEventoNFe']").OuterXml;
            msg = "procNFe gerado: NF-e " + (cStat == 100 ? "autorizada" : "cancelada") + ", protocolo " + protocolo + ".";
            cStat = cStat == 100 ? 6201 : 6217;
            return ProcNFe(xmlText, prot);
        }

        /// <summary>
        /// Assina o pedido (infInut) e, com 102, retorna o ProcInutNFe (pedido e resposta).
        /// </summary>
        public string InutilizaNroNF2G(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string cdEstado, string ano, string cnpj, string modelo,
            string serie, string nrIni, string nrFim, string justif, ref string nProtInut, ref string dProtInut,
            string proxy, string usuario, string senha, string licenca)
        {
            if (Licenca.Recusar(tpAmb, out cStat, out msg))
                return "";
            X509Certificate2 certificado = Certificados.Buscar(cert, out msg);
            if (certificado == null)
            {
                cStat = 5403;
                return "";
            }
            string id = "ID" + cdEstado + ano + cnpj + modelo + serie.PadLeft(3, '0') + nrIni.PadLeft(9, '0') + nrFim.PadLeft(9, '0');
            XElement infInut = new XElement(nsNFe + "infInut", new XAttribute("Id", id), new XElement(nsNFe + "tpAmb", tpAmb),
                new XElement(nsNFe + "xServ", "INUTILIZAR"), new XElement(nsNFe + "cUF", cdEstado), new XElement(nsNFe + "ano", ano),
                new XElement(nsNFe + (cnpj.Length == 11 ? "CPF" : "CNPJ"), cnpj), new XElement(nsNFe + "mod", modelo),
                new XElement(nsNFe + "serie", serie), new XElement(nsNFe + "nNFIni", nrIni), new XElement(nsNFe + "nNFFim", nrFim),
                new XElement(nsNFe + "xJust", justif));
            msgDados = AssinaturaXml.Assinar(new XElement(nsNFe + "inutNFe", new XAttribute("versao", versao), infInut)
                .ToString(SaveOptions.DisableFormatting), "infInut", "Id", certificado);
            XmlDocument ret = TrocarNFe(Autoridades.NFeInutilizacao, msgDados, out msgRetWS, out cStat, out msg);
            nProtInut = Autoridades.Texto(ret, "nProt");
            dProtInut = Autoridades.Texto(ret, "dhRecbto");
            return cStat != 102 ? "" : "<ProcInutNFe versao=\"" + versao + "\" xmlns=\"" + nsNFe.NamespaceName + "\">" + msgDados + msgRetWS + "</ProcInutNFe>";
        }

        /// <summary>
        /// Documento de um NSU: com 138 retorna o XML descompactado, com o NSU e o schema.
        /// </summary>
        public string consNSU(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string CNPJ, string cUF, string NSU,
            ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref string NSUXML,
            ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            XmlDocument ret = DistDFe(tpAmb, cert, versao, CNPJ, cUF, new XElement(nsNFe + "consNSU", new XElement(nsNFe + "NSU", NSU)),
                ref msgDados, ref msgRetWS, out cStat, ref msg, ref verAplic);
            if (ret == null)
                return "";
            dhResp = Autoridades.Texto(ret, "dhResp");
            ultNSU = Autoridades.Texto(ret, "ultNSU");
            maxNSU = Autoridades.Texto(ret, "maxNSU");
            return DocumentoDFe(ret, ref NSUXML, ref schemaXML);
        }

        /// <summary>
        /// Documentos após o NSU: com 138 retorna a resposta (lote de docZip) e a quantidade.
        /// </summary>
        public string distNSU(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string CNPJ, string cUF, string NSU,
            ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref int qtdeDocto,
            string proxy, string usuario, string senha, string licenca)
        {
            XmlDocument ret = DistDFe(tpAmb, cert, versao, CNPJ, cUF, new XElement(nsNFe + "distNSU", new XElement(nsNFe + "ultNSU", NSU)),
                ref msgDados, ref msgRetWS, out cStat, ref msg, ref verAplic);
            if (ret == null)
                return "";
            dhResp = Autoridades.Texto(ret, "dhResp");
            ultNSU = Autoridades.Texto(ret, "ultNSU");
            maxNSU = Autoridades.Texto(ret, "maxNSU");
            qtdeDocto = ret.GetElementsByTagName("docZip", nsNFe.NamespaceName).Count;
            return cStat == 138 ? msgRetWS : "";
        }

        /// <summary>
        /// Documento de uma chave: com 138 retorna o XML descompactado, com o NSU e o schema.
        /// </summary>
        public string consChNFe(string sigla, int tpAmb, string cert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msg, string CNPJ, string chave, ref string verAplic,
            ref string NSUXML, ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            XmlDocument ret = DistDFe(tpAmb, cert, versao, CNPJ, chave.Length > 1 ? chave.Substring(0, 2) : "",
                new XElement(nsNFe + "consChNFe", new XElement(nsNFe + "chNFe", chave)), ref msgDados, ref msgRetWS, out cStat, ref msg, ref verAplic);
            return ret == null ? "" : DocumentoDFe(ret, ref NSUXML, ref schemaXML);
        }

        /// <summary>
        /// Manda o distDFeInt do interessado (CNPJ, ou CPF com 11 dígitos); null com 5403 sem certificado
        /// e com -99 fora da homologação (licença não confirmada).
        /// </summary>
        private static XmlDocument DistDFe(int tpAmb, string cert, string versao, string CNPJ, string cUF, XElement consulta,
            ref string msgDados, ref string msgRetWS, out int cStat, ref string msg, ref string verAplic)
        {
            if (Licenca.Recusar(tpAmb, out cStat, out msg))
                return null;
            if (Certificados.Buscar(cert, out msg) == null)
            {
                cStat = 5403;
                return null;
            }
            msgDados = PedidoNFe("distDFeInt", versao, tpAmb, new XElement(nsNFe + "cUFAutor", cUF),
                new XElement(nsNFe + (CNPJ.Length == 11 ? "CPF" : "CNPJ"), CNPJ), consulta);
            XmlDocument ret = TrocarNFe(Autoridades.NFeDistribuicaoDFe, msgDados, out msgRetWS, out cStat, out msg);
            verAplic = Autoridades.Texto(ret, "verAplic");
            return ret;
        }

        /// <summary>
        /// Primeiro docZip da resposta, descompactado, com o seu NSU e schema; "" quando não há.
        /// </summary>
        private static string DocumentoDFe(XmlDocument ret, ref string NSUXML, ref string schemaXML)
        {
            XmlElement docZip = (XmlElement)ret.GetElementsByTagName("docZip", nsNFe.NamespaceName)[0];
            if (docZip == null)
                return "";
            NSUXML = docZip.GetAttribute("NSU");
            schemaXML = docZip.GetAttribute("schema");
            return Autoridades.Descompactar(docZip.InnerText);
        }

        /// <summary>
        /// Pedido simples: raiz com versao, tpAmb e os demais grupos.
        /// </summary>
        private static string PedidoNFe(string raiz, string versao, int tpAmb, params XElement[] grupos)
        {
            return new XElement(nsNFe + raiz, new XAttribute("versao", versao), new XElement(nsNFe + "tpAmb", tpAmb), grupos)
                .ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Entrega o pedido ao serviço e lê a resposta: cStat e msg ("cStat - xMotivo") do seu primeiro status.
        /// </summary>
        private static XmlDocument TrocarNFe(Func<string, string> servico, string msgDados, out string msgRetWS, out int cStat, out string msg)
        {
            msgRetWS = servico(msgDados);
            XmlDocument ret = Autoridades.Ler(msgRetWS);
            cStat = int.Parse(Autoridades.Texto(ret, "cStat"));
            msg = cStat + " - " + Autoridades.Texto(ret, "xMotivo");
            return ret;
        }

        /// <summary>
        /// nfeProc: a primeira NF-e do XML com o seu protNFe.
        /// </summary>
        private static string ProcNFe(string xml, XmlNode protNFe)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return "<nfeProc versao=\"4.00\" xmlns=\"" + nsNFe.NamespaceName + "\">"
                + doc.GetElementsByTagName("NFe", nsNFe.NamespaceName)[0].OuterXml + protNFe.OuterXml + "</nfeProc>";
        }
    }
}
