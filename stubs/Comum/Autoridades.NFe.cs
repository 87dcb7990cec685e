// Stand-in for the SEFAZ NF-e web services (authorisation, receipt result, protocol query, service
// status, registry query, number voiding and DF-e distribution): each endpoint answers the request
// (msgDados) from its content, in that service's reply layout. No network is used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Comum
{
    internal static partial class Autoridades
    {
        private static readonly XNamespace nfeNs = "http://www.portalfiscal.inf.br/nfe";
        private const string NFeVerAplic = "SUBST_NFE_PL009_V4";

        /// <summary>
        /// NF-e recebida em um lote: o XML assinado, o seu protNFe, o NSU (0 quando não autorizada) e o
        /// procEventoNFe do cancelamento registrado (null quando não cancelada).
        /// </summary>
        private class NFeRecebida
        {
            public string Chave, CNPJDest, NFe;
            public XElement Prot, Cancelamento;
            public long NSU;
        }

        /// <summary>
        /// NF-e recebidas por número de recibo (a autorização síncrona também guarda o seu lote sob um
        /// recibo), lidas pela busca do recibo, pela consulta da situação e pela distribuição de DF-e.
        /// </summary>
        private static readonly Dictionary<string, List<NFeRecebida>> nfeRecibos = new Dictionary<string, List<NFeRecebida>>();
        private static long nfeUltNSU;

        /// <summary>
        /// NFeAutorizacao4 (enviNFe → retEnviNFe). indSinc 1: o lote de uma NF-e é processado na hora
        /// (104 com protNFe); mais de uma NF-e é recusada com 776. indSinc 0: 103 com o recibo.
        /// </summary>
        public static string NFeAutorizacao(string msgDados)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(msgDados);
            List<XmlElement> nfes = doc.GetElementsByTagName("NFe", nfeNs.NamespaceName).Cast<XmlElement>().ToList();
            string tpAmb = Texto(doc, "tpAmb"), cUF = Texto(doc, "cUF"), dhRecbto = DataHora();
            bool sincrono = Texto(doc, "indSinc") == "1";
            XElement ret = NFeRetorno("retEnviNFe", "4.00", tpAmb);

            if (sincrono && nfes.Count > 1)
            {
                ret.Add(NFeStatus(776, "Rejeição: Solicitada resposta síncrona para Lote com mais de uma NF-e (indSinc=1)"),
                    new XElement(nfeNs + "cUF", cUF), new XElement(nfeNs + "dhRecbto", dhRecbto));
                return ret.ToString(SaveOptions.DisableFormatting);
            }

            string recibo = Recibo(cUF);
            List<NFeRecebida> lote;
            lock (nfeRecibos)
            {
                lote = nfes.Select(nfe => NFeProcessar(nfe, tpAmb, cUF, dhRecbto)).ToList();
                nfeRecibos[recibo] = lote;
            }

            if (sincrono)
                ret.Add(NFeStatus(104, "Lote processado"), new XElement(nfeNs + "cUF", cUF),
                    new XElement(nfeNs + "dhRecbto", dhRecbto), lote[0].Prot);
            else
                ret.Add(NFeStatus(103, "Lote recebido com sucesso"), new XElement(nfeNs + "cUF", cUF),
                    new XElement(nfeNs + "dhRecbto", dhRecbto),
                    new XElement(nfeNs + "infRec", new XElement(nfeNs + "nRec", recibo), new XElement(nfeNs + "tMed", 1)));
            return ret.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Autoriza a NF-e (100, com protocolo e NSU) ou a rejeita quando a chave do Id não tem 44 dígitos.
        /// </summary>
        private static NFeRecebida NFeProcessar(XmlElement nfe, string tpAmb, string cUF, string dhRecbto)
        {
            string chave = (nfe.SelectSingleNode("*[local-name()='infNFe']/@Id")?.Value ?? "").Replace("NFe", "");
            XmlNode dest = nfe.SelectSingleNode(".//*[local-name()='dest']");
            XElement inf = new XElement(nfeNs + "infProt", new XElement(nfeNs + "tpAmb", tpAmb),
                new XElement(nfeNs + "verAplic", NFeVerAplic), new XElement(nfeNs + "chNFe", chave),
                new XElement(nfeNs + "dhRecbto", dhRecbto));
            NFeRecebida recebida = new NFeRecebida { Chave = chave, NFe = nfe.OuterXml,
                CNPJDest = dest == null ? "" : Texto(dest, "CNPJ") + Texto(dest, "CPF") };

            if (ChaveValida(chave))
            {
                string nProt = Protocolo(cUF);
                inf.Add(new XAttribute("Id", "ID" + nProt), new XElement(nfeNs + "nProt", nProt),
                    new XElement(nfeNs + "digVal", Texto(nfe, "DigestValue")), NFeStatus(100, "Autorizado o uso da NF-e"));
                recebida.NSU = ++nfeUltNSU;
            }
            else
                inf.Add(NFeStatus(236, "Rejeição: Chave de Acesso inválida"));

            recebida.Prot = new XElement(nfeNs + "protNFe", new XAttribute("versao", "4.00"), inf);
            return recebida;
        }

        /// <summary>
        /// NFeRetAutorizacao4 (consReciNFe → retConsReciNFe): 104 com o protNFe de cada NF-e do lote,
        /// ou 106 quando o recibo não existe.
        /// </summary>
        public static string NFeRetAutorizacao(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string nRec = Texto(doc, "nRec");
            List<NFeRecebida> lote;
            lock (nfeRecibos)
                nfeRecibos.TryGetValue(nRec, out lote);

            XElement ret = NFeRetorno("retConsReciNFe", "4.00", Texto(doc, "tpAmb"));
            ret.Add(new XElement(nfeNs + "nRec", nRec), lote == null ? NFeStatus(106, "Lote não localizado") : NFeStatus(104, "Lote processado"),
                new XElement(nfeNs + "cUF", nRec.Length == 15 ? nRec.Substring(1, 2) : ""),
                new XElement(nfeNs + "dhRecbto", DataHora()), lote?.Select(n => n.Prot));
            return ret.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// NFeConsultaProtocolo4 (consSitNFe → retConsSitNFe): 100 com o protNFe da NF-e autorizada
        /// neste processo, 101 com o protNFe e o procEventoNFe quando cancelada, 217 quando não consta,
        /// 236 quando a chave não tem 44 dígitos.
        /// </summary>
        public static string NFeConsultaProtocolo(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string chave = Texto(doc, "chNFe");
            NFeRecebida nfe = NFeAutorizadas().FirstOrDefault(n => n.Chave == chave);

            XElement ret = NFeRetorno("retConsSitNFe", "4.00", Texto(doc, "tpAmb"));
            ret.Add(!ChaveValida(chave) ? NFeStatus(236, "Rejeição: Chave de Acesso inválida")
                    : nfe == null ? NFeStatus(217, "Rejeição: NF-e não consta na base de dados da SEFAZ")
                    : nfe.Cancelamento != null ? NFeStatus(101, "Cancelamento de NF-e homologado")
                    : NFeStatus(100, "Autorizado o uso da NF-e"),
                new XElement(nfeNs + "cUF", new string(chave.Take(2).ToArray())), new XElement(nfeNs + "dhRecbto", DataHora()),
                new XElement(nfeNs + "chNFe", chave), nfe?.Prot, nfe?.Cancelamento);
            return ret.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// NFeStatusServico4 (consStatServ → retConsStatServ): 107, serviço em operação.
        /// </summary>
        public static string NFeStatusServico(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            XElement ret = NFeRetorno("retConsStatServ", "4.00", Texto(doc, "tpAmb"));
            ret.Add(NFeStatus(107, "Serviço em Operação"), new XElement(nfeNs + "cUF", Texto(doc, "cUF")),
                new XElement(nfeNs + "dhRecbto", DataHora()), new XElement(nfeNs + "tMed", 1));
            return ret.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// CadConsultaCadastro4 (ConsCad → retConsCad): 111, uma ocorrência com o documento consultado.
        /// </summary>
        public static string NFeConsultaCadastro(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            XmlNode documento = doc.SelectSingleNode("//*[local-name()='CNPJ' or local-name()='CPF' or local-name()='IE']");
            XElement eco = new XElement(nfeNs + documento.LocalName, documento.InnerText);
            string uf = Texto(doc, "UF");
            XElement infCons = new XElement(nfeNs + "infCons", new XElement(nfeNs + "verAplic", NFeVerAplic),
                NFeStatus(111, "Consulta cadastro com uma ocorrência"), new XElement(nfeNs + "UF", uf), eco,
                new XElement(nfeNs + "dhCons", DataHora()),
                new XElement(nfeNs + "infCad", eco, new XElement(nfeNs + "UF", uf), new XElement(nfeNs + "cSit", 1)));
            return new XElement(nfeNs + "retConsCad", new XAttribute("versao", "2.00"), infCons).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// NFeInutilizacao4 (inutNFe → retInutNFe): 102 com protocolo, ecoando a faixa pedida.
        /// </summary>
        public static string NFeInutilizacao(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string cUF = Texto(doc, "cUF"), nProt = Protocolo(cUF);
            XElement inf = new XElement(nfeNs + "infInut", new XAttribute("Id", "ID" + nProt),
                new XElement(nfeNs + "tpAmb", Texto(doc, "tpAmb")), new XElement(nfeNs + "verAplic", NFeVerAplic),
                NFeStatus(102, "Inutilização de número homologado"), new XElement(nfeNs + "cUF", cUF));
            foreach (string tag in new[] { "ano", "CNPJ", "CPF", "mod", "serie", "nNFIni", "nNFFim" })
                if (Texto(doc, tag) != "")
                    inf.Add(new XElement(nfeNs + tag, Texto(doc, tag)));
            inf.Add(new XElement(nfeNs + "dhRecbto", DataHora()), new XElement(nfeNs + "nProt", nProt));
            return new XElement(nfeNs + "retInutNFe", new XAttribute("versao", "4.00"), inf).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// NFeDistribuicaoDFe (distDFeInt → retDistDFeInt): as NF-e autorizadas neste processo para o
        /// destinatário do pedido, em docZip (procNFe compactado), após ultNSU (até 50), pelo NSU ou pela
        /// chave; 138 quando há documento, 137 quando não há, 236 quando a chave não tem 44 dígitos.
        /// </summary>
        public static string NFeDistribuicaoDFe(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string cnpj = Texto(doc, "CNPJ") + Texto(doc, "CPF"), chave = Texto(doc, "chNFe");
            long.TryParse(Texto(doc, "ultNSU") + Texto(doc, "NSU"), out long nsu);
            List<NFeRecebida> docs = NFeAutorizadas().Where(n => n.CNPJDest == cnpj).ToList();
            long maxNSU = docs.Count == 0 ? 0 : docs.Last().NSU;

            string pedido = doc.DocumentElement.LastChild.LocalName;
            docs = pedido == "consChNFe" ? docs.Where(n => n.Chave == chave).ToList()
                : pedido == "consNSU" ? docs.Where(n => n.NSU == nsu).ToList()
                : docs.Where(n => n.NSU > nsu).Take(50).ToList();

            XElement ret = NFeRetorno("retDistDFeInt", "1.01", Texto(doc, "tpAmb"));
            ret.Add(pedido == "consChNFe" && !ChaveValida(chave) ? NFeStatus(236, "Rejeição: Chave de Acesso inválida")
                    : docs.Count == 0 ? NFeStatus(137, "Nenhum documento localizado")
                    : NFeStatus(138, "Documento localizado"),
                new XElement(nfeNs + "dhResp", DataHora()),
                new XElement(nfeNs + "ultNSU", (docs.Count == 0 ? maxNSU : docs.Last().NSU).ToString("D15")),
                new XElement(nfeNs + "maxNSU", maxNSU.ToString("D15")));
            if (docs.Count > 0)
                ret.Add(new XElement(nfeNs + "loteDistDFeInt", docs.Select(n => new XElement(nfeNs + "docZip",
                    new XAttribute("NSU", n.NSU.ToString("D15")), new XAttribute("schema", "procNFe_v4.00.xsd"),
                    Compactar("<nfeProc versao=\"4.00\" xmlns=\"" + nfeNs.NamespaceName + "\">" + n.NFe
                                 + n.Prot.ToString(SaveOptions.DisableFormatting) + "</nfeProc>")))));
            return ret.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Guarda o cancelamento registrado (procEventoNFe) com a NF-e da chave, quando autorizada aqui.
        /// </summary>
        private static void NFeCancelar(string chave, XElement procEvento)
        {
            NFeRecebida nfe = NFeAutorizadas().FirstOrDefault(n => n.Chave == chave);
            if (nfe != null)
                nfe.Cancelamento = procEvento;
        }

        /// <summary>
        /// As NF-e autorizadas neste processo, na ordem do NSU.
        /// </summary>
        private static List<NFeRecebida> NFeAutorizadas()
        {
            lock (nfeRecibos)
                return nfeRecibos.Values.SelectMany(l => l).Where(n => n.NSU > 0).OrderBy(n => n.NSU).ToList();
        }

        private static XElement NFeRetorno(string raiz, string versao, string tpAmb)
        {
            return new XElement(nfeNs + raiz, new XAttribute("versao", versao), new XElement(nfeNs + "tpAmb", tpAmb),
                new XElement(nfeNs + "verAplic", NFeVerAplic));
        }

        private static XElement[] NFeStatus(int cStat, string xMotivo)
        {
            return new[] { new XElement(nfeNs + "cStat", cStat), new XElement(nfeNs + "xMotivo", xMotivo) };
        }
    }
}
