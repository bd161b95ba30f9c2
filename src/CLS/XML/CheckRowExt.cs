using ERespondent.Entity;

namespace ERespondent.CLS.XML
{
    /// <summary>
    /// Sorts a section row into ordinary, code or total.
    /// </summary>
    static class CheckRowExt
    {
        /// <summary>
        /// Проверка типа строки. 1 - обычная строка, 2 - кодовая строка, 3 - суммарная строка
        /// </summary>
        /// <param name="strData"></param>
        /// <returns></returns>
        public static int CheckRowType(this Section1_TER strData)
        {
            // PRZ3 is checked first, so a row flagged as both code and total counts as a total row
            // (3).
            return strData.PRZ3 == 1 ? 3 : strData.PRZ2 == 1 ? 2 : 1;
        }

        public static int CheckRowType(this Section2_MVT strData)
        {
            return strData.PRZ3 == 1 ? 3 : strData.PRZ2 == 1 ? 2 : 1;
        }
    }
}
