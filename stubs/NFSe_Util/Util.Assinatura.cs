// Stand-in for the outside library NFSe_Util (not served by any registry): written from its callers.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Comum;

namespace NFSe_Util
{
    public partial class Util
    {
        private const string nsABRASF = "http://www.abrasf.org.br/nfse.xsd";

        /// <summary>
        /// Pedidos NFS-e conferidos por ValidaXML (ABRASF, São Paulo e DSF).
        /// </summary>
        private static readonly string[] documentosNFSe =
        {
            "EnviarLoteRpsEnvio", "EnviarLoteRpsSincronoEnvio", "GerarNfseEnvio", "CancelarNfseEnvio", "ConsultarLoteRpsEnvio",
            "ConsultarNfseRpsEnvio", "ConsultarSituacaoLoteRpsEnvio", "ConsultarNfseServicoTomadoEnvio", "PedidoEnvioLoteRPS",
            "PedidoEnvioRPS", "ReqEnvioLoteRPS"
        };

        /// <summary>
        /// Assina cada elemento "tag" pelo atributo informado (tag vazia: o documento inteiro) e
        /// devolve o XML como veio, sem reformatar. 5300: assinado; 5403: certificado não
        /// encontrado; 5301: falha ao assinar.
        /// </summary>
        public string Assinar(string xml, string tag, string atributoId, string certificado, out int cStat,
            out string msgResultado)
        {
            X509Certificate2 cert = Certificados.Buscar(certificado, out msgResultado);
            if (cert == null)
            {
                cStat = 5403;
                return "";
            }

            try
            {
                string assinado = AssinaturaXml.Assinar(xml, tag, atributoId, cert);
                cStat = 5300;
                msgResultado = "XML assinado com sucesso.";
                return assinado;
            }
            catch (Exception e)
            {
                cStat = 5301;
                msgResultado = "Falha ao assinar o XML: " + e.Message;
                return "";
            }
        }

        /// <summary>
        /// Sem os schemas dos municípios: confere se o XML é bem formado e se é um pedido NFS-e
        /// conhecido. 5501: válido; 5502: com erros.
        /// </summary>
        public int ValidaXML(string xml, string cdMunicipio, out string msgResultado, out int qtdErros,
            out string erros)
        {
            List<string> lista = Validacao.Conferir(xml, documentosNFSe, "");
            qtdErros = lista.Count;
            erros = string.Join("\r\n", lista);
            msgResultado = lista.Count == 0 ? "XML válido." : "XML inválido: " + lista.Count + " erro(s) encontrado(s).";
            return lista.Count == 0 ? 5501 : 5502;
        }

        /// <summary>
        /// Lote ABRASF 1.0 (EnviarLoteRpsEnvio): um Rps/InfRps por linha, cada InfRps e o LoteRps assinados.
        /// </summary>
        public string geraLoteRPS(string loteRPSTXT, string nrLote, string cert, string cdMunicipio, out int cStat,
            out string msgResultado, out string erros, string licenca)
        {
            return Lote(loteRPSTXT, cert, out cStat, out msgResultado, out erros,
                (lista, certificado) => LoteABRASF("EnviarLoteRpsEnvio", "", "InfRps", nrLote, lista, certificado));
        }

        /// <summary>
        /// Lote ABRASF 2.0x: tipoLote 1 = EnviarLoteRpsEnvio, 2 = EnviarLoteRpsSincronoEnvio; um
        /// Rps/InfDeclaracaoPrestacaoServico por linha, cada um e o LoteRps assinados.
        /// </summary>
        public string geraLoteRPS_v2(string tipoLote, string loteRPSTXT, string nrLote, string cert, string cdMunicipio,
            out int cStat, out string msgResultado, out string erros, string licenca)
        {
            string raiz = tipoLote.Trim() == "1" ? "EnviarLoteRpsEnvio" : tipoLote.Trim() == "2" ? "EnviarLoteRpsSincronoEnvio" : "";
            if (raiz == "")
            {
                cStat = 5801;
                msgResultado = "tipoLote '" + tipoLote + "' inválido. Use 1 = EnviarLoteRpsEnvio, 2 = EnviarLoteRpsSincronoEnvio.";
                erros = "";
                return "";
            }

            return Lote(loteRPSTXT, cert, out cStat, out msgResultado, out erros,
                (lista, certificado) => LoteABRASF(raiz, "2.03", "InfDeclaracaoPrestacaoServico", nrLote, lista, certificado));
        }

        /// <summary>
        /// Lote de São Paulo (PedidoEnvioLoteRPS): Cabecalho e um RPS por linha; o documento inteiro é assinado.
        /// </summary>
        public string geraLoteRPSSP2(string loteRPSTXT, string nrLote, string CNPJPrestador, string cert,
            string cdMunicipio, out int cStat, out string msgResultado, out string erros, string licenca)
        {
            return Lote(loteRPSTXT, cert, out cStat, out msgResultado, out erros, (lista, certificado) =>
            {
                XmlDocument doc = new XmlDocument();
                XmlElement raiz = LoteRPS.Filho(doc, "PedidoEnvioLoteRPS", "http://www.prefeitura.sp.gov.br/nfe");
                XmlElement cabecalho = LoteRPS.Filho(raiz, "Cabecalho", "");
                cabecalho.SetAttribute("Versao", "1");
                LoteRPS.Filho(LoteRPS.Filho(cabecalho, "CPFCNPJRemetente", ""), "CNPJ", "", CNPJPrestador);
                LoteRPS.Cabecalho(cabecalho, lista, "DataEmissao", "ValorServicos", "ValorDeducoes");
                foreach (List<string[]> pares in lista)
                    LoteRPS.Campos(LoteRPS.Filho(raiz, "RPS", ""), pares);
                return AssinaturaXml.Assinar(doc.OuterXml, "", "", certificado);
            });
        }

        /// <summary>
        /// Lote DSF (ReqEnvioLoteRPS): Cabecalho e Lote com um RPS por linha; o Lote é assinado.
        /// </summary>
        public string geraLoteRPSDSF(string loteRPSTXT, string nrLote, string CNPJRemetente,
            string razaoSocialPrestador, string cert, string cdMunicipio, out int cStat, out string msgResultado,
            out string erros, string licenca)
        {
            return Lote(loteRPSTXT, cert, out cStat, out msgResultado, out erros, (lista, certificado) =>
            {
                XmlDocument doc = new XmlDocument();
                XmlElement raiz = (XmlElement)doc.AppendChild(doc.CreateElement("ns1", "ReqEnvioLoteRPS", "http://localhost:8080/WsNFe2/lote"));
                XmlElement cabecalho = LoteRPS.Filho(raiz, "Cabecalho", "");
                LoteRPS.Filho(cabecalho, "CodCidade", "", cdMunicipio);
                LoteRPS.Filho(cabecalho, "CPFCNPJRemetente", "", CNPJRemetente);
                LoteRPS.Filho(cabecalho, "RazaoSocialRemetente", "", razaoSocialPrestador);
                LoteRPS.Cabecalho(cabecalho, lista, "DataEmissaoRPS", "Itens/Item/ValorTotal", "Deducoes/Deducao/ValorDeduzir");
                LoteRPS.Filho(cabecalho, "Versao", "", "1");
                LoteRPS.Filho(cabecalho, "MetodoEnvio", "", "WS");
                XmlElement lote = LoteRPS.Filho(raiz, "Lote", "");
                lote.SetAttribute("Id", "lote" + nrLote);
                for (int i = 0; i < lista.Count; i++)
                {
                    XmlElement rps = LoteRPS.Filho(lote, "RPS", "");
                    rps.SetAttribute("Id", "rps" + (i + 1));
                    LoteRPS.Campos(rps, lista[i]);
                }
                return AssinaturaXml.Assinar(doc.OuterXml, "Lote", "Id", certificado);
            });
        }

        /// <summary>
        /// Passos comuns dos lotes: certificado, leitura do texto e montagem. 5800: lote gerado;
        /// 5403: certificado não encontrado; 5801: erros no texto; 5802: falha ao montar ou assinar.
        /// </summary>
        private string Lote(string loteRPSTXT, string cert, out int cStat, out string msgResultado, out string erros,
            Func<List<List<string[]>>, X509Certificate2, string> montar)
        {
            erros = "";
            X509Certificate2 certificado = Certificados.Buscar(cert, out msgResultado);
            if (certificado == null)
            {
                cStat = 5403;
                return "";
            }

            List<string> lidos = new List<string>();
            List<List<string[]>> lista = LoteRPS.Ler(loteRPSTXT, lidos);
            if (lidos.Count > 0)
            {
                cStat = 5801;
                erros = string.Join("\r\n", lidos);
                msgResultado = "Lote RPS não gerado: " + lidos.Count + " erro(s) no texto do lote.";
                return "";
            }

            try
            {
                string xml = montar(lista, certificado);
                cStat = 5800;
                msgResultado = "Lote RPS gerado e assinado com " + lista.Count + " RPS.";
                return xml;
            }
            catch (Exception e)
            {
                cStat = 5802;
                msgResultado = "Falha ao gerar o lote RPS: " + e.Message;
                return "";
            }
        }

        /// <summary>
        /// Lote ABRASF: LoteRps (Id, versao quando há), NumeroLote, CNPJ do certificado, inscrição
        /// municipal do primeiro RPS, QuantidadeRps e ListaRps; assina cada infRps e o LoteRps.
        /// </summary>
        private static string LoteABRASF(string raiz, string versao, string infRps, string nrLote, List<List<string[]>> lista,
            X509Certificate2 cert)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement lote = LoteRPS.Filho(LoteRPS.Filho(doc, raiz, nsABRASF), "LoteRps", nsABRASF);
            lote.SetAttribute("Id", "lote" + nrLote);
            if (versao != "")
                lote.SetAttribute("versao", versao);
            LoteRPS.Filho(lote, "NumeroLote", nsABRASF, nrLote);
            Certificados.Titular(cert, out string titular, out string cnpj);
            LoteRPS.Filho(versao == "" ? lote : LoteRPS.Filho(lote, "CpfCnpj", nsABRASF), "Cnpj", nsABRASF, cnpj);
            string inscricao = LoteRPS.Valor(lista[0], "Prestador/InscricaoMunicipal");
            if (inscricao != "")
                LoteRPS.Filho(lote, "InscricaoMunicipal", nsABRASF, inscricao);
            LoteRPS.Filho(lote, "QuantidadeRps", nsABRASF, lista.Count.ToString());
            XmlElement listaRps = LoteRPS.Filho(lote, "ListaRps", nsABRASF);
            for (int i = 0; i < lista.Count; i++)
            {
                XmlElement inf = LoteRPS.Filho(LoteRPS.Filho(listaRps, "Rps", nsABRASF), infRps, nsABRASF);
                inf.SetAttribute("Id", "rps" + (i + 1));
                LoteRPS.Campos(inf, lista[i]);
            }
            return AssinaturaXml.Assinar(AssinaturaXml.Assinar(doc.OuterXml, infRps, "Id", cert), "LoteRps", "Id", cert);
        }
    }
}
