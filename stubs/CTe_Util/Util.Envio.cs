// Stand-in for the outside library CTe_Util (not served by any registry): written from its callers.
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Comum;

namespace CTe_Util
{
    /// <summary>
    /// Chamadas aos serviços do CT-e: cada membro monta o pedido, assina-o quando a mensagem leva
    /// assinatura, troca-o com o serviço (Comum.Autoridades) e preenche as saídas com a resposta.
    /// Códigos próprios: 3 sem recepção síncrona, 15 certificado não encontrado, 27 falha na troca
    /// com o serviço, 6201/6217 procCTe gerado, 7340/7341 arquivo codificado ou não em Base64.
    /// </summary>
    public partial class Util
    {
        private const string NSCTe = "http://www.portalfiscal.inf.br/cte";

        /// <summary>
        /// As siglas de contingência (SVC-RS, SVC-SP) não têm recepção síncrona aqui: cdRetorno 3
        /// leva o chamador ao envio por recibo. Em 100, nProtocoloAutorizado e o retorno são o cteProc.
        /// </summary>
        public string EnviaCTeSinc(string siglaWS, string versao, string nomeCert, string xml, ref string msgDados,
            ref string msgRetWS, ref int cdRetorno, ref string msgResultado, ref string nProtocoloAutorizado,
            ref string nrReciboEnvio, ref string retDhProtocolo, string proxy, string usuario, string senha,
            string licenca)
        {
            if (siglaWS.StartsWith("SVC"))
            {
                cdRetorno = 3;
                msgResultado = "3 - Recepção síncrona indisponível para a sigla " + siglaWS + ".";
                return "";
            }
            string nProt = "";
            nProtocoloAutorizado = AutorizarDocumentoCTe(Autoridades.CTeRecepcaoSinc, nomeCert, xml, ref msgDados, ref msgRetWS,
                                                         ref cdRetorno, ref msgResultado, ref nProt, ref retDhProtocolo);
            return nProtocoloAutorizado;
        }

        /// <summary>
        /// Envio por recibo (retEnviCte 103). nProtocoloAutorizado, que o chamador grava sobre o
        /// arquivo enviado, é o CT-e assinado: BuscaCTe o completa depois com o protocolo.
        /// </summary>
        public int EnviaCTe(string siglaWS, ref string xml, ref string nrReciboEnvio, string nomeCert, string versao,
            ref string msgDados, ref string msgRetWS, ref string msgResultado, ref string nProtocoloAutorizado,
            string proxy, string usuario, string senha, string licenca)
        {
            if (Licenca.Recusar(Autoridades.Texto(Autoridades.Ler(xml), "tpAmb"), out int cStat, out msgResultado))
                return cStat;
            string lote = "<enviCTe versao=\"" + versao + "\" xmlns=\"" + NSCTe + "\"><idLote>1</idLote>" +
                          Autoridades.DocumentoCTe(xml, out _).OuterXml + "</enviCTe>";
            if (TrocarComServico(Autoridades.CTeRecepcao, nomeCert, lote, lote.Contains("<Signature") ? "" : "infCte",
                                 ref msgDados, ref msgRetWS, ref cStat, ref msgResultado) == null)
                return cStat;
            nrReciboEnvio = Autoridades.Texto(Autoridades.Ler(msgRetWS), "nRec");
            xml = nProtocoloAutorizado = Autoridades.DocumentoCTe(msgDados, out _).OuterXml;
            return cStat;
        }

        public string EnviaCTeOS(string siglaWS, string versao, string nomeCert, string xml, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, ref string retXMLAssinado,
            ref string retNumProtocolo, ref string retDataProtocolo, string proxy, string usuario, string senha,
            string licenca)
        {
            string proc = AutorizarDocumentoCTe(Autoridades.CTeRecepcaoOS, nomeCert, xml, ref msgDados, ref msgRetWS,
                                                ref cStat, ref msgResultado, ref retNumProtocolo, ref retDataProtocolo);
            retXMLAssinado = msgDados;
            return proc;
        }

        /// <summary>
        /// Retorna o GTVeProc quando autorizada (100), senão ""; retGTVeAssinadoXML é a GTV-e assinada.
        /// </summary>
        public string EnviaGTVe(string siglaWS, string versao, string nomeCert, string xml, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, ref string retGTVeAssinadoXML,
            ref string retNProtocolo, ref string retDProtocolo, string proxy, string usuario, string senha,
            string licenca)
        {
            string proc = AutorizarDocumentoCTe(Autoridades.CTeRecepcaoGTVe, nomeCert, xml, ref msgDados, ref msgRetWS,
                                                ref cStat, ref msgResultado, ref retNProtocolo, ref retDProtocolo);
            retGTVeAssinadoXML = msgDados;
            return proc;
        }

        /// <summary>
        /// Evento Informações da GTV (110170); arquivoXMLInfGTV é o arquivo com o(s) grupo(s) infGTV.
        /// </summary>
        public string EnviaInfGTV(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe, int nroInfGTV,
            string arquivoXMLInfGTV, string dhEvento, ref string nProt, ref string dProt, string proxy, string usuario,
            string senha, string licenca)
        {
            if (!File.Exists(arquivoXMLInfGTV))
            {
                cStat = -3;
                msgResultado = "O arquivo com o grupo infGTV '" + arquivoXMLInfGTV + "' não foi localizado.";
                return "";
            }
            string infGTV = Regex.Replace(File.ReadAllText(arquivoXMLInfGTV), @"^\s*<\?xml[^>]*\?>", "").Trim();
            return EnviarEventoCTe(tpAmb, nomeCert, versao, chaveCTe, EmitenteCTe(chaveCTe), "110170", nroInfGTV, dhEvento,
                "<evGTV>" + Campo("descEvento", "Informacoes da GTV") + infGTV + "</evGTV>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProt, ref dProt);
        }

        /// <summary>
        /// Evento Prestação do Serviço em Desacordo (610110), de autoria do tomador.
        /// </summary>
        public string EnviaPrestDesacordo(string siglaWS, int ambiente, string nomeCert, string versao,
            ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe,
            string CNPJTomador, string xObs, string dhEvento, ref string nProtocolo, ref string retDhProtocolo,
            string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEventoCTe(ambiente, nomeCert, versao, chaveCTe, CNPJTomador, "610110", 1, dhEvento,
                "<evPrestDesacordo>" + Campo("descEvento", "Prestacao do Servico em Desacordo") + Campo("indDesacordoOper", 1) +
                Campo("xObs", xObs) + "</evPrestDesacordo>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocolo, ref retDhProtocolo);
        }

        /// <summary>
        /// Gera o procCTe do CT-e do arquivo com o protocolo consultado na autoridade: 6201 quando
        /// autorizado, 6217 quando consta cancelado; senão o cStat da consulta e "".
        /// </summary>
        public string CriaProcCTe(string siglaWS, ref string retEnviCTe, ref string protocolo, ref string pdf,
            ref int cStat, string nomeCert, ref string msgResultado, string proxy, string usuario, string senha)
        {
            string msgDados = "", msgRetWS = "";
            pdf = "";
            XmlElement documento = Autoridades.DocumentoCTe(retEnviCTe, out string chave);
            XmlDocument ret = TrocarComServico(Autoridades.CTeConsulta, nomeCert,
                ConsultaSituacaoCTe(Autoridades.Texto(documento, "tpAmb"), chave), "",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            if (ret == null || (cStat != 100 && cStat != 101))
                return "";
            XmlElement prot = (XmlElement)ret.GetElementsByTagName("protCTe", NSCTe)[0];
            protocolo = Autoridades.Texto(prot, "nProt");
            msgResultado = cStat == 100 ? "6201 - procCTe gerado com sucesso." : "6217 - procCTe gerado; o CT-e consta como cancelado.";
            cStat = cStat == 100 ? 6201 : 6217;
            return Autoridades.ProcCTe(documento, prot.OuterXml, prot.GetAttribute("versao"));
        }

        public int ConsultaCT(string siglaWS, string siglaUF, int tpAmb, string nomeCert, string versao,
            ref string msgDados, ref string msgRetWS, ref string msgResultado, string chaveCTe, string proxy,
            string usuario, string senha)
        {
            int cStat = 0;
            TrocarComServico(Autoridades.CTeConsulta, nomeCert, ConsultaSituacaoCTe(tpAmb.ToString(), chaveCTe, versao), "",
                             ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        /// <summary>
        /// Consulta o recibo; retorna o cStat do protCTe do CT-e de xmlCTe (ou o do lote, se não
        /// estiver nele). Em 100, XMLRetorno é o cteProc.
        /// </summary>
        public int BuscaCTe(string siglaWS, int tpAmb, string UF, ref string xmlCTe, ref string nrRecibo,
            ref string XMLRetorno, ref string nProtAut, ref string dtAut, string nomeCert, string versaoXML,
            ref string msgDados, ref string msgRetWS, ref string msgResultado, string proxy, string usuario,
            string senha, string licenca)
        {
            if (Licenca.Recusar(tpAmb, out int cStat, out msgResultado))
                return cStat;
            string pedido = "<consReciCTe versao=\"" + versaoXML + "\" xmlns=\"" + NSCTe + "\">" + Campo("tpAmb", tpAmb) +
                            Campo("nRec", nrRecibo) + "</consReciCTe>";
            XmlDocument ret = TrocarComServico(Autoridades.CTeRetRecepcao, nomeCert, pedido, "", ref msgDados, ref msgRetWS,
                                               ref cStat, ref msgResultado);
            if (ret == null)
                return cStat;
            XMLRetorno = msgRetWS;
            XmlElement documento = Autoridades.DocumentoCTe(xmlCTe, out string chave);
            foreach (XmlElement prot in ret.GetElementsByTagName("protCTe", NSCTe))
            {
                if (Autoridades.Texto(prot, "chCTe") != chave)
                    continue;
                cStat = int.Parse(Autoridades.Texto(prot, "cStat"));
                msgResultado = cStat + " - " + Autoridades.Texto(prot, "xMotivo");
                nProtAut = Autoridades.Texto(prot, "nProt");
                dtAut = Autoridades.Texto(prot, "dhRecbto");
                if (cStat == 100)
                    XMLRetorno = Autoridades.ProcCTe(documento, prot.OuterXml, prot.GetAttribute("versao"));
            }
            return cStat;
        }

        /// <summary>
        /// Evento de cancelamento (110111). Retorna o procEventoCTe quando registrado (135).
        /// </summary>
        public string CancelaCTEvento(string siglaWS, int tpAmb, string nomeCert, string versaoXML, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe, string nProtAut,
            string justificativa, string dhEvento, ref string nProtCanc, ref string dhProtCanc, string proxy,
            string usuario, string senha, string licenca)
        {
            return EnviarEventoCTe(tpAmb, nomeCert, versaoXML, chaveCTe, EmitenteCTe(chaveCTe), "110111", 1, dhEvento,
                "<evCancCTe>" + Campo("descEvento", "Cancelamento") + Campo("nProt", nProtAut) + Campo("xJust", justificativa) + "</evCancCTe>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtCanc, ref dhProtCanc);
        }

        public int ConsultaStatus(string siglaWS, string UF, int tpAmb, string nomeCert, string versao,
            ref string msgDados, ref string msgRetWS, ref string msgResultado, string proxy, string usuario,
            string senha)
        {
            int cStat = 0;
            string pedido = "<consStatServCte versao=\"" + versao + "\" xmlns=\"" + NSCTe + "\">" + Campo("tpAmb", tpAmb) +
                            Campo("cUF", CodigoUFCTe(UF)) + Campo("xServ", "STATUS") + "</consStatServCte>";
            TrocarComServico(Autoridades.CTeStatusServico, nomeCert, pedido, "", ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        /// <summary>
        /// Distribuição do documento de um NSU: NSUXML é o documento descompactado e schemaXML o seu schema.
        /// </summary>
        public string consNSU(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string UF, string NSU,
            ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref string NSUXML,
            ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            XmlDocument ret = DistribuirDFeCTe(tpAmb, nomeCert, versao, CNPJ, UF, "<consNSU>" + Campo("NSU", NSU) + "</consNSU>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU);
            XmlElement docZip = ret == null ? null : (XmlElement)ret.GetElementsByTagName("docZip", NSCTe)[0];
            if (docZip != null)
            {
                NSUXML = Autoridades.Descompactar(docZip.InnerText);
                schemaXML = docZip.GetAttribute("schema");
            }
            return msgRetWS;
        }

        public string distNSU(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string UF, string ultNSURecebido,
            ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref int qtdeDocto,
            string proxy, string usuario, string senha, string licenca)
        {
            XmlDocument ret = DistribuirDFeCTe(tpAmb, nomeCert, versao, CNPJ, UF, "<distNSU>" + Campo("ultNSU", ultNSURecebido) + "</distNSU>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU);
            qtdeDocto = ret == null ? 0 : ret.GetElementsByTagName("docZip", NSCTe).Count;
            return msgRetWS;
        }

        /// <summary>
        /// Evento Cancelamento do Comprovante de Entrega (110181).
        /// </summary>
        public string EnviaCancCE(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, int nroCancCE, string chaveCTe,
            string nProtCTe, string nProtCE, string dhEvento, ref string nProtocolo, ref string dhProtocolo,
            string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEventoCTe(tpAmb, nomeCert, versao, chaveCTe, EmitenteCTe(chaveCTe), "110181", nroCancCE, dhEvento,
                "<evCancCECTe>" + Campo("descEvento", "Cancelamento do Comprovante de Entrega do CT-e") + Campo("nProt", nProtCTe) +
                Campo("nProtCE", nProtCE) + "</evCancCECTe>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocolo, ref dhProtocolo);
        }

        /// <summary>
        /// Evento Cancelamento do Insucesso de Entrega (110191).
        /// </summary>
        public string EnviaCancIECTe(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, int nroSeqCancIECTe, string chCTe,
            string nProtCTe, string nProtIE, string dhEvento, ref string nProtocolo, ref string dtProtocolo,
            string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEventoCTe(tpAmb, nomeCert, versao, chCTe, EmitenteCTe(chCTe), "110191", nroSeqCancIECTe, dhEvento,
                "<evCancIECTe>" + Campo("descEvento", "Cancelamento do Insucesso de Entrega do CT-e") + Campo("nProt", nProtCTe) +
                Campo("nProtIE", nProtIE) + "</evCancIECTe>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocolo, ref dtProtocolo);
        }

        /// <summary>
        /// Carta de correção (110110). XMLCorrecao traz os grupos infCorrecao; com textoAcentuado 0
        /// os acentos são retirados.
        /// </summary>
        public string EnviaCCe(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe, string XMLCorrecao,
            int textoAcentuado, int nroCorrecao, string dataCorrecao, ref string nroProtocolo, ref string dhProtocolo,
            string proxy, string usuario, string senha, string licenca)
        {
            if (textoAcentuado == 0)
                XMLCorrecao = Regex.Replace(XMLCorrecao.Normalize(NormalizationForm.FormD), @"\p{Mn}", "");
            return EnviarEventoCTe(tpAmb, nomeCert, versao, chaveCTe, EmitenteCTe(chaveCTe), "110110", nroCorrecao, dataCorrecao,
                "<evCCeCTe>" + Campo("descEvento", "Carta de Correcao") + XMLCorrecao + Campo("xCondUso",
                "A Carta de Correcao e disciplinada pelo Art. 58-B do CONVENIO/SINIEF 06/89: Fica permitida a utilizacao de carta de " +
                "correcao, para regularizacao de erro ocorrido na emissao de documentos fiscais relativos a prestacao de servico de " +
                "transporte, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: " +
                "base de calculo, aliquota, diferenca de preco, quantidade, valor da prestacao;II - a correcao de dados cadastrais que " +
                "implique mudanca do emitente, tomador, remetente ou do destinatario;III - a data de emissao ou de saida.") + "</evCCeCTe>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocolo, ref dhProtocolo);
        }

        /// <summary>
        /// Evento Insucesso na Entrega (110190); infEntrega são os grupos das NF-e.
        /// </summary>
        public string EnviaIECTe(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, int nroSeqIECTe, string chCTe, string nProtCTe,
            string dhTentativaEntrega, int nroTentativaEntrega, int tpMotivo, string xJustMotivo, double latitude,
            double longitude, string hashEntrega, string dhHashTentativaEntrega, string infEntrega, string dhEvento,
            ref string nProtocolo, ref string dtProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEventoCTe(tpAmb, nomeCert, versao, chCTe, EmitenteCTe(chCTe), "110190", nroSeqIECTe, dhEvento,
                "<evIECTe>" + Campo("descEvento", "Insucesso na Entrega do CT-e") + Campo("nProt", nProtCTe) +
                Campo("dhTentativaEntrega", dhTentativaEntrega) + Campo("nTentativa", nroTentativaEntrega) + Campo("tpMotivo", tpMotivo) +
                Campo("xJustMotivo", xJustMotivo) + Campo("latitude", latitude) + Campo("longitude", longitude) +
                Campo("hashTentativaEntrega", hashEntrega) + Campo("dhHashTentativaEntrega", dhHashTentativaEntrega) + infEntrega + "</evIECTe>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocolo, ref dtProtocolo);
        }

        /// <summary>
        /// Evento Comprovante de Entrega (110180); infEntrega são os grupos das NF-e.
        /// </summary>
        public string EnviaCECTE(string siglaWS, int tpAmb, string nomeCert, string versao, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, int nroCECTe, string chCTe, string nProtCTe,
            string dhEntrega, string nDocRecebeu, string xNome, double latitude, double longitude, string hashEntrega,
            string dhHashEntrega, string infEntrega, string dhEvento, ref string nroProtocoloCE,
            ref string dhProtocoloCE, string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEventoCTe(tpAmb, nomeCert, versao, chCTe, EmitenteCTe(chCTe), "110180", nroCECTe, dhEvento,
                "<evCECTe>" + Campo("descEvento", "Comprovante de Entrega do CT-e") + Campo("nProt", nProtCTe) +
                Campo("dhEntrega", dhEntrega) + Campo("nDoc", nDocRecebeu) + Campo("xNome", xNome) + Campo("latitude", latitude) +
                Campo("longitude", longitude) + Campo("hashEntregaCTe", hashEntrega) + Campo("dhHashEntregaCTe", dhHashEntrega) +
                infEntrega + "</evCECTe>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocoloCE, ref dhProtocoloCE);
        }

        /// <summary>
        /// Conteúdo do arquivo em Base64: 7340 codificado, 7341 arquivo não lido.
        /// </summary>
        public string encodeBase64(string filePath, ref int cStat, ref string msgResultado)
        {
            try
            {
                string base64 = Convert.ToBase64String(File.ReadAllBytes(filePath));
                cStat = 7340;
                msgResultado = "7340 - Arquivo codificado em Base64 com sucesso.";
                return base64;
            }
            catch (Exception e)
            {
                cStat = 7341;
                msgResultado = "7341 - Não foi possível ler o arquivo '" + filePath + "': " + e.Message;
                return "";
            }
        }

        /// <summary>
        /// SHA-1 do texto (UTF-8) em Base64.
        /// </summary>
        public string calcSha1(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
        }

        /// <summary>
        /// Confere o certificado, assina o pedido na tag informada (vazia: não assina), entrega-o ao
        /// serviço e lê cStat e "cStat - xMotivo" da resposta. Retorna a resposta, ou null com cStat
        /// 15 (certificado não encontrado) ou 27 (falha ao assinar ou na troca com o serviço).
        /// </summary>
        private XmlDocument TrocarComServico(Func<string, string> servico, string nomeCert, string pedido, string tag,
            ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado)
        {
            X509Certificate2 cert = Certificados.Buscar(nomeCert, out string msg);
            if (cert == null)
            {
                cStat = 15;
                msgResultado = "15 - Certificado não encontrado: " + msg;
                return null;
            }
            XmlDocument ret;
            try
            {
                msgDados = tag == "" ? pedido : AssinaturaXml.Assinar(pedido, tag, "Id", cert);
                msgRetWS = servico(msgDados);
                ret = Autoridades.Ler(msgRetWS);
            }
            catch (Exception e)
            {
                cStat = 27;
                msgResultado = "27 - Falha na comunicação com o serviço: " + e.Message;
                return null;
            }
            cStat = int.Parse(Autoridades.Texto(ret, "cStat"));
            msgResultado = cStat + " - " + Autoridades.Texto(ret, "xMotivo");
            return ret;
        }

        /// <summary>
        /// Assina o documento (infCte) quando ainda não tem assinatura, envia-o à recepção síncrona
        /// e lê o protCTe. Retorna o documento com o protocolo (cteProc, cteOSProc ou GTVeProc)
        /// quando autorizado (100), senão ""; fora da homologação, a recusa da licença (-99).
        /// </summary>
        private string AutorizarDocumentoCTe(Func<string, string> servico, string nomeCert, string xml, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResultado, ref string nProt, ref string dhProt)
        {
            if (Licenca.Recusar(Autoridades.Texto(Autoridades.Ler(xml), "tpAmb"), out cStat, out msgResultado))
                return "";
            XmlDocument ret = TrocarComServico(servico, nomeCert, xml, xml.Contains("<Signature") ? "" : "infCte",
                                               ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            if (ret == null || cStat != 100)
                return "";
            XmlElement prot = (XmlElement)ret.GetElementsByTagName("protCTe", NSCTe)[0];
            nProt = Autoridades.Texto(prot, "nProt");
            dhProt = Autoridades.Texto(prot, "dhRecbto");
            return Autoridades.ProcCTe(Autoridades.DocumentoCTe(msgDados, out _), prot.OuterXml, prot.GetAttribute("versao"));
        }

        /// <summary>
        /// Monta o eventoCTe (Id "ID" + tpEvento + chave + nSeqEvento com 3 dígitos), assina
        /// infEvento, envia-o ao serviço de eventos e lê protocolo e data. Retorna o procEventoCTe
        /// quando registrado (135), senão a resposta do serviço; fora da homologação, "" com -99 (licença).
        /// </summary>
        private string EnviarEventoCTe(int tpAmb, string nomeCert, string versao, string chave, string cnpj, string tpEvento,
            int nSeq, string dhEvento, string detalhe, ref string msgDados, ref string msgRetWS, ref int cStat,
            ref string msgResultado, ref string nProt, ref string dhProt)
        {
            if (Licenca.Recusar(tpAmb, out cStat, out msgResultado))
                return "";
            string evento = "<eventoCTe versao=\"" + versao + "\" xmlns=\"" + NSCTe + "\"><infEvento Id=\"ID" + tpEvento +
                            SecurityElement.Escape(chave) + nSeq.ToString("000") + "\">" +
                            Campo("cOrgao", chave.Length >= 2 ? chave.Substring(0, 2) : "") + Campo("tpAmb", tpAmb) + Campo("CNPJ", cnpj) +
                            Campo("chCTe", chave) + Campo("dhEvento", string.IsNullOrEmpty(dhEvento) ? Autoridades.DataHora() : dhEvento) +
                            Campo("tpEvento", tpEvento) + Campo("nSeqEvento", nSeq) + "<detEvento versaoEvento=\"" + versao + "\">" +
                            detalhe + "</detEvento></infEvento></eventoCTe>";
            XmlDocument ret = TrocarComServico(Autoridades.CTeRecepcaoEvento, nomeCert, evento, "infEvento",
                                               ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            if (ret == null)
                return "";
            nProt = Autoridades.Texto(ret, "nProt");
            dhProt = Autoridades.Texto(ret, "dhRegEvento");
            return cStat == 135 ? Autoridades.ProcEventoCTe(msgDados, msgRetWS, versao) : msgRetWS;
        }

        /// <summary>
        /// Pedido de distribuição (distDFeInt) com o grupo distNSU ou consNSU, e as saídas comuns; null
        /// com -99 fora da homologação (licença não confirmada).
        /// </summary>
        private XmlDocument DistribuirDFeCTe(int tpAmb, string nomeCert, string versao, string CNPJ, string UF, string grupo,
            ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string verAplic,
            ref string dhResp, ref string ultNSU, ref string maxNSU)
        {
            if (Licenca.Recusar(tpAmb, out cStat, out msgResultado))
                return null;
            string pedido = "<distDFeInt versao=\"" + versao + "\" xmlns=\"" + NSCTe + "\">" + Campo("tpAmb", tpAmb) +
                            Campo("cUFAutor", CodigoUFCTe(UF)) + Campo(CNPJ.Length == 11 ? "CPF" : "CNPJ", CNPJ) + grupo + "</distDFeInt>";
            XmlDocument ret = TrocarComServico(Autoridades.CTeDistribuicaoDFe, nomeCert, pedido, "", ref msgDados, ref msgRetWS,
                                               ref cStat, ref msgResultado);
            if (ret == null)
                return null;
            verAplic = Autoridades.Texto(ret, "verAplic");
            dhResp = Autoridades.Texto(ret, "dhResp");
            ultNSU = Autoridades.Texto(ret, "ultNSU");
            maxNSU = Autoridades.Texto(ret, "maxNSU");
            return ret;
        }

        private static string ConsultaSituacaoCTe(string tpAmb, string chave, string versao = "4.00")
        {
            return "<consSitCTe versao=\"" + versao + "\" xmlns=\"" + NSCTe + "\">" + Campo("tpAmb", tpAmb) +
                   Campo("xServ", "CONSULTAR") + Campo("chCTe", chave) + "</consSitCTe>";
        }

        /// <summary>
        /// CNPJ do emitente, nas posições 7 a 20 da chave.
        /// </summary>
        private static string EmitenteCTe(string chave)
        {
            return chave.Length >= 20 ? chave.Substring(6, 14) : "";
        }

        /// <summary>
        /// Código IBGE da UF a partir da sigla (um código já numérico volta como veio).
        /// </summary>
        private static string CodigoUFCTe(string uf)
        {
            const string ufs = "RO11AC12AM13RR14PA15AP16TO17MA21PI22CE23RN24PB25PE26AL27SE28BA29MG31ES32RJ33SP35PR41SC42RS43MS50MT51GO52DF53";
            int i = ufs.IndexOf(uf.ToUpper());
            return uf.Length == 2 && i >= 0 && i % 4 == 0 ? ufs.Substring(i + 2, 2) : uf;
        }

        /// <summary>
        /// Elemento com o valor escapado; números com ponto decimal.
        /// </summary>
        private static string Campo(string tag, object valor)
        {
            string texto = valor is double d ? d.ToString("0.000000", CultureInfo.InvariantCulture) : Convert.ToString(valor);
            return "<" + tag + ">" + SecurityElement.Escape(texto) + "</" + tag + ">";
        }
    }
}
