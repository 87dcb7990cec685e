using System;

namespace Garlerex.Util
{
    /// <summary>
    /// Métodos para tratamentos das datas em várias situações
    /// </summary>
    internal class TrataDatas
    {
        public static string DataYyyMmDd(string dataOrigem)
        {
            DateTime data = Convert.ToDateTime(dataOrigem);

            // "yyy" prints at least three year digits, so four-digit years print in full.
            return string.Format("{0:yyy-MM-dd}", data);
        }

    }
}
