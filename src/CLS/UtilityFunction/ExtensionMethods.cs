/*
 * Provides extension methods that rewrite a numeric string to the current culture's decimal
 * separator and turn a Ticket's nullable FinalResultAsBoolean into a flag or a user message.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Forms;

using ERespondent.Entity;

namespace ERespondent.CLS.UtilityFunction
{
    public static class ExtensionMethods
    {
        static readonly CultureInfo Culture = CultureInfo.CurrentCulture;
        /// <summary>
        /// The separator is read once when the type is initialised, so later culture changes are
        /// not picked up.
        /// </summary>
        readonly static string SEPARATOR_CULTURE = Culture.NumberFormat.NumberDecimalSeparator;

        public static string ReplaceSeparator(this String value)
        {
            // Both patterns are unanchored and the separator is optional, so any two adjacent
            // digits match. With a comma culture, "1.5" becomes "1,5", "12" matches but stays
            // unchanged, and ".5" does not match and stays as it is.
            Regex regPoint = new Regex(@"\d+\.?\d+");
            Regex regComma = new Regex(@"\d+\,?\d+");

            Regex selectedRegex;
            string replacingSymbol;

            // Every culture whose separator is not a comma gets commas replaced, not only cultures
            // that use a point.
            if (SEPARATOR_CULTURE.Equals(","))
            {
                selectedRegex = regPoint;
                replacingSymbol = ".";
            }
            else
            {
                selectedRegex = regComma;
                replacingSymbol = ",";
            }
            if (selectedRegex.IsMatch(value))
            {
                // Every occurrence of the foreign separator is replaced, not just the one that
                // matched.
                value = value.Replace(replacingSymbol, SEPARATOR_CULTURE);
            }

            return value;
        }

        public static bool FinalResultAccepted(this Ticket ticket)
        {
            // A null result counts as not accepted.
            if (ticket.FinalResultAsBoolean.HasValue && ticket.FinalResultAsBoolean == true) return true;
            return false;
        }

        public static string FinalResultString(this Ticket ticket)
        {
            if (ticket.FinalResultAsBoolean.HasValue && ticket.FinalResultAsBoolean == true)
                return "Отчет принят на рассмотрение. Результат окончательного приема отчета уточняйте в региональном управлении.";
            return "Отчет не принят в обработку";
        }
    }
}
