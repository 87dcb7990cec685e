// Stand-in for the CT-e authorities' web services (CT-e 4.00: synchronous and batch reception of
// CT-e, CT-e OS and GTV-e, receipt query, events, protocol query, service status and DF-e
// distribution): each endpoint answers from the request's content, in process.
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace Comum
{
    /// <summary>
    /// Serviços do CT-e (namespace http://www.portalfiscal.inf.br/cte). Os CT-e autorizados ficam
    /// guardados por chave e por recibo, para que recibo, consulta, procCTe e distribuição
    /// respondam de forma coerente.
    /// </summary>
    internal static partial class Autoridades
    {
        private const string CTeNS = "http://www.portalfiscal.inf.br/cte";
        private const string CTeVerAplic = "CTe-Homologacao-4.00";

        /// <summary>Chave → protCTe do CT-e autorizado (também o bloqueio dos guardados abaixo).</summary>
        private static readonly Dictionary<string, string> cteAutorizados = new Dictionary<string, string>();
        /// <summary>Chave → procEventoCTe do cancelamento registrado.</summary>
        private static readonly Dictionary<string, string> cteCancelados = new Dictionary<string, string>();
        /// <summary>Recibo → protCTe dos CT-e do lote.</summary>
        private static readonly Dictionary<string, List<string>> cteRecibos = new Dictionary<string, List<string>>();
        /// <summary>Documentos com protocolo (schema, XML) na ordem do NSU: NSU = posição + 1.</summary>
        private static readonly List<KeyValuePair<string, string>> cteDistribuidos = new List<KeyValuePair<string, string>>();

        /// <summary>CTeRecepcaoSinc: CT-e assinado → retCTe com protCTe.</summary>
        public static string CTeRecepcaoSinc(string msgDados)
        {
            return CTeRetornoSinc("retCTe", msgDados);
        }

        /// <summary>CTeRecepcaoOS: CT-e OS assinado → retCTeOS com protCTe.</summary>
        public static string CTeRecepcaoOS(string msgDados)
        {
            return CTeRetornoSinc("retCTeOS", msgDados);
        }

        /// <summary>CTeRecepcaoGTVe: GTV-e assinada → retGTVe com protCTe.</summary>
        public static string CTeRecepcaoGTVe(string msgDados)
        {
            return CTeRetornoSinc("retGTVe", msgDados);
        }

        /// <summary>
        /// CTeRecepcao (lote): enviCTe → retEnviCte 103 com o recibo. Os CT-e do lote são
        /// processados na hora e os seus protCTe ficam guardados sob o recibo.
        /// </summary>
        public static string CTeRecepcao(string msgDados)
        {
            XmlDocument doc = CTeLer(msgDados);
            List<string> protocolos = new List<string>();
            string tpAmb = "", cUF = "";
            foreach (XmlElement infCte in doc.SelectNodes("//*[local-name()='infCte']"))
            {
                tpAmb = Texto(infCte, "tpAmb");
                cUF = Texto(infCte, "cUF");
                protocolos.Add(CTeProtocolo(infCte));
            }
            string nRec = Recibo(cUF);
            lock (cteAutorizados)
                cteRecibos[nRec] = protocolos;
            return "<retEnviCte versao=\"" + doc.DocumentElement.GetAttribute("versao") + "\" xmlns=\"" + CTeNS + "\">" +
                   CTeCampo("tpAmb", tpAmb) + CTeCampo("cUF", cUF) + CTeCampo("verAplic", CTeVerAplic) + CTeCampo("cStat", "103") +
                   CTeCampo("xMotivo", "Lote recebido com sucesso") + "<infRec>" + CTeCampo("nRec", nRec) +
                   CTeCampo("dhRecbto", DataHora()) + CTeCampo("tMed", "1") + "</infRec></retEnviCte>";
        }

        /// <summary>CTeRetRecepcao: consReciCTe → retConsReciCTe 104 com os protCTe do lote, ou 106.</summary>
        public static string CTeRetRecepcao(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string nRec = Texto(doc, "nRec");
            List<string> protocolos;
            lock (cteAutorizados)
                cteRecibos.TryGetValue(nRec, out protocolos);
            return "<retConsReciCTe versao=\"" + doc.DocumentElement.GetAttribute("versao") + "\" xmlns=\"" + CTeNS + "\">" +
                   CTeCampo("tpAmb", Texto(doc, "tpAmb")) + CTeCampo("verAplic", CTeVerAplic) + CTeCampo("nRec", nRec) +
                   (protocolos == null ? CTeCampo("cStat", "106") + CTeCampo("xMotivo", "Rejeição: Lote não localizado")
                                       : CTeCampo("cStat", "104") + CTeCampo("xMotivo", "Lote processado")) +
                   CTeCampo("cUF", nRec.Length == 15 ? nRec.Substring(1, 2) : "") +
                   (protocolos == null ? "" : string.Concat(protocolos)) + "</retConsReciCTe>";
        }

        /// <summary>
        /// CTeRecepcaoEvento: eventoCTe assinado → retEventoCTe/infEvento com 135 e protocolo, 236
        /// para chave inválida ou 297 para assinatura que não confere. Um cancelamento registrado
        /// passa a constar na consulta do CT-e.
        /// </summary>
        public static string CTeRecepcaoEvento(string msgDados)
        {
            XmlDocument doc = CTeLer(msgDados);
            string chave = Texto(doc, "chCTe"), cOrgao = Texto(doc, "cOrgao"), versao = doc.DocumentElement.GetAttribute("versao");
            string cStat = "135", xMotivo = "Evento registrado e vinculado a CT-e", nProt = "";
            if (!ChaveValida(chave))
            {
                cStat = "236";
                xMotivo = "Rejeição: Chave de Acesso inválida";
            }
            else if (AssinaturaXml.Conferir(msgDados, out _) == null)
            {
                cStat = "297";
                xMotivo = "Rejeição: Assinatura difere do calculado";
            }
            else
                nProt = Protocolo(cOrgao);

            string retorno = "<retEventoCTe versao=\"" + versao + "\" xmlns=\"" + CTeNS + "\"><infEvento>" +
                             CTeCampo("tpAmb", Texto(doc, "tpAmb")) + CTeCampo("verAplic", CTeVerAplic) + CTeCampo("cOrgao", cOrgao) +
                             CTeCampo("cStat", cStat) + CTeCampo("xMotivo", xMotivo) + CTeCampo("chCTe", chave) +
                             CTeCampo("tpEvento", Texto(doc, "tpEvento")) + CTeCampo("xEvento", Texto(doc, "descEvento")) +
                             CTeCampo("nSeqEvento", Texto(doc, "nSeqEvento")) + CTeCampo("dhRegEvento", DataHora()) +
                             (nProt == "" ? "" : CTeCampo("nProt", nProt)) + "</infEvento></retEventoCTe>";
            if (nProt != "" && Texto(doc, "tpEvento") == "110111")
                lock (cteAutorizados)
                    cteCancelados[chave] = ProcEventoCTe(doc.DocumentElement.OuterXml, retorno, versao);
            return retorno;
        }

        /// <summary>
        /// CTeConsulta: consSitCTe → retConsSitCTe: 100 com o protCTe, 101 com o protCTe e o
        /// procEventoCTe do cancelamento, 217 quando o CT-e não consta, 236 para chave inválida.
        /// </summary>
        public static string CTeConsulta(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string chave = Texto(doc, "chCTe"), protocolo, cancelamento, cStat, xMotivo;
            lock (cteAutorizados)
            {
                cteAutorizados.TryGetValue(chave, out protocolo);
                cteCancelados.TryGetValue(chave, out cancelamento);
            }
            if (!ChaveValida(chave))
            {
                cStat = "236";
                xMotivo = "Rejeição: Chave de Acesso inválida";
            }
            else if (protocolo == null)
            {
                cStat = "217";
                xMotivo = "Rejeição: CT-e não consta na base de dados da SEFAZ";
            }
            else if (cancelamento != null)
            {
                cStat = "101";
                xMotivo = "Cancelamento de CT-e homologado";
            }
            else
            {
                cStat = "100";
                xMotivo = "Autorizado o uso do CT-e";
            }
            return "<retConsSitCTe versao=\"" + doc.DocumentElement.GetAttribute("versao") + "\" xmlns=\"" + CTeNS + "\">" +
                   CTeCampo("tpAmb", Texto(doc, "tpAmb")) + CTeCampo("verAplic", CTeVerAplic) + CTeCampo("cStat", cStat) +
                   CTeCampo("xMotivo", xMotivo) + CTeCampo("cUF", chave.Length >= 2 ? chave.Substring(0, 2) : "") +
                   protocolo + cancelamento + "</retConsSitCTe>";
        }

        /// <summary>CTeStatusServico: consStatServCte → retConsStatServCte 107.</summary>
        public static string CTeStatusServico(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            return "<retConsStatServCte versao=\"" + doc.DocumentElement.GetAttribute("versao") + "\" xmlns=\"" + CTeNS + "\">" +
                   CTeCampo("tpAmb", Texto(doc, "tpAmb")) + CTeCampo("verAplic", CTeVerAplic) + CTeCampo("cStat", "107") +
                   CTeCampo("xMotivo", "Serviço em Operação") + CTeCampo("cUF", Texto(doc, "cUF")) +
                   CTeCampo("dhRecbto", DataHora()) + CTeCampo("tMed", "1") + "</retConsStatServCte>";
        }

        /// <summary>
        /// CTeDistribuicaoDFe: distDFeInt → retDistDFeInt com os documentos autorizados em que o
        /// CNPJ/CPF aparece: após ultNSU (distNSU, até 50) ou o do NSU pedido (consNSU); 138 com o
        /// lote, 137 sem documentos.
        /// </summary>
        public static string CTeDistribuicaoDFe(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string documento = Texto(doc, "CNPJ") + Texto(doc, "CPF");
            bool porNSU = long.TryParse(Texto(doc, "NSU"), out long nsu);
            long.TryParse(Texto(doc, "ultNSU"), out long ultNSU);
            long maxNSU = 0, ultimo = ultNSU;
            int qtde = 0;
            StringBuilder lote = new StringBuilder();
            lock (cteAutorizados)
            {
                for (int i = 0; i < cteDistribuidos.Count; i++)
                {
                    if (documento == "" || !cteDistribuidos[i].Value.Contains(">" + documento + "<"))
                        continue;
                    maxNSU = i + 1;
                    if (porNSU ? nsu == i + 1 : i + 1 > ultNSU && qtde < 50)
                    {
                        ultimo = i + 1;
                        qtde++;
                        lote.Append("<docZip NSU=\"" + ultimo.ToString("000000000000000") + "\" schema=\"" + cteDistribuidos[i].Key + "\">" +
                                    Compactar(cteDistribuidos[i].Value) + "</docZip>");
                    }
                }
            }
            return "<retDistDFeInt versao=\"" + doc.DocumentElement.GetAttribute("versao") + "\" xmlns=\"" + CTeNS + "\">" +
                   CTeCampo("tpAmb", Texto(doc, "tpAmb")) + CTeCampo("verAplic", CTeVerAplic) +
                   (qtde > 0 ? CTeCampo("cStat", "138") + CTeCampo("xMotivo", "Documento(s) localizado(s)")
                                    : CTeCampo("cStat", "137") + CTeCampo("xMotivo", "Nenhum documento localizado")) +
                   CTeCampo("dhResp", DataHora()) + CTeCampo("ultNSU", ultimo.ToString("000000000000000")) +
                   CTeCampo("maxNSU", maxNSU.ToString("000000000000000")) +
                   (qtde > 0 ? "<loteDistDFeInt>" + lote + "</loteDistDFeInt>" : "") + "</retDistDFeInt>";
        }

        /// <summary>
        /// O documento que contém infCte (CTe, CTeOS ou GTVe) e a sua chave (Id sem "CTe"); sem
        /// infCte, a raiz e "".
        /// </summary>
        public static XmlElement DocumentoCTe(string xml, out string chave)
        {
            XmlDocument doc = CTeLer(xml);
            XmlElement infCte = doc.SelectSingleNode("//*[local-name()='infCte']") as XmlElement;
            string id = infCte == null ? "" : infCte.GetAttribute("Id");
            chave = id.StartsWith("CTe") ? id.Substring(3) : id;
            return infCte == null ? doc.DocumentElement : (XmlElement)infCte.ParentNode;
        }

        /// <summary>
        /// O documento com o seu protocolo: cteProc, cteOSProc ou GTVeProc, conforme a raiz.
        /// </summary>
        public static string ProcCTe(XmlElement documento, string protCTe, string versao)
        {
            string raiz = documento.LocalName == "CTeOS" ? "cteOSProc" : documento.LocalName == "GTVe" ? "GTVeProc" : "cteProc";
            return "<" + raiz + " versao=\"" + versao + "\" xmlns=\"" + CTeNS + "\">" + documento.OuterXml + protCTe + "</" + raiz + ">";
        }

        /// <summary>O evento assinado com a resposta do serviço (sem declaração XML).</summary>
        public static string ProcEventoCTe(string evento, string retorno, string versao)
        {
            return "<procEventoCTe versao=\"" + versao + "\" xmlns=\"" + CTeNS + "\">" + evento + retorno + "</procEventoCTe>";
        }

        private static string CTeRetornoSinc(string raiz, string msgDados)
        {
            XmlDocument doc = CTeLer(msgDados);
            XmlElement infCte = doc.SelectSingleNode("//*[local-name()='infCte']") as XmlElement ?? doc.DocumentElement;
            string protCTe = CTeProtocolo(infCte);
            XmlDocument protocolo = Ler(protCTe);
            return "<" + raiz + " versao=\"" + infCte.GetAttribute("versao") + "\" xmlns=\"" + CTeNS + "\">" +
                   CTeCampo("tpAmb", Texto(infCte, "tpAmb")) + CTeCampo("cUF", Texto(infCte, "cUF")) +
                   CTeCampo("verAplic", CTeVerAplic) + CTeCampo("cStat", Texto(protocolo, "cStat")) +
                   CTeCampo("xMotivo", Texto(protocolo, "xMotivo")) + protCTe + "</" + raiz + ">";
        }

        /// <summary>
        /// protCTe de um documento: 100 com protocolo e digVal (guardado para consulta e
        /// distribuição), 236 para chave inválida, 297 para assinatura que não confere.
        /// </summary>
        private static string CTeProtocolo(XmlElement infCte)
        {
            XmlElement documento = infCte.ParentNode as XmlElement ?? infCte;
            string id = infCte.GetAttribute("Id"), versao = infCte.GetAttribute("versao");
            string chave = id.StartsWith("CTe") ? id.Substring(3) : id;
            string cStat = "100", xMotivo = "Autorizado o uso do CT-e", extra = "";
            if (!ChaveValida(chave))
            {
                cStat = "236";
                xMotivo = "Rejeição: Chave de Acesso inválida";
            }
            else if (AssinaturaXml.Conferir(documento.OuterXml, out _) == null)
            {
                cStat = "297";
                xMotivo = "Rejeição: Assinatura difere do calculado";
            }
            else
                extra = CTeCampo("nProt", Protocolo(Texto(infCte, "cUF"))) + CTeCampo("digVal", Texto(documento, "DigestValue"));

            string protCTe = "<protCTe versao=\"" + versao + "\"><infProt>" + CTeCampo("tpAmb", Texto(infCte, "tpAmb")) +
                             CTeCampo("verAplic", CTeVerAplic) + CTeCampo("chCTe", chave) + CTeCampo("dhRecbto", DataHora()) +
                             extra + CTeCampo("cStat", cStat) + CTeCampo("xMotivo", xMotivo) + "</infProt></protCTe>";
            if (cStat == "100")
            {
                lock (cteAutorizados)
                {
                    cteAutorizados[chave] = protCTe;
                    cteDistribuidos.Add(new KeyValuePair<string, string>("proc" + documento.LocalName + "_v" + versao + ".xsd",
                                                                         ProcCTe(documento, protCTe, versao)));
                }
            }
            return protCTe;
        }

        /// <summary>Carrega o XML mantendo os espaços, dos quais as assinaturas dependem.</summary>
        private static XmlDocument CTeLer(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.LoadXml(xml);
            return doc;
        }

        private static string CTeCampo(string tag, string valor)
        {
            return "<" + tag + ">" + SecurityElement.Escape(valor) + "</" + tag + ">";
        }
    }
}
