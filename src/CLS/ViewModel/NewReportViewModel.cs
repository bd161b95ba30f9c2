/*
 * Carries Okpo and NameOrganization as plain settable strings, with no checks.
 */
namespace ERespondent.CLS.ViewModel
{
    public class NewReportViewModel
    {
        public string Okpo { get; set; }
        public string NameOrganization { get; set; }
    }
}
