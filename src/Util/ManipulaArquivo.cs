/*
 * Writes and reads text files. Both methods report filesystem exceptions through a message string
 * instead of throwing them. gravarArquivo refuses a path that names an existing directory, creates
 * or overwrites the file, and returns true with a success message. LerArquivo returns the file
 * text and appends any exception message to the caller's existing text, separated by "|".
 */
using System;
using System.IO;

namespace Util
{
    class ManipulaArquivo
    {
        /// <summary>
        /// msgRetorno is assigned on every path: one of the exception messages, the invalid-path
        /// text, or the success text.
        /// </summary>
        public static bool gravarArquivo(out string msgRetorno, string texto, string path)
        {
            // An existing directory is rejected, since CreateText cannot write to it.
            // Directory.Exists(null) is false, so a null path reaches CreateText and ends in the
            // ArgumentNullException branch.
            if (!Directory.Exists(path))
            {
                // Derived exception types are caught before their bases: ArgumentNullException
                // before ArgumentException, and PathTooLong and DirectoryNotFound before
                // IOException. C# rejects a base catch placed ahead of a derived one.
                try
                {
                    // CreateText truncates an existing file, so a previous version is replaced
                    // rather than appended to.
                    using (StreamWriter outputFile = File.CreateText(path))
                    {
                        outputFile.Write(texto);
                    }
                }
                catch (UnauthorizedAccessException e1)
                {
                    msgRetorno = e1.Message;
                    return false;
                }
                catch (ArgumentNullException e2)
                {
                    msgRetorno = e2.Message;
                    return false;
                }
                catch (ArgumentException)
                {
                    // An empty path such as "" lands here, producing "O caminho do arquivo  é
                    // inválida.".
                    msgRetorno = "O caminho do arquivo " + path + " é inválida.";
                    return false;
                }
                catch (PathTooLongException e3)
                {
                    msgRetorno = e3.Message;
                    return false;
                }
                catch (DirectoryNotFoundException e4)
                {
                    msgRetorno = e4.Message;
                    return false;
                }
                catch (NotSupportedException e5)
                {
                    msgRetorno = e5.Message;
                    return false;
                }
                catch (IOException e6)
                {
                    msgRetorno = e6.Message;
                    return false;
                }
            }
            else
            {
                msgRetorno = "Caminho informado não é válido (" + path + ").";
                return false;
            }

            msgRetorno = "Arquivo salvo com sucesso em " + path + ".";
            return true;
        }

        /// <summary>
        /// msgRetorno is ref so that errors accumulate. If msgRetorno is "erro A" and the file is
        /// missing, it becomes "erro A|" followed by the FileNotFoundException text.
        /// </summary>
        public static bool LerArquivo(ref string msgRetorno, string pathNomeArquivo, out string conteudoArquivo)
        {
            bool retorno = true;
            // Set before the read so the out value is "" whenever an exception is caught.
            conteudoArquivo = "";
            try
            {
                conteudoArquivo = File.ReadAllText(pathNomeArquivo);
            }
            catch (DirectoryNotFoundException e1)
            {
                // The separator is added only when text already exists, so an empty msgRetorno
                // gets no leading "|".
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += e1.Message;
                retorno = false;
            }
            catch (FileNotFoundException e2)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += e2.Message;
                retorno = false;
            }
            catch (ArgumentException e3)
            {
                // ArgumentException also covers ArgumentNullException, so a null path ends here.
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += e3.Message;
                retorno = false;
            }
            catch (PathTooLongException e4)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += e4.Message;
                retorno = false;
            }
            catch (UnauthorizedAccessException e5)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += e5.Message;
                retorno = false;
            }
            catch (IOException e6)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += e6.Message;
                retorno = false;
            }

	    return retorno;
        }
    }
}
