// Stand-in for the authorities' NF-e event reception (RecepcaoEvento: cancellation, correction letter,
// EPEC, recipient manifestation, prorogation, third-party actor, delivery proof) and for the GNRE
// services (lot reception, lot result, UF configuration): answers in process, from the request.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Comum
{
    internal static partial class Autoridades
    {
        private static readonly XNamespace nsEventoNFe = "http://www.portalfiscal.inf.br/nfe";
        private static readonly XNamespace nsGNRE = "http://www.gnre.pe.gov.br";
        private const string VerAplicEventos = "SVRS-EVENTOS-1.0";

        /// <summary>
        /// Lotes GNRE recebidos, pelo número do recibo, para a consulta do resultado.
        /// </summary>
        private static readonly ConcurrentDictionary<string, XmlDocument> lotesGNRE = new ConcurrentDictionary<string, XmlDocument>();

        /// <summary>
        /// Recepção de eventos da NF-e (envEvento → retEnvEvento): lote 128 e um retEvento por evento,
        /// 135 com protocolo (136 para EPEC, NF-e ainda não autorizada) ou 236 se a chave não tem 44 dígitos.
        /// O cancelamento (110111) registrado fica com a NF-e, para a consulta do protocolo.
        /// </summary>
        public static string NFeRecepcaoEvento(string msgDados)
        {
            XmlDocument pedido = Ler(msgDados);
            XNamespace ns = nsEventoNFe;
            string tpAmb = Texto(pedido, "tpAmb");
            XElement ret = new XElement(ns + "retEnvEvento", new XAttribute("versao", "1.00"),
                new XElement(ns + "idLote", Texto(pedido, "idLote")),
                new XElement(ns + "tpAmb", tpAmb),
                new XElement(ns + "verAplic", VerAplicEventos),
                new XElement(ns + "cOrgao", Texto(pedido, "cOrgao")),
                new XElement(ns + "cStat", "128"),
                new XElement(ns + "xMotivo", "Lote de evento processado"));

            foreach (XmlNode inf in pedido.GetElementsByTagName("infEvento", ns.NamespaceName))
            {
                string chave = Texto(inf, "chNFe");
                string tpEvento = Texto(inf, "tpEvento");
                string cStat = !ChaveValida(chave) ? "236" : tpEvento == "110140" ? "136" : "135";
                string xMotivo = cStat == "236" ? "Rejeição: Chave de Acesso inválida"
                    : cStat == "136" ? "Evento registrado, mas não vinculado a NF-e" : "Evento registrado e vinculado a NF-e";
                XElement infRet = new XElement(ns + "infEvento",
                    new XElement(ns + "tpAmb", tpAmb),
                    new XElement(ns + "verAplic", VerAplicEventos),
                    new XElement(ns + "cOrgao", Texto(inf, "cOrgao")),
                    new XElement(ns + "cStat", cStat),
                    new XElement(ns + "xMotivo", xMotivo),
                    new XElement(ns + "chNFe", chave),
                    new XElement(ns + "tpEvento", tpEvento),
                    new XElement(ns + "xEvento", Texto(inf, "descEvento")),
                    new XElement(ns + "nSeqEvento", Texto(inf, "nSeqEvento")),
                    new XElement(ns + "dhRegEvento", DataHora()));
                if (cStat != "236")
                    infRet.Add(new XElement(ns + "nProt", Protocolo(chave.Substring(0, 2))));
                XElement retEvento = new XElement(ns + "retEvento", new XAttribute("versao", "1.00"), infRet);
                ret.Add(retEvento);
                if (cStat == "135" && tpEvento == "110111")
                    NFeCancelar(chave, new XElement(ns + "procEventoNFe", new XAttribute("versao", "1.00"),
                        XElement.Parse(inf.ParentNode.OuterXml, LoadOptions.PreserveWhitespace), retEvento));
            }
            return ret.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Recepção de lote GNRE (TLote_GNRE → TRetLote_GNRE): 100 com recibo, data e hora e tempo
        /// estimado de processamento. O ambiente vem do cabeçalho da mensagem (tpAmb).
        /// </summary>
        public static string GNRERecepcaoLote(string msgDados, int tpAmb)
        {
            XmlDocument lote = Ler(msgDados);
            string recibo = Recibo("26");
            lotesGNRE[recibo] = lote;
            XNamespace ns = nsGNRE;
            return new XElement(ns + "TRetLote_GNRE",
                new XElement(ns + "ambiente", tpAmb),
                new XElement(ns + "situacaoRecepcao",
                    new XElement(ns + "codigo", "100"),
                    new XElement(ns + "descricao", "Lote recebido com Sucesso")),
                new XElement(ns + "recibo",
                    new XElement(ns + "numero", recibo),
                    new XElement(ns + "dataHoraRecibo", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                    new XElement(ns + "tempoEstimadoProc", 500 * lote.GetElementsByTagName("TDadosGNRE", ns.NamespaceName).Count)))
                .ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Resultado do lote GNRE pelo recibo (TConsLote_GNRE → TResultLote_GNRE): 402 com uma linha por
        /// guia do lote (UF favorecida|receita|CNPJ do emitente|valor|situação), ou 404 se o recibo não existe.
        /// </summary>
        public static string GNREResultadoLote(string msgDados)
        {
            XmlDocument consulta = Ler(msgDados);
            XNamespace ns = nsGNRE;
            string recibo = Texto(consulta, "numeroRecibo");
            bool achado = lotesGNRE.TryGetValue(recibo, out XmlDocument lote);
            XElement ret = new XElement(ns + "TResultLote_GNRE",
                new XElement(ns + "ambiente", Texto(consulta, "ambiente")),
                new XElement(ns + "numeroRecibo", recibo),
                new XElement(ns + "situacaoProcess",
                    new XElement(ns + "codigo", achado ? "402" : "404"),
                    new XElement(ns + "descricao", achado ? "Lote processado com sucesso" : "Erro no processamento do lote: recibo não encontrado")));
            if (achado)
                ret.Add(new XElement(ns + "resultado", string.Join("\n", lote.GetElementsByTagName("TDadosGNRE", ns.NamespaceName).Cast<XmlNode>()
                    .Select(g => string.Join("|", Texto(g, "ufFavorecida"), Texto(g, "receita"), Texto(g, "CNPJ"), Texto(g, "valorGNRE"), "0")))));
            return ret.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Configuração da UF na GNRE (TConsultaConfigUf → TConfigUf): 450 com as exigências da UF e da
        /// receita pedida, ou 451 quando a UF não tem duas letras.
        /// </summary>
        public static string GNREConsultaConfigUf(string msgDados)
        {
            XmlDocument consulta = Ler(msgDados);
            XNamespace ns = nsGNRE;
            string uf = Texto(consulta, "uf");
            string receita = Texto(consulta, "receita");
            bool valida = uf.Length == 2 && uf.All(char.IsLetter);
            XElement ret = new XElement(ns + "TConfigUf",
                new XElement(ns + "ambiente", Texto(consulta, "ambiente")),
                new XElement(ns + "uf", uf),
                new XElement(ns + "situacaoConsulta",
                    new XElement(ns + "codigo", valida ? "450" : "451"),
                    new XElement(ns + "descricao", valida ? "Consulta da configuração da UF realizada com sucesso" : "Rejeição: UF não habilitada na GNRE")));
            if (valida)
            {
                ret.Add(new XElement(ns + "exigeUfFavorecida", "S"), new XElement(ns + "exigeReceita", "S"));
                if (receita != "")
                    ret.Add(new XElement(ns + "receitas", new XElement(ns + "receita", new XAttribute("codigo", receita),
                        new XElement(ns + "exigeContribuinteEmitente", "S"),
                        new XElement(ns + "exigeDataVencimento", "S"),
                        new XElement(ns + "exigeDataPagamento", "S"))));
            }
            return ret.ToString(SaveOptions.DisableFormatting);
        }
    }
}
