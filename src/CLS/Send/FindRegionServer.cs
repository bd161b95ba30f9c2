/*
 * Returns the character at index 8 of an organization code as a string; codes shorter than nine
 * characters throw.
 */
using System;

namespace ERespondent.CLS.Send
{
    public static class FindRegionServer
    {
        public static string ChangeServer(string codeOrganization)
        {
            //Далее определяем регион
            return Convert.ToString(codeOrganization[8]);
        }
    }
}
