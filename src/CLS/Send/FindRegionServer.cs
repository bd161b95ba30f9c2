using System;

namespace ERespondent.CLS.Send
{
    public static class FindRegionServer
    {
        /// <summary>
        /// The region is the ninth character of the organisation code, so a code shorter than 9
        /// characters throws IndexOutOfRangeException.
        /// </summary>
        public static string ChangeServer(string codeOrganization)
        {
            char[] codeOkpo = codeOrganization.ToCharArray();
            //Далее определяем регион
            string region = Convert.ToString(codeOkpo[8]);
            return region;
        }
    }
}
