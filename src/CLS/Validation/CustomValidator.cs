/*
 * Static field checks that each return true or false and set an error text through the out
 * parameter. The text is null whenever the check passes.
 */
using System;

namespace ERespondent.CLS.Validation
{
    public static class CustomValidator
    {
        public static bool ValidateDate(string dateForCheck, Int16? yearIntroduction, out string errorText, bool onlyThisYear = false)
        {
            // An empty date is acceptable; only a non-empty date is parsed.
            if (string.IsNullOrEmpty(dateForCheck))
            {
                errorText = null;
                return true;
            }
            DateTime date;
            // TryParse uses the current culture, so the accepted date formats follow the machine
            // settings.
            if (DateTime.TryParse(dateForCheck, out date))
            {
                if (onlyThisYear)
                {
                    // Comparing with a null yearIntroduction yields true here, so every date fails
                    // in this mode.
                    if (date.Year != yearIntroduction)
                    {
                        errorText = @"Некорректная дата. Проверьте год внедрения.";
                        return false;
                    }
                }
                else
                {
                    // Example: with yearIntroduction 2021, 2019 passes and 2018 fails; with a null
                    // year the comparison is false and every date passes.
                    if (date.Year < yearIntroduction - 2)
                    {
                        errorText = @"Некорректная дата. Проверьте год внедрения.";
                        return false;
                    }
                }

                errorText = null;
                return true;
            }

            errorText = @"Некорректная дата.";
            return false;
        }

        public static bool ValidateNumberEvent(string eventsForCheck, out string errorText)
        {
            errorText = null;
            // A null or empty string is always accepted.
            if (!string.IsNullOrEmpty(eventsForCheck))
            {
                if (eventsForCheck.Length > 19)
                {
                    errorText = @"Допускается вводить не больше 20 символов.";
                    return false;
                }
            }
            return true;
        }

        public static bool ValidateNonNegative(decimal number, out string errorText)
        {
            errorText = null;
            // Zero passes both this check and ValidateNonPositive.
            if (number < 0)
            {
                errorText = "Введите положительное число.";
                return false;
            }
            return true;
        }

        public static bool ValidateNonPositive(decimal number, out string errorText)
        {
            errorText = null;
            if (number > 0)
            {
                errorText = "Введите отрицательное число.";
                return false;
            }
            return true;
        }
    }
}
