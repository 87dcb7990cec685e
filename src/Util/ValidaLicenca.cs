/*
 * Decides whether a library license is valid for a product and environment, keeping each license's
 * expiry date in the current user's Windows registry. ValidarLicenca accepts homologation at once
 * and, unless consultaWS is set, any call before a fixed cutoff date. Otherwise
 * ConsultarValidadeLicenca first asks LerRegistroWindows for a stored date and calls the licensing
 * web service only when none is found. A later expiry from the service is written back through
 * AddLicencaNoRegWindows, so later calls find it in the registry. Failures return false with cStat
 * -99 and a message in msgRetLiteral; success sets cStat to 0.
 */
using Microsoft.Win32;
using System;

namespace Garlerex.Util
{
    internal class ValidaLicenca
    {
        /// <summary>
        /// Marker appended to both the name and the data of each registry entry before Base64
        /// encoding; LerRegistroWindows splits a decoded name into document and key only when it
        /// contains this marker, and strips it before splitting or parsing.
        /// </summary>
        private const string hashRegistroWindows = "*Aj#82";

        /// <summary>
        /// The numeric value is sent to the web service and the name is used as the registry
        /// subkey; members after NFSeLibrary continue from 5 (Transmissao 5, NFSe 6, ACBr2 7,
        /// NFeProc 8).
        /// </summary>
        public enum Produto { CTeLibrary = 1, NFeLibrary = 3, NFSeLibrary = 4, Transmissao, NFSe, ACBr2, NFeProc };

        public enum Ambiente { Producao = 1, Homologacao = 2 };

        public static bool ValidarLicenca(string licenca, Ambiente tipoAmbiente, Produto libraryOrigem, out string msgRetLiteral, out int cStat, bool consultaWS = false, string cnpjCpf = "")
        {
            // Forwards the enum as its int value, so Homologacao arrives as 2.
            return ValidarLicenca(licenca, (int)tipoAmbiente, libraryOrigem, out msgRetLiteral, out cStat, consultaWS, cnpjCpf);
        }

        /// <summary>
        /// A tipoAmbiente of 2 returns true with an empty message and cStat 0 before licenca is
        /// read.
        /// </summary>
        public static bool ValidarLicenca(string licenca, int tipoAmbiente, Produto libraryOrigem, out string msgRetLiteral, out int cStat, bool consultaWS = false, string cnpjCpf = "")
        {
            msgRetLiteral = "";
            cStat = 0;
            // tipo Homologação não precisa de licença.
            if (tipoAmbiente == 2)
                return true;

            // Spaces are removed so that a key typed with spaces matches both the registry entry
            // and the service.
            licenca = licenca.Replace(" ", "");

            DateTime dataLimiteLicencaNulaV7 = DateTime.Parse("15/10/2023");

            // Before the cutoff date, a call without consultaWS succeeds with no registry or
            // network lookup.
            if (consultaWS == false && DateTime.Now < dataLimiteLicencaNulaV7)
                return true;

            return ConsultarValidadeLicenca(cnpjCpf, libraryOrigem, licenca, out msgRetLiteral, out cStat);
        }

        // Windows Only.
        private static bool ConsultarValidadeLicenca(string cnpjCpf, Produto libraryOrigem, string codLicenca, out string msgRetLiteral, out int cStat)
        {
            // DateTime.MinValue means no stored entry was found; a stored date skips the service
            // and is not compared with today.
            DateTime validade = LerRegistroWindows(libraryOrigem, codLicenca, cnpjCpf);
            if (validade == DateTime.MinValue)
            {
                string validadeRetorno = "";
                br.com.garlerex.Licenca.ControleLicencasWS webService = new br.com.garlerex.Licenca.ControleLicencasWS();

                try
                {
                    // The service returns the expiry as text; an empty reply means the key is not
                    // valid for that document.
                    validadeRetorno = webService.GetValidadeLicencaLibraries(codLicenca, cnpjCpf, (int)libraryOrigem);
                }
                catch (Exception)
                {
                    msgRetLiteral = "Erro ao consultar a licença.\nNão foi possível acessar o servidor. Possíveis causas são:\n" +
                        "-Problema na conexão com a internet.\n" +
                        "-Serviço indisponível no momento.\n" +
                        "-Configuração do proxy.\n" +
                        "-Antivírus.";
                    cStat = -99;
                    return false;
                }

                if (string.IsNullOrEmpty(validadeRetorno))
                {
                    // Used only for the message: 14 digits get the CNPJ mask, e.g. 12345678000190
                    // becomes 12.345.678/0001-90, and 11 digits get the CPF mask; Convert.ToUInt64
                    // throws if the text is not all digits.
                    if (cnpjCpf.Length == 14)
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"00\.000\.000\/0000\-00");
                    if (cnpjCpf.Length == 11)
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"000\.000\.000\-00");

                    msgRetLiteral = "falha na validação da chave.\nDetalhe: A chave informada (" + codLicenca + ") está expirada ou não é válida para o CNPJ/CPF informado (" + cnpjCpf + "). Contate o suporte@fornecedor.example informando esta mensagem de erro completa.";
                    cStat = -99;
                    return false;
                }
                else
                    validade = DateTime.Parse(validadeRetorno);

                // An expired date fails here; a date equal to today passes but is not written to
                // the registry, since only later dates are.
                if (validade == DateTime.MinValue || validade < DateTime.Now.Date)
                {
                    if (cnpjCpf.Length == 14)
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"00\.000\.000\/0000\-00");
                    if (cnpjCpf.Length == 11)
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"000\.000\.000\-00");

                    msgRetLiteral = "falha na validação da chave.\nDetalhe: A chave informada (" + codLicenca + ") está expirada ou não é válida para o CNPJ/CPF informado (" + cnpjCpf + "). Contate o suporte@fornecedor.example informando esta mensagem de erro completa.";
                    cStat = -99;

                    return false;
                }

                if (validade > DateTime.Now.Date)
                {
                    // Caps the stored expiry at three months from now, e.g. a service date one
                    // year ahead is stored as today plus three months, with the current time of
                    // day.
                    if (DateTime.Now.AddMonths(3) < validade)
                        validade = DateTime.Now.AddMonths(3);
                    // cnpjCpf is still unformatted here, because the masking above runs only on
                    // failure paths.
                    AddLicencaNoRegWindows(cnpjCpf, libraryOrigem, validade, codLicenca);
                }
            }

            msgRetLiteral = libraryOrigem + ": Licença válida.";
            cStat = 0;
            return true;
        }

        private static DateTime LerRegistroWindows(Produto libraryOrigem, string codLicenca, string cnpjCpf)  // Windows Only.
        {
            // Opens HKCU\Software\Garlerex\<product> read-only; if any level is missing, key
            // becomes null and the method returns MinValue.
            RegistryKey key = Registry.CurrentUser;
            string validadeRetorno = "";
            string[] chaveSplit = null;

            try
            {
                key = key.OpenSubKey("Software");
                if (key != null)
                    key = key.OpenSubKey("Garlerex");
                if (key != null)
                    key = key.OpenSubKey(libraryOrigem.ToString());
            }
            catch (Exception)
            {
            }

            if (key != null)
            {
                bool antigaChave;
                string chave;

                // Scans the value names of every subkey under the product key, not only the
                // Licenca subkey that AddLicencaNoRegWindows writes to.
                foreach (string item in key.GetSubKeyNames())
                {
                    RegistryKey item2 = key.OpenSubKey(item);
                    try
                    {
                        foreach (string chaveValor in item2.GetValueNames())
                        {
                            try
                            {
                                // Decodes with Encoding.Default, the same encoding used when
                                // writing, so names round-trip on the same machine.
                                chave = System.Text.Encoding.Default.GetString(Convert.FromBase64String(chaveValor));

                                // Tratar hash de antiga chave para chave nova.

                                antigaChave = chave.Contains(hashRegistroWindows);

                                if (antigaChave)
                                {
                                    chave = chave.Replace(hashRegistroWindows, "");
                                    chaveSplit = chave.Split('|');
                                }
                                // fim do tratamento de antiga chave.

                                if (chaveSplit[0] == cnpjCpf && chaveSplit[1] == codLicenca)
                                {
                                    // The value holds the expiry written with validade.ToString()
                                    // plus the marker and is parsed with the current culture; any
                                    // exception, including a bad Base64 string or a name left
                                    // unsplit, is swallowed and the scan moves to the next value.
                                    validadeRetorno = System.Text.Encoding.Default.GetString(Convert.FromBase64String(item2.GetValue(chaveValor).ToString()));

                                    // Tratar hash a antiga chave para chave nova
                                    if (antigaChave)
                                        antigaChave = validadeRetorno.Contains(hashRegistroWindows);

                                    if (antigaChave)
                                        validadeRetorno = validadeRetorno.Replace(hashRegistroWindows, "");
                                    // fim do tratamento de antiga chave

                                    return DateTime.Parse(validadeRetorno);
                                }

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    finally
                    {
                        if (item2 != null) item2.Dispose();
                    }
                }
                // Reached only when no entry matched both document and key.
                key.Close();
                return DateTime.MinValue;
            }

            return DateTime.MinValue;
        }

        private static void AddLicencaNoRegWindows(string cnpjCpf, Produto libraryOrigem, DateTime validade, string codLicenca)  // Windows Only.
        {
            // Naming each entry after the document and the key lets several licenses coexist under
            // one product, and writing the same pair again overwrites its date.
            string chaveEncoded = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(cnpjCpf + "|" + codLicenca + hashRegistroWindows));
            string validadeEncoded = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(validade.ToString() + hashRegistroWindows));
            RegistryKey key = Registry.CurrentUser;

            try
            {
                // Opens Software with write access and creates each missing level; exceptions
                // raised along the way are swallowed.
                key = key.OpenSubKey("Software", true);
                key = key.CreateSubKey("Garlerex");
                key = key.CreateSubKey(libraryOrigem.ToString());
                key = key.CreateSubKey("Licenca");
                key.SetValue(chaveEncoded, validadeEncoded);
            }
            catch (Exception)
            {
            }
            key.Close();
        }
    }
}
