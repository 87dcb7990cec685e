// Stand-in for the city halls' NFS-e web services in the ABRASF layout (RecepcionarLoteRps,
// RecepcionarLoteRpsSincrono, GerarNfse, CancelarNfse and the queries): answers each request in
// process, from its content, and keeps the batches and NFS-e it received so that queries and
// cancellations answer consistently. No network is used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Xml;

namespace Comum
{
    internal static partial class Autoridades
    {
        /// <summary>
        /// Answers ABRASF NFS-e requests by building reply XML strings from the request's content.
        /// Every Rps that reaches the three emission entry points becomes a NotaNFSe in notasNFSe,
        /// and each received batch is filed in lotesNFSe under a new protocol. Queries and
        /// cancellations then search those shared lists under the notasNFSe lock, and a
        /// cancellation attaches a NfseCancelamento that every later CompNfse output carries.
        /// </summary>
        public const string NamespaceAbrasf = "http://www.abrasf.org.br/nfse.xsd";

        /// <summary>
        /// NFS-e gerada neste processo: dados de busca e o grupo Nfse (mais o cancelamento, quando houver).
        /// </summary>
        private class NotaNFSe
        {
            public string Numero, DataEmissao, NumeroRps, SerieRps, TipoRps, Prestador, Tomador, Nfse;
            public string Cancelamento = "";

            public string CompNfse => "<CompNfse>" + Nfse + Cancelamento + "</CompNfse>";
        }

        private class LoteNFSe
        {
            public string NumeroLote;
            public List<NotaNFSe> Notas;
        }

        private static readonly Dictionary<string, LoteNFSe> lotesNFSe = new Dictionary<string, LoteNFSe>();
        private static readonly List<NotaNFSe> notasNFSe = new List<NotaNFSe>();
        private static long numeroNFSe;

        /// <summary>
        /// RecepcionarLoteRps: recebe o lote, já o processa (gera as NFS-e) e responde com número do
        /// lote, data de recebimento e protocolo.
        /// </summary>
        public static string NFSeRecepcionarLoteRps(string msgDados)
        {
            // In this stub the batch becomes NFS-e at reception, so no batch is ever pending; the
            // city halls' asynchronous service processes batches later, and a query can find one
            // not yet processed.
            return ProcessarRps(msgDados, "EnviarLoteRpsResposta", true, false);
        }

        /// <summary>
        /// RecepcionarLoteRpsSincrono: como o assíncrono, com a lista das NFS-e geradas.
        /// </summary>
        public static string NFSeRecepcionarLoteRpsSincrono(string msgDados)
        {
            return ProcessarRps(msgDados, "EnviarLoteRpsSincronoResposta", true, true);
        }

        public static string NFSeGerarNfse(string msgDados)
        {
            return ProcessarRps(msgDados, "GerarNfseResposta", false, true);
        }

        public static string NFSeCancelarNfse(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string numero = Texto(doc, "Numero");
            lock (notasNFSe)
            {
                NotaNFSe nota = notasNFSe.FirstOrDefault(n => n.Numero == numero);
                if (nota == null)
                    return RespostaAbrasf("CancelarNfseResposta", MensagemAbrasf("ListaMensagemRetorno", "E78", "NFS-e " + numero + " não encontrada na base de dados."));
                if (nota.Cancelamento != "")
                    return RespostaAbrasf("CancelarNfseResposta", MensagemAbrasf("ListaMensagemRetorno", "E79", "A NFS-e " + numero + " já está cancelada."));

                XmlNode pedido = NoAbrasf(doc, "Pedido");
                nota.Cancelamento = "<NfseCancelamento><Confirmacao>" + (pedido == null ? "" : pedido.OuterXml)
                    + ElementoAbrasf("DataHora", DataHora()) + "</Confirmacao></NfseCancelamento>";
                return RespostaAbrasf("CancelarNfseResposta", "<RetCancelamento>" + nota.Cancelamento + "</RetCancelamento>" + ElementoAbrasf("Sucesso", "true"));
            }
        }

        public static string NFSeConsultarLoteRps(string msgDados)
        {
            LoteNFSe lote = LoteDoProtocolo(msgDados, out string erro);
            // Situacao is fixed at 4 here because batches are generated on receipt, while the real
            // service can also report a batch not received, not processed or processed with
            // errors.
            return RespostaAbrasf("ConsultarLoteRpsResposta", lote == null ? erro : ElementoAbrasf("Situacao", "4") + ListaNfse(lote.Notas, ""));
        }

        public static string NFSeConsultarSituacaoLoteRps(string msgDados)
        {
            LoteNFSe lote = LoteDoProtocolo(msgDados, out string erro);
            return RespostaAbrasf("ConsultarSituacaoLoteRpsResposta", lote == null ? erro : ElementoAbrasf("NumeroLote", lote.NumeroLote) + ElementoAbrasf("Situacao", "4"));
        }

        public static string NFSeConsultarNfseRps(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string numero = Texto(doc, "Numero"), serie = Texto(doc, "Serie"), tipo = Texto(doc, "Tipo");
            string prestador = DocumentoAbrasf(NoAbrasf(doc, "Prestador"));
            NotaNFSe nota;
            lock (notasNFSe)
                nota = notasNFSe.LastOrDefault(n => n.NumeroRps == numero && n.SerieRps == serie && n.TipoRps == tipo && (prestador == "" || n.Prestador == prestador));
            return RespostaAbrasf("ConsultarNfseRpsResposta", nota == null
                ? MensagemAbrasf("ListaMensagemRetorno", "E4", "Esse RPS (" + numero + "/" + serie + ") não existe na base de dados.")
                : nota.CompNfse);
        }

        /// <summary>
        /// NFS-e cujo tomador é o informado (ou o consulente), filtradas por número, prestador e
        /// período de emissão, em páginas de 50.
        /// </summary>
        public static string NFSeConsultarNfseServicoTomado(string msgDados)
        {
            XmlDocument doc = Ler(msgDados);
            string tomador = DocumentoAbrasf(NoAbrasf(doc, "Tomador"));
            if (tomador == "")
                tomador = DocumentoAbrasf(NoAbrasf(doc, "Consulente"));
            string prestador = DocumentoAbrasf(NoAbrasf(doc, "Prestador"));
            string numero = Texto(doc, "NumeroNfse");
            XmlNode periodo = NoAbrasf(doc, "PeriodoEmissao");
            string inicio = periodo == null ? "" : Texto(periodo, "DataInicial");
            string fim = periodo == null ? "" : Texto(periodo, "DataFinal");
            int pagina = int.TryParse(Texto(doc, "Pagina"), out int p) && p > 0 ? p : 1;

            List<NotaNFSe> achadas;
            lock (notasNFSe)
                achadas = notasNFSe.Where(n => n.Tomador == tomador && (numero == "" || n.Numero == numero) && (prestador == "" || n.Prestador == prestador)
                    && (inicio == "" || string.CompareOrdinal(n.DataEmissao.Substring(0, 10), inicio) >= 0)
                    && (fim == "" || string.CompareOrdinal(n.DataEmissao.Substring(0, 10), fim) <= 0)).ToList();
            if (achadas.Count == 0)
                return RespostaAbrasf("ConsultarNfseServicoTomadoResposta", MensagemAbrasf("ListaMensagemRetorno", "E180", "Nenhuma NFS-e encontrada para os dados informados."));

            string proxima = achadas.Count > pagina * 50 ? ElementoAbrasf("ProximaPagina", (pagina + 1).ToString()) : "";
            return RespostaAbrasf("ConsultarNfseServicoTomadoResposta", ListaNfse(achadas.Skip((pagina - 1) * 50).Take(50), proxima));
        }

        /// <summary>
        /// Gera uma NFS-e para cada Rps do pedido (ListaRps do lote, ou o Rps do GerarNfseEnvio) e
        /// monta a resposta com os dados do lote e/ou a lista das NFS-e.
        /// </summary>
        private static string ProcessarRps(string msgDados, string resposta, bool comLote, bool comNfse)
        {
            XmlDocument doc = Ler(msgDados);
            XmlNode listaRps = NoAbrasf(doc, "ListaRps") ?? doc.DocumentElement;
            List<XmlElement> rps = listaRps.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Rps").ToList();
            // This stub only checks that Rps and IdentificacaoRps are present; it does not
            // validate the request's signature or schema, which the city halls' services check
            // before accepting a batch.
            if (rps.Count == 0 || rps.Any(r => NoAbrasf(r, "IdentificacaoRps") == null))
                return RespostaAbrasf(resposta, MensagemAbrasf(comNfse && comLote ? "ListaMensagemRetornoLote" : "ListaMensagemRetorno", "E69",
                    "Pedido sem RPS, ou RPS sem IdentificacaoRps."));

            string recebimento = DataHora();
            string protocolo = Protocolo("");
            LoteNFSe lote = new LoteNFSe { NumeroLote = Texto(doc, "NumeroLote") };
            lock (notasNFSe)
            {
                lote.Notas = rps.Select(r => EmitirNFSe(r, recebimento)).ToList();
                if (comLote)
                    lotesNFSe[protocolo] = lote;
            }

            string conteudo = comLote ? ElementoAbrasf("NumeroLote", lote.NumeroLote) + ElementoAbrasf("DataRecebimento", recebimento) + ElementoAbrasf("Protocolo", protocolo) : "";
            return RespostaAbrasf(resposta, conteudo + (comNfse ? ListaNfse(lote.Notas, "") : ""));
        }

        /// <summary>
        /// NFS-e do Rps: número, código de verificação, data de emissão, identificação do RPS e a
        /// declaração do prestador (InfDeclaracaoPrestacaoServico ou InfRps) ecoadas.
        /// </summary>
        private static NotaNFSe EmitirNFSe(XmlElement rps, string dataEmissao)
        {
            XmlElement inf = rps.ChildNodes.OfType<XmlElement>().First();
            XmlNode identificacao = NoAbrasf(rps, "IdentificacaoRps");
            NotaNFSe nota = new NotaNFSe
            {
                Numero = DateTime.Now.ToString("yyyy") + Interlocked.Increment(ref numeroNFSe).ToString("00000000000"),
                DataEmissao = dataEmissao,
                NumeroRps = Texto(identificacao, "Numero"),
                SerieRps = Texto(identificacao, "Serie"),
                TipoRps = Texto(identificacao, "Tipo"),
                Prestador = DocumentoAbrasf(NoAbrasf(inf, "Prestador")),
                Tomador = DocumentoAbrasf(NoAbrasf(inf, "Tomador")),
            };
            nota.Nfse = "<Nfse><InfNfse Id=\"NFSe" + nota.Numero + "\">" + ElementoAbrasf("Numero", nota.Numero)
                + ElementoAbrasf("CodigoVerificacao", Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper()) + ElementoAbrasf("DataEmissao", dataEmissao)
                + identificacao.OuterXml + "<DeclaracaoPrestacaoServico>" + inf.OuterXml + "</DeclaracaoPrestacaoServico></InfNfse></Nfse>";
            notasNFSe.Add(nota);
            return nota;
        }

        private static LoteNFSe LoteDoProtocolo(string msgDados, out string erro)
        {
            string protocolo = Texto(Ler(msgDados), "Protocolo");
            erro = MensagemAbrasf("ListaMensagemRetorno", "E86", "Número do protocolo (" + protocolo + ") inexistente.");
            lock (notasNFSe)
                return lotesNFSe.TryGetValue(protocolo, out LoteNFSe lote) ? lote : null;
        }

        private static string ListaNfse(IEnumerable<NotaNFSe> notas, string proximaPagina)
        {
            return "<ListaNfse>" + string.Concat(notas.Select(n => n.CompNfse)) + proximaPagina + "</ListaNfse>";
        }

        /// <summary>
        /// CNPJ ou CPF de um grupo de identificação (Prestador, Tomador, Consulente), ou "".
        /// </summary>
        private static string DocumentoAbrasf(XmlNode grupo)
        {
            if (grupo == null)
                return "";
            string cnpj = Texto(grupo, "Cnpj");
            return cnpj != "" ? cnpj : Texto(grupo, "Cpf");
        }

        private static XmlNode NoAbrasf(XmlNode no, string tag)
        {
            return no.SelectSingleNode(".//*[local-name()='" + tag + "']");
        }

        private static string RespostaAbrasf(string raiz, string conteudo)
        {
            return "<" + raiz + " xmlns=\"" + NamespaceAbrasf + "\">" + conteudo + "</" + raiz + ">";
        }

        private static string MensagemAbrasf(string lista, string codigo, string mensagem)
        {
            return "<" + lista + "><MensagemRetorno>" + ElementoAbrasf("Codigo", codigo) + ElementoAbrasf("Mensagem", mensagem) + "</MensagemRetorno></" + lista + ">";
        }

        /// <summary>
        /// Elemento com o valor escapado; valor vazio não gera o elemento (campos opcionais).
        /// </summary>
        public static string ElementoAbrasf(string tag, string valor)
        {
            return string.IsNullOrEmpty(valor) ? "" : "<" + tag + ">" + SecurityElement.Escape(valor) + "</" + tag + ">";
        }
    }
}
