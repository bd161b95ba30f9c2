// Stand-in for the region's receiving centre, a server that cannot be had here: a WCF host on
// 127.0.0.1 that checks the report's XML signature, reads the report's description and compares
// it with the message, and answers a receipt that says what it found.
using System;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using ERespondent.Service;

namespace ReceivingCenter
{
    public class Program
    {
        /// <summary>Usage: ReceivingCenter.exe [base address], by default http://127.0.0.1:8733/.</summary>
        public static void Main(string[] args)
        {
            var host = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8733/");
            Console.WriteLine("Receiving centre listening on " + host.BaseAddresses[0] + "Region<N>/ServiceReceive");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>One endpoint for each region digit, Region0 to Region9.</summary>
        public static ServiceHost Start(string baseAddress)
        {
            var host = new ServiceHost(typeof(Center), new Uri(baseAddress));
            for (int region = 0; region <= 9; region++)
            {
                host.AddServiceEndpoint(typeof(IServiceReceive), new BasicHttpBinding { MaxReceivedMessageSize = 16 * 1024 * 1024 },
                                        "Region" + region + "/ServiceReceive");
            }
            host.Open();
            return host;
        }
    }

    public class Center : IServiceReceive
    {
        public Ticket Send(Message message)
        {
            string problem = Check(message);
            return new Ticket
            {
                IdReport = message.IdReport,
                IdVersion = message.IdVersion,
                ReceiveDate = DateTime.Now,
                IndexForm = message.IndexForm,
                Code = message.Code,
                Year = message.Year,
                Quarter = message.Quarter,
                Phase = message.Phase,
                FinalResultAsBoolean = problem == null,
                FinalResult = problem == null ? "Принят" : "Не принят",
                Detalization = problem ?? "Подпись верна; код, год, квартал и этап отчета совпадают с сообщением."
            };
        }

        private static string Check(Message message)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                document.LoadXml(message.XmlData ?? "");
            }
            catch (XmlException)
            {
                return "Отчет не является XML-документом.";
            }
            var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1) return "Отчет не подписан.";
            var signed = new SignedXml(document);
            signed.LoadXml((XmlElement)signatures[0]);
            if (!signed.CheckSignature()) return "Подпись отчета недействительна.";

            var description = document.SelectSingleNode("/REROPT_ROOT/REPORT/DESCRIPTION_REPORT") as XmlElement;
            if (description == null) return "В отчете нет описания (DESCRIPTION_REPORT).";
            return Compare("Код организации", description.GetAttribute("CODE"), message.Code)
                ?? Compare("Год", description.GetAttribute("YEAR"), message.Year.ToString())
                ?? Compare("Квартал", description.GetAttribute("QUARTER"), message.Quarter.ToString())
                ?? Compare("Этап", description.GetAttribute("PHASE"), message.Phase.ToString());
        }

        /// <summary>Values are compared as numbers, so the report's zero-padded code matches.</summary>
        private static string Compare(string name, string inReport, string inMessage)
        {
            long a, b;
            if (long.TryParse(inReport, out a) && long.TryParse(inMessage, out b) && a == b) return null;
            return string.Format("{0} в отчете ({1}) не совпадает с сообщением ({2}).", name, inReport, inMessage);
        }
    }
}
