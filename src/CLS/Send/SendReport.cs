/*
 * Sends one report version to a WCF receiving service on a background thread and records the
 * returned receipt on that version. Send copies the version's identity into a Service.Message and
 * builds the report XML through XmlCompile. It then starts a BackgroundWorker whose DoWork calls
 * SendMessage. SendMessage signs the XML through AvCryptMail, calls the service, and turns each
 * exception into a negative Service.Ticket after showing a message box. The completion handler
 * copies the ticket into the version's first Entity.Ticket or into a new one, sets Agree on
 * acceptance, and raises CompileTicket. The fields _version, _message and _avCrypt are set by Send
 * and read on the worker thread, so Ticket is only meaningful after CompileTicket fires.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml.Linq;

using ERespondent.CLS.XML;
using ERespondent.Entity;
using ERespondent.Service;
using Version = ERespondent.Entity.Version;
using Cryptos;
using ERespondent.CLS.UtilityFunction;

namespace ERespondent.CLS.Send
{
    /// <summary>
    /// The class passes itself as the EventArgs of CompileTicket, so a handler can cast the args
    /// back to SendReport and read Ticket.
    /// </summary>
    internal class SendReport : EventArgs
    {
        /// <summary>
        /// Fixed at construction; each SendMessage call builds its client against this address.
        /// </summary>
        private EndpointAddress endPoint;
        private Version _version;
        private Service.Message _message;
        private Service.Ticket _ticket;
        private AvCryptMail _avCrypt;

        /// <summary>
        /// Raised from the RunWorkerCompleted handler only after the receipt has been stored on the
        /// version; it is not raised if that processing throws.
        /// </summary>
        public event EventHandler CompileTicket;


        /// <summary>
        /// Stays null until a send has completed.
        /// </summary>
        public Service.Ticket Ticket
        {
            get
            {
                return _ticket;
            }
        }

        protected virtual void OnCompileTicket(EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler handler = CompileTicket;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private BackgroundWorker _backgroundWorkerSend = new BackgroundWorker();

        public SendReport(Uri uriReceivingCenter)
        {
            this.endPoint = new EndpointAddress(uriReceivingCenter);
        }

        public void Send(Version version, AvCryptMail avCrypt)
        {
            _version = version;
            _message = new Service.Message();
            _message.IdVersion = version.VersionId;
            _message.Code = version.Report.KodOrganization.ToString();
            _message.Year = Convert.ToInt32(version.Report.Year);
            _message.Quarter = Convert.ToInt32(version.Report.Quarter);
            _message.Phase = Convert.ToInt32(version.Report.Period);
            // IndexForm and the message Version are constants for every send, not taken from the
            // report.
            _message.IndexForm = 1;
            _message.Version = new System.Version(2, 0, 1, 1);
            // This holds the unsigned XML at first; SendMessage replaces it with the signed form
            // just before the call.
            _message.XmlData = BuildReport(version);
            _avCrypt = avCrypt;
            InitializeBackgroundWorker();
            // The instance itself is the worker argument, and DoWork casts it back to reach
            // SendMessage.
            _backgroundWorkerSend.RunWorkerAsync(this);
        }

        private string BuildReport(Version version)
        {
            XmlCompile compileXML = new XmlCompile(version);
            XElement xmlVersion = compileXML.MakeGraph();

            return xmlVersion.ToString();
        }

        private Service.Ticket SendMessage()
        {
            // The binding comes from the "wsBind_IServiceReceive" endpoint configuration, while
            // the address is taken from the constructor. This call sits outside the try, so a
            // failure here leaves DoWork with an exception instead of a ticket.
            ServiceReceiveClient client = new ServiceReceiveClient("wsBind_IServiceReceive", endPoint);
            Service.Ticket ticket = null;

            try
            {
                // Sign must happen between Login and Logout. If Sign throws, the Logout in the
                // finally block still runs.
                _avCrypt.Login();
                _message.XmlData = _avCrypt.Sign(_message.XmlData);
                _avCrypt.Logout();
                // On success the ticket is whatever the service returns; every catch below builds
                // a replacement instead.
                ticket = client.Send(_message);
            }
            catch (TimeoutException)
            {
                // Each failure ticket copies the identity fields from the message, stamps the
                // current time, sets FinalResultAsBoolean to false and puts the shown text in
                // Detalization. The completion handler then stores it like a rejected receipt.
                string textError = @"Тайм-аут запроса во время ожидания ответа. Возможно, сервер временно перегружен или недоступен.";
                MessageBox.Show(textError, @"Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ticket = new Service.Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = textError
                };
            }
            catch (EndpointNotFoundException)
            {
                string textError = "Не удалось подключиться к сервису. Удаленный сервер отверг подключение или недоступен.";
                MessageBox.Show(textError, @"Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ticket = new Service.Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = textError
                };
            }
            catch (CommunicationObjectFaultedException)
            {
                string textError = "Удаленный сервер недоступен или коммуникационный объект нельзя использовать для связи, так как он поврежден.";
                MessageBox.Show(textError, @"Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ticket = new Service.Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = textError
                };
            }
            catch (ServerTooBusyException)
            {
                string textError = @"Сервер перегружен и не может обработать запрос. Повторите попытку позже.";
                MessageBox.Show(textError, @"Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ticket = new Service.Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = textError
                };
            }
            catch (ProtocolException p)
            {
                // The protocol message is appended in parentheses so that the server-side reason
                // is visible to the user.
                string textError = @"Ошибка связи или несовпадение протоколов передачи данных. Проверьте настройки прокси. (" + p.Message + ")";
                MessageBox.Show(textError, @"Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ticket = new Service.Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = textError
                };
            }
            catch (CommunicationException)
            {
                string textError = "Ошибка при получении ответа. Это может быть вызвано тем, что запрос прерван сервером (возможно, из-за отключения или сбоя службы).";
                MessageBox.Show(textError, @"Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ticket = new Service.Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = textError
                };
            }
            catch (AvCmException a)
            {
                string textError = "Ошибка при работе с электронной подписью. " + a.CmErrMessage;
                string textErrorService = String.Format("Код ошибки: {0}; Сообщение: {1}", a.CmErrCode, a.CmErrMessage);
                MessageBox.Show(textError, @"Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ticket = new Service.Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = textError
                };
            }
            catch (Exception e)
            {
                // The catch-all puts the exception message and stack trace into both the dialog
                // and the ticket detail.
                string textError = String.Format("Критическая ошибка: [{0}]\n{1}", e.Message, e.StackTrace);
                MessageBox.Show(textError, @"Ошибка передачи", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ticket = new Service.Ticket
                {
                    IdReport = _message.IdReport,
                    IdVersion = _message.IdVersion,
                    ReceiveDate = DateTime.Now,
                    IndexForm = _message.IndexForm,
                    Code = _message.Code,
                    Year = _message.Year,
                    Quarter = _message.Quarter,
                    Phase = _message.Phase,
                    FinalResultAsBoolean = false,
                    Detalization = textError
                };
            }
            finally
            {
                // Logout runs again here, whether or not signing succeeded.
                if (_avCrypt != null)
                {
                    _avCrypt.Logout();
                }
                // Close on a faulted channel throws, so a faulted client is aborted instead.
                if (client.State != CommunicationState.Faulted)
                {
                    client.Close();
                }
                else
                {
                    client.Abort();
                }
                
            }

            return ticket;
            
        }

        private void InitializeBackgroundWorker()
        {
            // Wires DoWork to run on a pool thread and RunWorkerCompleted to run back on the
            // context that called RunWorkerAsync.
            _backgroundWorkerSend.DoWork += new DoWorkEventHandler(BackgroundWorkerSend_DoWork);
            _backgroundWorkerSend.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkerSend_RunWorkerCompleted);
        }

        private void BackgroundWorkerSend_DoWork(object sender, DoWorkEventArgs e)
        {
            SendReport send = (SendReport)e.Argument;
            e.Result = send.SendMessage();
        }

        private void BackgroundWorkerSend_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If DoWork threw, reading e.Result rethrows, and the catch below shows the
                // generic receipt error without raising CompileTicket.
                _ticket = (Service.Ticket)e.Result;
                Entity.Ticket ticket = new Entity.Ticket();
                ticket.Version = _version;
                ticket.Okpo = _ticket.Code;
                ticket.Period = @"Год: " + _ticket.Year + "; Квартал: " + _ticket.Quarter ;
                ticket.DateProcessing = _ticket.ReceiveDate;
                ticket.DetalizationValue = _ticket.Detalization;
                ticket.FinalResult = _ticket.FinalResult;
                ticket.FinalResultAsBoolean = _ticket.FinalResultAsBoolean;
                // Reuses the version's first receipt if there is one, so a resend overwrites it
                // instead of adding a second.
                Entity.Ticket existingTicket = _version.Tickets.FirstOrDefault();
                if (existingTicket == null)
                {
                    _version.Tickets.Add(ticket);
                }
                else
                {
                    existingTicket.Okpo = _ticket.Code;
                    // Example: year 2020, quarter 3, phase 1 gives "Год: 2020; Квартал: 3; Этап:
                    // 1".
                    existingTicket.Period = @"Год: " + _ticket.Year + "; Квартал: " + _ticket.Quarter + "; Этап: " + _ticket.Phase;
                    existingTicket.DateProcessing = _ticket.ReceiveDate;
                    existingTicket.DetalizationValue = _ticket.Detalization;
                    existingTicket.FinalResult = _ticket.FinalResult;
                    existingTicket.FinalResultAsBoolean = _ticket.FinalResultAsBoolean;
                }

                // Only a positive receipt gives the agreement date; nothing here saves it to the
                // database.
                if (_ticket.FinalResultAsBoolean)
                {
                    _version.Agree = _ticket.ReceiveDate;
                }

                // The handlers receive this instance, and Ticket now returns the service ticket.
                OnCompileTicket(this);
            }
            catch (Exception)
            {
                MessageBox.Show(@"Ошибка при обработке или получении квитанции.", @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

        }

    }
}
