/*
 * Sends one e-mail through MailKit. It trims the inputs, splits the recipient, BCC and attachment
 * lists, and validates them. It then builds a MimeMessage with a text or HTML body and file
 * attachments, connects with the chosen security mode, authenticates and sends. Outcomes are
 * reported through cStat and msgResultado: a 71xx code with false when validation fails, 7100 with
 * true after a send, and 7115 with true plus the exception message when building, connecting,
 * authenticating or sending throws. The SmtpClient is disconnected in a finally block on the paths
 * that enter the try.
 */
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System;
using System.IO;
using System.Runtime;

namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Envia email V2 - MailKit
    /// </summary>
    /// <remarks>
    /// Essa função é baseada nos componentes MailKit e MimeKit
    /// </remarks>
    internal class EnviaEmailV2
    {
        /// <summary>
        /// Envia Email usando os componentes MailKit e MimeKit
        /// </summary>
        /// <param name="emailRemetente"></param>
        /// <param name="nomeRemetente"></param>
        /// <param name="emailsDestinatario"></param>
        /// <param name="emailsBCC"></param>
        /// <param name="assunto"></param>
        /// <param name="mensagem"></param>
        /// <param name="anexo"></param>
        /// <param name="smtpCliente"></param>
        /// <param name="smtpPorta"></param>
        /// <param name="smtpUsuario"></param>
        /// <param name="smtpSenha"></param>
        /// <param name="tipoCriptografia"></param>
        /// <param name="HTML"></param>
        /// <param name="confirmacao"></param>
        /// <param name="timeOut"></param>
        /// <param name="cStat"></param>
        /// <param name="msgResultado"></param>
        /// <returns></returns>
        internal bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario, string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut, out int cStat, out string msgResultado)
        {
            // Trim throws NullReferenceException on a null argument, so callers have to pass empty
            // strings instead of null.
            emailRemetente = emailRemetente.Trim();
            nomeRemetente = nomeRemetente.Trim();
            emailsDestinatario = emailsDestinatario.Trim();
            emailsBCC = emailsBCC.Trim();
            assunto = assunto.Trim();
            mensagem = mensagem.Trim();
            anexo = anexo.Trim();
            smtpCliente = smtpCliente.Trim();
            smtpUsuario = smtpUsuario.Trim();
            smtpSenha = smtpSenha.Trim();

            // Only exactly 0 is replaced by the default of 180000 ms. Any other value, including a
            // negative one, is used as given.
            if (timeOut == 0) timeOut = 180000;
            cStat = 0;
            msgResultado = "";

            // Both ';' and ',' split the lists, and empty entries are dropped, so "a@x;;b@y,"
            // gives two addresses. Address entries are not trimmed, so "a@x; b@y" keeps a leading
            // space on the second address; attachment paths are trimmed.
            char[] charSeparators = new char[] { ';', ',' };
            string[] anexos = Array.ConvertAll(anexo.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries), a => a.Trim());
            string[] emailsDestinatarios = emailsDestinatario.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            string[] emailsBCCs = emailsBCC.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);

            // Se o nome do remetente não estiver em branco, adiciona o nome com o email do remetente
            if(!string.IsNullOrEmpty(nomeRemetente))
            {
                // The result has the form Name<address> with no space before the bracket. This
                // combined string is what validation checks, what MailboxAddress.Parse reads, and
                // what goes into the read-receipt header.
                emailRemetente = nomeRemetente + "<" + emailRemetente + ">";
            }
            // Valida os paramentros
            if (ValidarEnviarEmailV2(ref msgResultado, emailRemetente, emailsDestinatarios, assunto, mensagem, anexos, smtpCliente, smtpPorta, smtpUsuario, smtpSenha, tipoCriptografia, out cStat)) return false;

            //Efetua o envio do email.
            using (SmtpClient smtp = new SmtpClient())
            {
                try
                {
                    // The success values are set before any work. They stand only if nothing
                    // throws, because each catch overwrites them with 7115.
                    cStat = 7100;
                    msgResultado = "NFeEnviaEmailv2: Email enviado";
                    //Do Setup em cada Remetente do Email

                    MimeMessage message = new MimeMessage();
                    // An address Parse cannot read raises an exception, which the catches below
                    // turn into cStat 7115.
                    message.From.Add(MimeKit.MailboxAddress.Parse(emailRemetente));

                    //Enviar retorno confirmando recebimento do e-mail
                    if (confirmacao == 1) message.Headers.Add("Disposition-Notification-to", emailRemetente);

                    foreach (string emailDestinatario in emailsDestinatarios)
                        message.To.Add(MimeKit.MailboxAddress.Parse(emailDestinatario));

                    foreach (string emailBCC in emailsBCCs)
                    {
                        message.Bcc.Add(MimeKit.MailboxAddress.Parse(emailBCC));
                    }

                    //Seta o assunto
                    message.Subject = assunto;

                    //Do setup do corpo do email
                    BodyBuilder bodyBuilder = new BodyBuilder();

                    //Seta a mensagem. Texto ou Html
                    if (HTML == 0) bodyBuilder.TextBody = mensagem;
                    else if (HTML == 1) bodyBuilder.HtmlBody = mensagem;

                    //Pega os arquivos anexos
                    foreach (string item in anexos)
                    {
                        // Each trimmed path is loaded as an attachment. Validation already
                        // required every path to name an existing file.
                        bodyBuilder.Attachments.Add(item);
                    }


                    // For HTML values other than 0 or 1, neither TextBody nor HtmlBody is set, and
                    // the body is built from whatever parts remain.
                    message.Body = bodyBuilder.ToMessageBody();


                    // MailKit's Timeout is in milliseconds, so the default 180000 means three
                    // minutes.
                    smtp.Timeout = timeOut;

                    // Only 0, 1 and 2 choose a connection mode: 0 has no encryption, 1 uses TLS
                    // from the start, and 2 upgrades a plain connection with STARTTLS. With 2,
                    // Connect raises NotSupportedException when the server does not offer
                    // STARTTLS.
                    switch (tipoCriptografia)
                    {
                        case 0: smtp.Connect(smtpCliente, smtpPorta, SecureSocketOptions.None); break;
                        case 1: smtp.Connect(smtpCliente, smtpPorta, SecureSocketOptions.SslOnConnect); break;
                        case 2: smtp.Connect(smtpCliente, smtpPorta, SecureSocketOptions.StartTls); break;
                    }

                    //Do Email Aut
                    smtp.Authenticate(smtpUsuario, smtpSenha);

                    //Envia o Email
                    smtp.Send(message);
                }
                catch (NotSupportedException nse)
                {
                    // Every catch sets cStat 7115 and returns true, so callers tell a failure from
                    // a success by cStat, not by the return value. The catches differ only in the
                    // message they build.
                    msgResultado = "NFeEnviaEmailv2: " + nse.Message;
                    cStat = 7115;
                    return true;
                }
                catch (MailKit.Security.AuthenticationException)
                {
                    // The server's reply text is replaced by a fixed hint to check the user and
                    // password.
                    msgResultado = "NFeEnviaEmailv2: Erro na autenticação! Verifique o usuário e a senha.";
                    cStat = 7115;
                    return true;
                }
                catch (OperationCanceledException oce)
                {
                    msgResultado = "NFeEnviaEmailv2: " + oce.Message;
                    cStat = 7115;
                    return true;
                }
                catch (MailKit.Security.SslHandshakeException sslhe)
                {
                    msgResultado = "NFeEnviaEmailv2: " + sslhe.Message;
                    cStat = 7115;
                    return true;
                }
                catch (IOException ioe)
                {
                    msgResultado = "NFeEnviaEmailv2: " + ioe.Message;
                    cStat = 7115;
                    return true;
                }
                catch (MailKit.Net.Smtp.SmtpCommandException sce)
                {
                    msgResultado = "NFeEnviaEmailv2: " + sce.Message;
                    cStat = 7115;
                    return true;
                }
                catch (MailKit.Net.Smtp.SmtpProtocolException spe)
                {
                    msgResultado = "NFeEnviaEmailv2: " + spe.Message;
                    cStat = 7115;
                    return true;
                }
                catch (ArgumentNullException ane)
                {
                    // ArgumentNullException and ArgumentOutOfRangeException derive from
                    // ArgumentException. These two catches must stay above the ArgumentException
                    // catch, or the code will not compile.
                    msgResultado = "NFeEnviaEmailv2: " + ane.Message;
                    cStat = 7115;
                    return true;
                }
                catch (ArgumentOutOfRangeException aore)
                {
                    msgResultado = "NFeEnviaEmailv2: " + aore.Message;
                    cStat = 7115;
                    return true;
                }
                catch (ArgumentException ae)
                {
                    msgResultado = "NFeEnviaEmailv2: " + ae.Message;
                    cStat = 7115;
                    return true;
                }
                catch (Exception e)
                {
                    // Anything not matched above, such as an address Parse cannot read, ends here
                    // with the exception text.
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                    return true;
                }
                finally
                {
                    // Disconnect(true) sends QUIT before closing, and it also runs after a return
                    // inside a catch. An exception thrown by Disconnect itself is not caught and
                    // leaves the method.
                    smtp.Disconnect(true);
                }
            }
            // Reached only after a send without exceptions, with cStat still 7100.
            return true;
        }


        /// <summary>
        /// Realiza todas as validações antes de realizar qualquer tratamento interno
        /// </summary>
        /// <param name="msgResultado">Variável de retorno</param>
        /// <returns>TRUE = Ocorreu um erro nas validações</returns>
        private bool ValidarEnviarEmailV2(ref string msgResultado, string emailRemetente, string[] emailsDestinatarios, string assunto, string mensagem, string[] anexos, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, out int cStat)
        {
            // emailRemetente already carries the sender name here, as Name<address>, when a name
            // was given.
            if (string.IsNullOrEmpty(emailRemetente))
            {
                msgResultado = "NFeEnviaEmailv2: o e-mail do remetente deve ser informado.";
                cStat = 7102;
                return true;
            }

            // Entries are counted after the split with empty entries removed. An input made only
            // of separators, such as ";,", counts as zero and fails with 7103.
            if (emailsDestinatarios.Length == 0)
            {
                msgResultado = "NFeEnviaEmailv2: o e-mail do destinatário deve ser informado.";
                cStat = 7103;
                return true;
            }

            if (string.IsNullOrEmpty(assunto))
            {
                msgResultado = "NFeEnviaEmailv2: o assunto do e-mail deve ser informado.";
                cStat = 7104;
                return true;
            }

            if (string.IsNullOrEmpty(mensagem))
            {
                msgResultado = "NFeEnviaEmailv2: a mensagem do e-mail deve ser informada.";
                cStat = 7105;
                return true;
            }

            // Every path must name an existing file. The first missing one stops validation with
            // 7111, and the message reports the total number of attachments, not which file is
            // missing.
            if (anexos.Length != 0)
            {
                foreach (var anexo in anexos)
                {
                    if (!File.Exists(anexo))
                    {
                        msgResultado = "NFeEnviaEmailv2: falha ao anexar os arquivos: " + anexos.Length;
                        cStat = 7111;
                        return true;
                    }
                }
            }

            if (string.IsNullOrEmpty(smtpCliente))
            {
                msgResultado = "NFeEnviaEmailv2: o smtp cliente remetente deve ser informado.";
                cStat = 7107;
                return true;
            }

            // Only 0 is rejected; any other int is passed on to Connect.
            if (smtpPorta == 0)
            {
                msgResultado = "NFeEnviaEmailv2: a porta smtp deve ser informada.";
                cStat = 7108;
                return true;
            }

            if (string.IsNullOrEmpty(smtpUsuario))
            {
                msgResultado = "NFeEnviaEmailv2: o usuario do smtp deve ser informado.";
                cStat = 7109;
                return true;
            }

            // A missing password shares code 7109 with a missing user, so only msgResultado tells
            // the two apart.
            if (string.IsNullOrEmpty(smtpSenha))
            {
                msgResultado = "NFeEnviaEmailv2: a senha do smtp deve ser informado.";
                cStat = 7109;
                return true;
            }

            // Only values above 2 are rejected here. The switch in EnviarEmailV2 connects only for
            // 0, 1 or 2.
            if (tipoCriptografia > 2)
            {
                msgResultado = "NFeEnviaEmailv2: tipo de criptografia informada não é válida. Informe 0-sem criptografia, 1-SSL ou 2-STARTTLS. ";
                cStat = 7112;
                return true;
            }

            // cStat goes back to 0 on the passing path, and EnviarEmailV2 then sets it to 7100
            // before sending.
            cStat = 0;
            return false;
        }
    }
}
