using System.Text.RegularExpressions;

namespace Garlerex.Util
{
    /// <summary>
    /// Métodos de tratamento para dados antes de serem enviados para o XML
    /// </summary>
    internal static class TrataDados
    {
        #region Métodos auxiliares proprietários

        /// <summary>
        /// Retira todos os caracteres que não sejam números de uma string
        /// </summary>
        /// <param name="dados">Dado original</param>
        /// <returns></returns>
        public static string RetornaApenasNumeros(this string dados)
        {
            // Every character that is not a decimal digit is removed, so "12.345.678/0001-90"
            // becomes "12345678000190". A null input throws from Regex.Replace.
            Regex regra = new Regex("[^\\d]");
            return regra.Replace(dados, "");
        }

        /// <summary>
        /// Trata dados que entram quando se trata de CNPJ e CPF
        /// </summary>
        /// <param name="dados">Documento que sejra tratado</param>
        /// <returns></returns>
        public static string TratarCNPJCPF(this string dados)
        {
            bool doctoTratado = false;

            // The digit count after stripping picks the check: 14 digits go to the CNPJ check, 11
            // to the CPF check, and any other length returns an empty string.
            if (TrataDados.RetornaApenasNumeros(dados).Length == 14)
            {
                doctoTratado = TrataDados.ValidarCNPJ(dados);
            }
            else if (TrataDados.RetornaApenasNumeros(dados).Length == 11)
            {
                doctoTratado = TrataDados.ValidarCPF(dados);
            }

            if (doctoTratado)
            {
                // The caller gets digits only. An invalid document comes back as an empty string,
                // never as the original text.
                return TrataDados.RetornaApenasNumeros(dados);
            }
            else
            {
                return "";
            }

        }

        // Validação do CNPJ
        public static bool ValidarCNPJ(string CNPJ)
        {
            string vrCNPJ = RetornaApenasNumeros(CNPJ);
            int i;
            // The first check digit uses the weights from index 1 (12 weights over digits 0-11).
            // The second uses all 13 weights from index 0 (over digits 0-12).
            string pesos = "6543298765432";

            int[] rCNPJ = new int[14];
            int[] soma = new int[2];

            soma[0] = 0;
            soma[1] = 0;

            int[] resultado = new int[2];
            resultado[0] = 0;
            resultado[1] = 0;

            bool[] CNPJOk = new bool[2];
            CNPJOk[0] = false;
            CNPJOk[1] = false;

            try
            {
                // testa se todos os números do CNPJ são iguais
                if (vrCNPJ == new string(vrCNPJ[0], vrCNPJ.Length))
                    return false;

                // Fewer than 14 digits, or empty input, throws inside the try, and the catch turns
                // that into false.
                for (i = 0; i < 14; i++)
                {
                    rCNPJ[i] = int.Parse(vrCNPJ.Substring(i, 1));
                    if (i <= 11) soma[0] += (rCNPJ[i] * int.Parse(pesos.Substring(i + 1, 1)));
                    if (i <= 12) soma[1] += (rCNPJ[i] * int.Parse(pesos.Substring(i, 1)));
                }

                for (i = 0; i < 2; i++)
                {
                    // A remainder of 0 or 1 requires a check digit of 0. Any other remainder
                    // requires 11 minus the remainder, so a remainder of 3 needs an 8.
                    resultado[i] = (soma[i] % 11);
                    if ((resultado[i] == 0) || (resultado[i] == 1))
                        CNPJOk[i] = (rCNPJ[12 + i] == 0);
                    else
                        CNPJOk[i] = (rCNPJ[12 + i] == (11 - resultado[i]));
                }
                return (CNPJOk[0] && CNPJOk[1]);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Método para validar o CPF
        /// </summary>
        /// <param name="CPF"></param>
        /// <returns></returns>
        public static bool ValidarCPF(string CPF)
        {
            // formata o CPF, retirando os '.' e o '-'
            CPF = RetornaApenasNumeros(CPF);

            // testa o comprimento do CPF
            if (CPF.Length != 11)
                return false;

            // testa se todos os números do CPF são iguais
            bool igual = true;
            for (int i = 1; i < CPF.Length && igual; i++)
                if (CPF[i] != CPF[0])
                    igual = false;
            // A string of one repeated digit passes the modulus check, so it is rejected before
            // it, together with this one specific sequence.
            if (igual || CPF == "12345678909")
                return false;

            int[] numeros = new int[11];

            // Passa os números para um array de int
            for (int i = 0; i < 11; i++)
                numeros[i] = int.Parse(CPF[i].ToString());

            int soma = 0;
            // Efetua o cálculo do 1º dígito para verificação
            for (int i = 0; i < 9; i++)
                soma += (10 - i) * numeros[i];

            int resultado = soma % 11;

            if (resultado == 1 || resultado == 0)
            {
                if (numeros[9] != 0)
                    return false;
            }
            else if (numeros[9] != 11 - resultado)
                return false;

            // Efetua o cálculo do 2º dígito para verificação
            soma = 0;
            // The second check digit weighs ten digits, including the first check digit, from 11
            // down to 2.
            for (int i = 0; i < 10; i++)
                soma += (11 - i) * numeros[i];

            resultado = soma % 11;

            if (resultado == 1 || resultado == 0)
            {
                if (numeros[10] != 0)
                    return false;
            }
            else
                if (numeros[10] != 11 - resultado)
                return false;

            return true;
        }
        #endregion
    }
}
