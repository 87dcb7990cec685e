/*
 * Tests e-mail sending in the NFe and NFSe wrappers against a one-shot SMTP server on loopback. A
 * success test starts ServidorSmtp, passes its port to the wrapper and calls Esperar, then reads
 * the sender, recipients and DATA text the server captured. The failure tests start no server and
 * check only the returned status and message. EnviarEmail takes the port and numeric options as
 * strings, while EnviarEmailV2 takes them as integers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NFe_DLL.Dll;
using NFSe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class EmailTests
    {
        private readonly string pasta;

        public EmailTests()
        {
            pasta = Ambiente.Pasta();
        }

        [Fact]
        public void NFeEnviarEmailEntregaAoServidorSmtpComAnexoEConfirmacao()
        {
            string anexo = Path.Combine(pasta, "nota.xml");
            File.WriteAllText(anexo, "<NFe/>");
            using (ServidorSmtp servidor = new ServidorSmtp())
            {
                // Two recipients separated by a semicolon and a space must arrive as two RCPT
                // commands, with the copy address as the third.
                bool ok = new NFeDLL().EnviarEmail("nfe@empresa.com.br", "Empresa Teste", "cliente@loja.com.br; compras@loja.com.br",
                    "arquivo@empresa.com.br", "NF-e 123", "Segue a nota.", anexo, "127.0.0.1", servidor.Porta.ToString(), "0",
                    "usuario", "senha", "0", "1", "10000", out int cStat, out string msg);

                Assert.True(ok);
                Assert.Equal(7100, cStat);
                // Blocks until the server task ends, so the captured fields are complete before
                // the asserts read them.
                servidor.Esperar();
                Assert.Equal("nfe@empresa.com.br", servidor.Remetente);
                Assert.Equal(new[] { "cliente@loja.com.br", "compras@loja.com.br", "arquivo@empresa.com.br" }, servidor.Destinatarios);
                Assert.Contains("Subject: NF-e 123", servidor.Dados);
                Assert.Contains("Disposition-Notification-To: nfe@empresa.com.br", servidor.Dados);
                Assert.Matches("filename=\"?nota.xml", servidor.Dados);
            }
        }

        [Fact]
        public void NFeEnviarEmailComSSLInvalidoFalha()
        {
            // Passing 2 where the message expects iSSL to be 0 or 1 must make the call return
            // false.
            bool ok = new NFeDLL().EnviarEmail("nfe@empresa.com.br", "", "cliente@loja.com.br", "", "NF-e", "Nota", "", "127.0.0.1",
                "25", "2", "", "", "0", "0", "", out int cStat, out string msg);

            Assert.False(ok);
            Assert.Equal("NFeEnviaEmail: o parâmetro iSSL deve ser 0 (não) ou 1 (sim).", msg);
        }

        [Fact]
        public void EnviarEmailV2EntregaAoServidorSmtpPelaNFeEPelaNFSe()
        {
            string pdf = Path.Combine(pasta, "danfe.pdf"), xml = Path.Combine(pasta, "nfe.xml");
            File.WriteAllText(pdf, "%PDF-1.4");
            File.WriteAllText(xml, "<NFe/>");
            // Anexos separados por "; ", com espaço depois do separador.
            string anexo = pdf + "; " + xml;
            // The same checks run once through each wrapper, and each pass gets a new server and
            // port.
            foreach (bool nfse in new[] { false, true })
            {
                using (ServidorSmtp servidor = new ServidorSmtp())
                {
                    int cStat;
                    string msg;
                    if (nfse)
                        new NFSeDLL().EnviarEmailV2("nfse@empresa.com.br", "", "tomador@loja.com.br", "", "NFS-e 7", "Segue a nota.",
                            anexo, "127.0.0.1", servidor.Porta, "usuario", "senha", 0, 1, 0, 10000, out cStat, out msg);
                    else
                        new NFeDLL().EnviarEmailV2("nfe@empresa.com.br", "", "tomador@loja.com.br", "", "NF-e 8", "Segue a nota.",
                            anexo, "127.0.0.1", servidor.Porta, "usuario", "senha", 0, 1, 0, 10000, out cStat, out msg);

                    Assert.Equal(7100, cStat);
                    servidor.Esperar();
                    Assert.Equal(nfse ? "nfse@empresa.com.br" : "nfe@empresa.com.br", servidor.Remetente);
                    Assert.Equal(new[] { "tomador@loja.com.br" }, servidor.Destinatarios);
                    Assert.Contains(nfse ? "Subject: NFS-e 7" : "Subject: NF-e 8", servidor.Dados);
                    Assert.Matches("filename=\"?danfe.pdf", servidor.Dados);
                    Assert.Matches("filename=\"?nfe.xml", servidor.Dados);
                }
            }
        }

        [Fact]
        public void EnviarEmailV2SemDestinatarioFalha()
        {
            // A recipient field holding only a separator and spaces must fail like the empty one
            // below, with status 7103.
            new NFeDLL().EnviarEmailV2("nfe@empresa.com.br", "", " ; ", "", "NF-e", "Nota", "", "127.0.0.1", 25, "u", "s", 0, 0, 0, 0,
                out int cStat, out string msg);
            Assert.Equal(7103, cStat);
            Assert.Equal("NFeEnviaEmailv2: o e-mail do destinatário deve ser informado.", msg);

            new NFSeDLL().EnviarEmailV2("nfse@empresa.com.br", "", "", "", "NFS-e", "Nota", "", "127.0.0.1", 25, "u", "s", 0, 0, 0, 0,
                out cStat, out msg);
            Assert.Equal(7103, cStat);
        }

        /// <summary>
        /// Servidor SMTP mínimo em 127.0.0.1 (porta livre): atende uma conexão, guarda o remetente,
        /// os destinatários e os dados recebidos, e para sozinho em até 20 segundos.
        /// </summary>
        private sealed class ServidorSmtp : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS pick a free port; the constructor reads it back after Start.
            /// </summary>
            private readonly TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 0);
            private readonly Task tarefa;
            public readonly int Porta;
            public string Remetente = "";
            public readonly List<string> Destinatarios = new List<string>();
            public string Dados = "";

            public ServidorSmtp()
            {
                // The port is only known once the listener is bound, so Start comes before reading
                // LocalEndpoint.
                ouvinte.Start();
                Porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
                tarefa = Task.Run(Atender);
            }

            public void Esperar()
            {
                // Waits at most 20 seconds and ignores the result, so a timeout shows up as failed
                // asserts on empty fields.
                tarefa.Wait(TimeSpan.FromSeconds(20));
            }

            public void Dispose()
            {
                ouvinte.Stop();
            }

            /// <summary>
            /// Serves one connection: it sends 220, then answers each command line with a fixed
            /// reply until QUIT or the end of the stream.
            /// </summary>
            private void Atender()
            {
                Task<TcpClient> aceite = ouvinte.AcceptTcpClientAsync();
                // If no client connects within 20 seconds, the task ends with every field left at
                // its default.
                if (!aceite.Wait(TimeSpan.FromSeconds(20)))
                    return;
                using (TcpClient cliente = aceite.Result)
                {
                    cliente.ReceiveTimeout = 20000;
                    NetworkStream rede = cliente.GetStream();
                    StreamReader leitor = new StreamReader(rede, Encoding.ASCII);
                    // SMTP lines end in CRLF and the client waits for each reply, so every write
                    // is flushed at once.
                    StreamWriter escritor = new StreamWriter(rede, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    escritor.WriteLine("220 localhost SMTP");
                    string linha;
                    while ((linha = leitor.ReadLine()) != null)
                    {
                        // Commands are matched on an upper-cased copy, while addresses are cut
                        // from the original line to keep their case.
                        string comando = linha.ToUpperInvariant();
                        if (comando.StartsWith("EHLO") || comando.StartsWith("HELO"))
                            escritor.WriteLine("250-localhost\r\n250 AUTH PLAIN");
                        else if (comando.StartsWith("AUTH"))
                        {
                            // Fewer than three words means no credentials came on the AUTH line.
                            // 'AUTH PLAIN' has two words, so an empty 334 challenge is sent and
                            // one more line is read and discarded. Any credentials are accepted.
                            if (comando.Split(' ').Length < 3)
                            {
                                escritor.WriteLine("334 ");
                                leitor.ReadLine();
                            }
                            escritor.WriteLine("235 OK");
                        }
                        else if (comando.StartsWith("MAIL FROM:"))
                        {
                            Remetente = Endereco(linha);
                            escritor.WriteLine("250 OK");
                        }
                        else if (comando.StartsWith("RCPT TO:"))
                        {
                            Destinatarios.Add(Endereco(linha));
                            escritor.WriteLine("250 OK");
                        }
                        else if (comando == "DATA")
                        {
                            escritor.WriteLine("354 Fim com .");
                            StringBuilder dados = new StringBuilder();
                            // The DATA text ends at a line holding only a dot, which is not
                            // stored; header lines such as Subject stay in Dados.
                            while ((linha = leitor.ReadLine()) != null && linha != ".")
                                dados.AppendLine(linha);
                            Dados = dados.ToString();
                            escritor.WriteLine("250 OK");
                        }
                        else if (comando == "QUIT")
                        {
                            escritor.WriteLine("221 Tchau");
                            return;
                        }
                        else
                            escritor.WriteLine("250 OK");
                    }
                }
            }

            private static string Endereco(string linha)
            {
                // Cuts the text between the first '<' and the first '>': for 'MAIL FROM:<a@b>',
                // ini is 11 and the length is 14 - 11 = 3.
                int ini = linha.IndexOf('<') + 1;
                return linha.Substring(ini, linha.IndexOf('>') - ini);
            }
        }
    }
}
