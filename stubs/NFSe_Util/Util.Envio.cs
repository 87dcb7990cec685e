// Stand-in for the outside library NFSe_Util (not served by any registry): written from its callers.
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Comum;

namespace NFSe_Util
{
    public partial class Util
    {
        public string EnviaLoteRPS(string cdMunicipio, string cert, int tpAmbiente, string versao, ref string msgDados,
            out int cStat, out string msgResultado, string CNPJPrestador, out string nrLote, out string dtRecebimento,
            out string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha,
            string licenca)
        {
            if (Licenca.Recusar(tpAmbiente, out cStat, out msgResultado))
            {
                nrLote = dtRecebimento = protocolo = listaMensagemRetorno = "";
                return "";
            }
            string resposta = TrocarComPrefeitura("RecepcionarLoteRps", Autoridades.NFSeRecepcionarLoteRps, cert, versao, ref msgDados,
                out cStat, out msgResultado, out _, out _, "InfDeclaracaoPrestacaoServico", "InfRps", "LoteRps");
            nrLote = ValorResposta(resposta, "NumeroLote", false);
            dtRecebimento = ValorResposta(resposta, "DataRecebimento", false);
            protocolo = ValorResposta(resposta, "Protocolo", false);
            listaMensagemRetorno = ValorResposta(resposta, "ListaMensagemRetorno", true);
            return resposta;
        }

        public string EnviaLoteRPSSincrono_v2(string cdMunicipio, string cert, int tipoAmbiente, string versao,
            ref string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, out string nrLote,
            out string dtRecebimento, out string protocolo, out string listaNFSe, out string listaMsgAlertaRetorno,
            out string listaMensagemRetorno, out string listaMensagemRetornoLote, out string soapMsgTx,
            out string soapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            if (Licenca.Recusar(tipoAmbiente, out cStat, out msgResultado))
            {
                nrLote = dtRecebimento = protocolo = listaNFSe = listaMsgAlertaRetorno = listaMensagemRetorno
                    = listaMensagemRetornoLote = soapMsgTx = soapMsgRx = "";
                return "";
            }
            string resposta = TrocarComPrefeitura("RecepcionarLoteRpsSincrono", Autoridades.NFSeRecepcionarLoteRpsSincrono, cert, versao, ref msgDados,
                out cStat, out msgResultado, out soapMsgTx, out soapMsgRx, "InfDeclaracaoPrestacaoServico", "InfRps", "LoteRps");
            nrLote = ValorResposta(resposta, "NumeroLote", false);
            dtRecebimento = ValorResposta(resposta, "DataRecebimento", false);
            protocolo = ValorResposta(resposta, "Protocolo", false);
            listaNFSe = ValorResposta(resposta, "ListaNfse", true);
            listaMsgAlertaRetorno = ValorResposta(resposta, "ListaMensagemAlertaRetorno", true);
            listaMensagemRetorno = ValorResposta(resposta, "ListaMensagemRetorno", true);
            listaMensagemRetornoLote = ValorResposta(resposta, "ListaMensagemRetornoLote", true);
            return resposta;
        }

        /// <summary>
        /// Monta e assina o pedido de cancelamento (InfPedidoCancelamento), que volta em msgDados.
        /// </summary>
        public string CancelaNFSe(string cdMunicipio, string certSubject, int tpAmbiente, string versao,
            ref string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string nrNFSe, string cdMunicipioDSF, string cdCancelamento, string motivoCancelamento, out string sucesso,
            out string dtHoraCancelamento, out string listaMensagemRetorno, string proxy, string usuario, string senha,
            string licenca)
        {
            if (Licenca.Recusar(tpAmbiente, out cStat, out msgResultado))
            {
                sucesso = dtHoraCancelamento = listaMensagemRetorno = "";
                return "";
            }
            msgDados = "<CancelarNfseEnvio xmlns=\"" + Autoridades.NamespaceAbrasf + "\"><Pedido><InfPedidoCancelamento Id=\"C"
                + SecurityElement.Escape(nrNFSe) + "\"><IdentificacaoNfse>" + Autoridades.ElementoAbrasf("Numero", nrNFSe)
                + IdentificacaoNFSe("", CNPJPrestador, "", "") + Autoridades.ElementoAbrasf("InscricaoMunicipal", IMPrestador)
                + Autoridades.ElementoAbrasf("CodigoMunicipio", cdMunicipioDSF) + "</IdentificacaoNfse>"
                + Autoridades.ElementoAbrasf("CodigoCancelamento", cdCancelamento) + Autoridades.ElementoAbrasf("MotivoCancelamento", motivoCancelamento)
                + "</InfPedidoCancelamento></Pedido></CancelarNfseEnvio>";
            string resposta = TrocarComPrefeitura("CancelarNfse", Autoridades.NFSeCancelarNfse, certSubject, versao, ref msgDados,
                out cStat, out msgResultado, out _, out _, "InfPedidoCancelamento");
            sucesso = ValorResposta(resposta, "Sucesso", false);
            dtHoraCancelamento = ValorResposta(resposta, "DataHora", false);
            listaMensagemRetorno = ValorResposta(resposta, "ListaMensagemRetorno", true);
            return resposta;
        }

        /// <summary>
        /// O pedido é o XML recebido em xmlEnvio; vazio, é montado com o prestador e o protocolo.
        /// </summary>
        public string ConsultaLoteRPS(string cdMunicipio, string cert, int tpAmbiente, string versao,
            ref string xmlEnvio, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha,
            string licenca)
        {
            if (Licenca.Recusar(tpAmbiente, out cStat, out msgResultado))
            {
                listaMensagemRetorno = "";
                return "";
            }
            if (string.IsNullOrWhiteSpace(xmlEnvio))
                xmlEnvio = "<ConsultarLoteRpsEnvio xmlns=\"" + Autoridades.NamespaceAbrasf + "\">" + IdentificacaoNFSe("Prestador", CNPJPrestador, "", IMPrestador)
                    + Autoridades.ElementoAbrasf("Protocolo", protocolo) + "</ConsultarLoteRpsEnvio>";
            string resposta = TrocarComPrefeitura("ConsultarLoteRps", Autoridades.NFSeConsultarLoteRps, cert, versao, ref xmlEnvio,
                out cStat, out msgResultado, out _, out _);
            listaMensagemRetorno = ValorResposta(resposta, "ListaMensagemRetorno", true);
            return resposta;
        }

        /// <summary>
        /// O pedido é o XML do arquivo recebido em xmlEnvio; vazio, é montado com o RPS e o prestador.
        /// </summary>
        public string ConsultaNFSeRPS(string cdMunicipio, string cert, int tpAmbiente, string versao,
            ref string xmlEnvio, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string nrRPS, string serieRPS, string tpRPS, out string listaMensagemRetorno, string proxy, string usuario,
            string senha, string licenca)
        {
            if (Licenca.Recusar(tpAmbiente, out cStat, out msgResultado))
            {
                listaMensagemRetorno = "";
                return "";
            }
            if (string.IsNullOrWhiteSpace(xmlEnvio))
                xmlEnvio = "<ConsultarNfseRpsEnvio xmlns=\"" + Autoridades.NamespaceAbrasf + "\"><IdentificacaoRps>" + Autoridades.ElementoAbrasf("Numero", nrRPS)
                    + Autoridades.ElementoAbrasf("Serie", serieRPS) + Autoridades.ElementoAbrasf("Tipo", tpRPS) + "</IdentificacaoRps>"
                    + IdentificacaoNFSe("Prestador", CNPJPrestador, "", IMPrestador) + "</ConsultarNfseRpsEnvio>";
            string resposta = TrocarComPrefeitura("ConsultarNfsePorRps", Autoridades.NFSeConsultarNfseRps, cert, versao, ref xmlEnvio,
                out cStat, out msgResultado, out _, out _);
            listaMensagemRetorno = ValorResposta(resposta, "ListaMensagemRetorno", true);
            return resposta;
        }

        /// <summary>
        /// O pedido é o XML do arquivo recebido em xmlEnvio; vazio, é montado com o prestador e o protocolo.
        /// </summary>
        public string ConsultaSituacaoLoteRPS(string cdMunicipio, string cert, int tpAmbiente, string versao,
            ref string xmlEnvio, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
            string protocolo, out string nrLote, out string situacao, out string listaMensagemRetorno, string proxy,
            string usuario, string senha, string licenca)
        {
            if (Licenca.Recusar(tpAmbiente, out cStat, out msgResultado))
            {
                nrLote = situacao = listaMensagemRetorno = "";
                return "";
            }
            if (string.IsNullOrWhiteSpace(xmlEnvio))
                xmlEnvio = "<ConsultarSituacaoLoteRpsEnvio xmlns=\"" + Autoridades.NamespaceAbrasf + "\">" + IdentificacaoNFSe("Prestador", CNPJPrestador, "", IMPrestador)
                    + Autoridades.ElementoAbrasf("Protocolo", protocolo) + "</ConsultarSituacaoLoteRpsEnvio>";
            string resposta = TrocarComPrefeitura("ConsultarSituacaoLoteRps", Autoridades.NFSeConsultarSituacaoLoteRps, cert, versao, ref xmlEnvio,
                out cStat, out msgResultado, out _, out _);
            nrLote = ValorResposta(resposta, "NumeroLote", false);
            situacao = ValorResposta(resposta, "Situacao", false);
            listaMensagemRetorno = ValorResposta(resposta, "ListaMensagemRetorno", true);
            return resposta;
        }

        public string ConsultaNFSeServicoTomado_v2(string cdMunicipio, string cert, int tipoAmbiente, string versao,
            out string msgDados, out int cStat, out string msgResultado, string CNPJConsulente, string CPFConsulente,
            string IMConsulente, string CNPJPrestador, string CPFPrestador, string IMPrestador, string numeroNFSe,
            string dtIniEmissao, string dtFimEmissao, string dtIniCompetencia, string dtFimCompetencia,
            string CNPJTomador, string CPFTomador, string IMTomador, string CNPJIntermediario, string CPFIntermediario,
            string IMIntermediario, string pagina, out string listaNFSe, out string proximaPag,
            out string listaMensagemRetorno, out string soapMsgTx, out string soapMsgRx, string proxy, string usuario,
            string senha, string licenca)
        {
            if (Licenca.Recusar(tipoAmbiente, out cStat, out msgResultado))
            {
                msgDados = listaNFSe = proximaPag = listaMensagemRetorno = soapMsgTx = soapMsgRx = "";
                return "";
            }
            msgDados = "<ConsultarNfseServicoTomadoEnvio xmlns=\"" + Autoridades.NamespaceAbrasf + "\"><Pedido>"
                + IdentificacaoNFSe("Consulente", CNPJConsulente, CPFConsulente, IMConsulente) + Autoridades.ElementoAbrasf("NumeroNfse", numeroNFSe)
                + PeriodoNFSe("PeriodoEmissao", dtIniEmissao, dtFimEmissao) + PeriodoNFSe("PeriodoCompetencia", dtIniCompetencia, dtFimCompetencia)
                + IdentificacaoNFSe("Prestador", CNPJPrestador, CPFPrestador, IMPrestador) + IdentificacaoNFSe("Tomador", CNPJTomador, CPFTomador, IMTomador)
                + IdentificacaoNFSe("Intermediario", CNPJIntermediario, CPFIntermediario, IMIntermediario)
                + Autoridades.ElementoAbrasf("Pagina", string.IsNullOrEmpty(pagina) ? "1" : pagina) + "</Pedido></ConsultarNfseServicoTomadoEnvio>";
            string resposta = TrocarComPrefeitura("ConsultarNfseServicoTomado", Autoridades.NFSeConsultarNfseServicoTomado, cert, versao, ref msgDados,
                out cStat, out msgResultado, out soapMsgTx, out soapMsgRx);
            listaNFSe = ValorResposta(resposta, "ListaNfse", true);
            proximaPag = ValorResposta(resposta, "ProximaPagina", false);
            listaMensagemRetorno = ValorResposta(resposta, "ListaMensagemRetorno", true);
            return resposta;
        }

        public string GerarNFSeEnvio_v2(string cdMunicipio, string certSubject, int tpAmb, string versao,
            ref string msgDados, out int cStat, out string msgResultado, out string listaNFSe,
            out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string soapMsgTx,
            out string soapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            if (Licenca.Recusar(tpAmb, out cStat, out msgResultado))
            {
                listaNFSe = listaMensagemAlertaRetorno = listaMensagemRetorno = soapMsgTx = soapMsgRx = "";
                return "";
            }
            string resposta = TrocarComPrefeitura("GerarNfse", Autoridades.NFSeGerarNfse, certSubject, versao, ref msgDados,
                out cStat, out msgResultado, out soapMsgTx, out soapMsgRx, "InfDeclaracaoPrestacaoServico", "InfRps");
            listaNFSe = ValorResposta(resposta, "ListaNfse", true);
            listaMensagemAlertaRetorno = ValorResposta(resposta, "ListaMensagemAlertaRetorno", true);
            listaMensagemRetorno = ValorResposta(resposta, "ListaMensagemRetorno", true);
            return resposta;
        }

        /// <summary>
        /// Assina o pedido nas tags informadas que ele tiver (se ainda não vier assinado), troca-o com o
        /// serviço da prefeitura e devolve a resposta. cStat: 5000 sem mensagens de retorno; 5001 com
        /// elas (mensagem "Codigo - Mensagem" da primeira); 5403 certificado não encontrado; 5002 pedido
        /// que não pôde ser montado ou enviado (resposta "").
        /// </summary>
        private static string TrocarComPrefeitura(string servico, Func<string, string> prefeitura, string cert, string versao,
            ref string msgDados, out int cStat, out string msgResultado, out string soapMsgTx, out string soapMsgRx, params string[] assinar)
        {
            soapMsgTx = "";
            soapMsgRx = "";
            X509Certificate2 certificado = Certificados.Buscar(cert, out msgResultado);
            if (certificado == null)
            {
                cStat = 5403;
                return "";
            }

            try
            {
                if (Autoridades.Ler(msgDados).GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Count == 0)
                {
                    foreach (string tag in assinar)
                    {
                        if (Autoridades.Ler(msgDados).GetElementsByTagName(tag).Count > 0)
                            msgDados = AssinaturaXml.Assinar(msgDados, tag, "Id", certificado);
                    }
                }

                soapMsgTx = EnvelopeSoap(servico + "Request", "<nfseCabecMsg>" + SecurityElement.Escape("<cabecalho versao=\"" + versao
                    + "\" xmlns=\"" + Autoridades.NamespaceAbrasf + "\"><versaoDados>" + versao + "</versaoDados></cabecalho>")
                    + "</nfseCabecMsg><nfseDadosMsg>" + SecurityElement.Escape(msgDados) + "</nfseDadosMsg>");
                string resposta = prefeitura(msgDados);
                soapMsgRx = EnvelopeSoap(servico + "Response", "<outputXML>" + SecurityElement.Escape(resposta) + "</outputXML>");

                XmlNode erro = Autoridades.Ler(resposta).SelectSingleNode("//*[local-name()='MensagemRetorno']");
                cStat = erro == null ? 5000 : 5001;
                msgResultado = erro == null ? servico + ": pedido processado com sucesso pela prefeitura."
                                            : Autoridades.Texto(erro, "Codigo") + " - " + Autoridades.Texto(erro, "Mensagem");
                return resposta;
            }
            catch (Exception e)
            {
                cStat = 5002;
                msgResultado = servico + ": falha ao montar ou enviar o pedido: " + e.Message;
                return "";
            }
        }

        private static string EnvelopeSoap(string operacao, string conteudo)
        {
            return "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + operacao + " xmlns=\""
                + Autoridades.NamespaceAbrasf + "\">" + conteudo + "</" + operacao + "></soap:Body></soap:Envelope>";
        }

        /// <summary>
        /// Texto (ou, com grupo, o XML) da primeira tag da resposta com esse nome; "" quando não há.
        /// </summary>
        private static string ValorResposta(string resposta, string tag, bool grupo)
        {
            XmlNode no = resposta == "" ? null : Autoridades.Ler(resposta).SelectSingleNode("//*[local-name()='" + tag + "']");
            return no == null ? "" : grupo ? no.OuterXml : no.InnerText;
        }

        /// <summary>
        /// Grupo de identificação (CpfCnpj e InscricaoMunicipal); sem tag, só o CpfCnpj. "" quando não há documento.
        /// </summary>
        private static string IdentificacaoNFSe(string tag, string cnpj, string cpf, string im)
        {
            string documento = !string.IsNullOrEmpty(cnpj) ? Autoridades.ElementoAbrasf("Cnpj", cnpj) : Autoridades.ElementoAbrasf("Cpf", cpf);
            if (documento == "")
                return "";
            documento = "<CpfCnpj>" + documento + "</CpfCnpj>";
            return tag == "" ? documento : "<" + tag + ">" + documento + Autoridades.ElementoAbrasf("InscricaoMunicipal", im) + "</" + tag + ">";
        }

        private static string PeriodoNFSe(string tag, string inicio, string fim)
        {
            string datas = Autoridades.ElementoAbrasf("DataInicial", inicio) + Autoridades.ElementoAbrasf("DataFinal", fim);
            return datas == "" ? "" : "<" + tag + ">" + datas + "</" + tag + ">";
        }
    }
}
