// Stand-in for the outside library NFe_Util_2G (not served by any registry): written from its callers.
// The e-mail is sent for real over SMTP (MailKit); the DANFE is the plain one-page PDF of Comum.Pdf.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Comum;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace NFe_Util_2G
{
    public partial class Util
    {
        /// <summary>
        /// Envia o e-mail pelo SMTP informado. Destinatários, cópias ocultas e anexos vêm separados
        /// por ';' ou ','. 7100: enviado; 7103: sem destinatário; 7111: anexo não encontrado;
        /// 7115: falha no envio (mensagem da exceção).
        /// </summary>
        public int EnvEmail2(string remetente, string nome, string destinatarios, string bcc, string assunto,
            string mensagem, string anexos, string smtp, string porta, string ssl, string usuario, string senha,
            string html, string confirmacao, ref string msg, string timeOut)
        {
            char[] separadores = { ';', ',' };
            string[] para = destinatarios.Split(separadores, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            string[] ocultos = bcc.Split(separadores, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            string[] arquivos = anexos.Split(separadores, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            if (para.Length == 0)
            {
                msg = "EnvEmail2: o e-mail do destinatário deve ser informado.";
                return 7103;
            }
            string ausente = arquivos.FirstOrDefault(a => !File.Exists(a));
            if (ausente != null)
            {
                msg = "EnvEmail2: anexo " + ausente + " não encontrado.";
                return 7111;
            }

            try
            {
                MimeMessage email = new MimeMessage();
                email.From.Add(new MailboxAddress(nome, remetente));
                foreach (string d in para)
                    email.To.Add(MailboxAddress.Parse(d));
                foreach (string d in ocultos)
                    email.Bcc.Add(MailboxAddress.Parse(d));
                if (confirmacao == "1")
                    email.Headers.Add("Disposition-Notification-To", remetente);
                email.Subject = assunto;
                BodyBuilder corpo = new BodyBuilder();
                if (html == "1")
                    corpo.HtmlBody = mensagem;
                else
                    corpo.TextBody = mensagem;
                foreach (string a in arquivos)
                    corpo.Attachments.Add(a);
                email.Body = corpo.ToMessageBody();

                using (SmtpClient cliente = new SmtpClient())
                {
                    cliente.Timeout = int.Parse(timeOut);
                    int nroPorta = int.Parse(porta);
                    // SSL "1": TLS desde a conexão na porta 465, STARTTLS nas demais.
                    cliente.Connect(smtp, nroPorta, ssl != "1" ? SecureSocketOptions.None
                        : nroPorta == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls);
                    if (usuario != "")
                        cliente.Authenticate(usuario, senha);
                    cliente.Send(email);
                    cliente.Disconnect(true);
                }
            }
            catch (Exception ex)
            {
                msg = "EnvEmail2: " + ex.Message;
                return 7115;
            }
            msg = "EnvEmail2: e-mail enviado.";
            return 7100;
        }

        /// <summary>
        /// Substituto do DANFE: PDF de uma página com chave, emitente e vNF, gravado conforme
        /// "[ARQUIVO=...]" e "[PASTA=...]" de opcoesSaida. 7900: gravado; 7901: XML sem infNFe ou
        /// falha ao gravar; 7908: texto que não é XML válido (por exemplo, arquivo ANSI lido como
        /// UTF-8), para o chamador reler o arquivo com LeArquivoANSI.
        /// </summary>
        public int geraPdfDANFE(string xmlText, string dadosEmissor, string quadroRecibo, string quadroFatura,
            string quadroISSQN, string DPEC, string separadorItem, string opcoesSaida, ref string msg)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                if (xmlText.IndexOf('\uFFFD') >= 0)
                    throw new XmlException("caracteres fora da codificação UTF-8.");
                doc.LoadXml(xmlText);
            }
            catch (XmlException ex)
            {
                msg = "geraPdfDANFE: XML inválido: " + ex.Message;
                return 7908;
            }
            bool gravado = Pdf.GravarResumo(doc, "DANFE - Documento Auxiliar da Nota Fiscal Eletrônica", "infNFe", "vNF",
                opcoesSaida, out msg);
            msg = "geraPdfDANFE: " + msg;
            return gravado ? 7900 : 7901;
        }

        /// <summary>
        /// Lê o arquivo na codificação ANSI (Windows-1252). cStat 0: lido; -1: falha na leitura.
        /// </summary>
        public string LeArquivoANSI(string path, ref int cStat, ref string msg)
        {
            try
            {
                string texto = File.ReadAllText(path, Encoding.GetEncoding(1252));
                cStat = 0;
                return texto;
            }
            catch (Exception ex)
            {
                cStat = -1;
                msg = "LeArquivoANSI: " + ex.Message;
                return "";
            }
        }
    }
}
