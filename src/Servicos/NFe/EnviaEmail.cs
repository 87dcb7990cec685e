using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Envia Emails
    /// </summary>
    internal class EnviaEmail
    {
        /// <summary>
        /// Envia Emails
        /// </summary>
        /// <param name="emailRemetente">E-mail do Remetente</param>
        /// <param name="nomeRemetente">Nome do Remetente</param>
        /// <param name="emailsDestinatarios">E-mails dos Destinatários</param>
        /// <param name="emailBCCs">E-mails em cópia oculta</param>
        /// <param name="assunto">Assunto o E-mail</param>
        /// <param name="mensagem">Mensagem do E-mail</param>
        /// <param name="anexos">Arquivos anexos</param>
        /// <param name="SMTP">SMTP</param>
        /// <param name="portaSMTP">Porta do SMTP</param>
        /// <param name="SSL">(1-Sim / 0-Não)</param>
        /// <param name="SMTPUsuario">SMTP usuário</param>
        /// <param name="SMTPSenha">SMTP senha</param>
        /// <param name="HTML">(1-Sim / 0-Não)</param>
        /// <param name="confirmacao">(1-Solicitar / 0-Não Solicitar)</param>
        /// <param name="timeOut">tempo de espera do envio</param>
        /// <param name="cStat">Código de Status SEFAZ</param>
        /// <param name="msgResultado">Mensagem de Retorno</param>
        /// <returns>TRUE -> Não houve erros</returns>
        internal bool EnviarEmail(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto, string mensagem, string anexos, string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha, string HTML, string confirmacao, string timeOut, out int cStat, out string msgResultado)
        {
            // Every string parameter is trimmed first, so a null argument throws
            // NullReferenceException here, before validation runs.
            emailRemetente = emailRemetente.Trim();
            nomeRemetente = nomeRemetente.Trim();
            emailsDestinatarios = emailsDestinatarios.Trim();
            emailBCCs = emailBCCs.Trim();
            assunto = assunto.Trim();
            mensagem = mensagem.Trim();
            anexos = anexos.Trim();
            SMTP = SMTP.Trim();
            portaSMTP = portaSMTP.Trim();
            SSL = SSL.Trim();
            SMTPUsuario = SMTPUsuario.Trim();
            SMTPSenha = SMTPSenha.Trim();
            HTML = HTML.Trim();
            confirmacao = confirmacao.Trim();
            timeOut = timeOut.Trim();
            // A zero or empty timeout becomes "180000". Any other text is passed through
            // unchecked.
            if (timeOut == "0" || string.IsNullOrEmpty(timeOut)) timeOut = "180000";

            cStat = 0;
            msgResultado = "";

            // On a validation failure the method returns false with cStat 0 and the message set.
            if (ValidarEnviarEmail(ref msgResultado, SSL, HTML, confirmacao)) return false;
            // True only means the call was made. The actual outcome is in cStat and msgResultado.
            cStat = nfe.EnvEmail2(emailRemetente, nomeRemetente, emailsDestinatarios, emailBCCs, assunto, mensagem, anexos, SMTP, portaSMTP, SSL, SMTPUsuario, SMTPSenha, HTML, confirmacao, ref msgResultado, timeOut);
            return true;
        }

        /// <summary>
        /// Realiza todas as validações antes de realizar qualquer tratamento interno
        /// </summary>
        /// <param name="msgResultado">Variável de retorno</param>
        /// <param name="SSL">(1-Sim / 0-Não)</param>
        /// <param name="HTML">(1-Sim / 0-Não)</param>
        /// <param name="confirmacao">(1-Solicitar / 0-Não Solicitar)</param>
        /// <returns>TRUE = Ocorreu um erro nas validações</returns>
        private bool ValidarEnviarEmail(ref string msgResultado, string SSL, string HTML, string confirmacao)
        {
            // Values are compared as exact strings after trimming, so "01" or "true" are rejected.
            if (!SSL.Equals("0") && !SSL.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro iSSL deve ser 0 (não) ou 1 (sim).";
                return true;
            }

            if (!HTML.Equals("0") && !HTML.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro bHTML não foi informado ou é inválido.";
                return true;
            }

            if (!confirmacao.Equals("0") && !confirmacao.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro bConfirmacaoLeitura não foi informado ou é inválido.";
                return true;
            }

            return false;
        }

        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
    }
}
