/*
 * Checks a ClickOnce deployment for an update, installs it once the user confirms, and restarts
 * the application, logging each step as a row in a ListView. InstallUpdateSyncWithInfo runs inside
 * a BackgroundWorker and reports progress through it. StatusUpdate and Restart pass their ListView
 * work and the restart through Invoke when called from a thread other than the ListView's.
 * Failures, questions and completion are shown in message boxes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Deployment.Application;

namespace ERespondent.CLS.Update
{
    class UpdateHelper
    {

        private readonly ListView _listView;
        public UpdateHelper(ListView listView)
        {
            _listView = listView;
        }
        private delegate void AddItemCallback(ListViewItem lvi);
        /// <summary>
        /// From a thread other than the ListView's, this method calls itself again through a
        /// synchronous Invoke, so the caller waits until the item has been added.
        /// </summary>
        private void AddItem(ListViewItem lvi)
        {
            if (_listView.InvokeRequired)
            {
                AddItemCallback callback = new AddItemCallback(AddItem);
                _listView.Invoke(callback, new object[] { lvi });
            }
            else
            {
                _listView.Items.Add(lvi);
            }
        }

        /// <summary>
        /// These values are passed as the item's image index, so they select positions 0, 1 and 2
        /// in the ListView's image list.
        /// </summary>
        private enum IconState
        {
            Information = 0, Warning = 1, Error = 2
        }

        /// <summary>
        /// Each log row has an empty first column carrying the icon, followed by the local time and
        /// then the description.
        /// </summary>
        private void StatusUpdate(string description, IconState iconState)
        {
            ListViewItem lvi = new ListViewItem("", (int)iconState);
            lvi.SubItems.Add(DateTime.Now.ToLongTimeString());
            lvi.SubItems.Add(description);
            AddItem(lvi);
        }
        private delegate void RestartCallback();
        /// <summary>
        /// Application.Restart runs on the ListView's thread, using the same marshalling as
        /// AddItem.
        /// </summary>
        private void Restart()
        {
            if (_listView.InvokeRequired)
            {
                RestartCallback callback = new RestartCallback(Restart);
                _listView.Invoke(callback);
            }
            else
            {
                Application.Restart();
            }
        }
        /// <summary>
        /// Progress is reported as 10, 30, 50 and 100. If the application is not network-deployed,
        /// nothing happens after 10 and no further row is logged. A failed check shows a message
        /// and returns before 100 is reached.
        /// </summary>
        public void InstallUpdateSyncWithInfo(BackgroundWorker worker)
        {

            StatusUpdate("Старт...", IconState.Information);


            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true, so this is set before the first report.
            worker.WorkerReportsProgress = true;
            worker.ReportProgress(10);

            UpdateCheckInfo info = null;


            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
                try
                {
                    StatusUpdate("Проверка наличия обновлений...", IconState.Information);
                    worker.ReportProgress(30);
                    // Each catch below returns, so info is non-null when UpdateAvailable is read.
                    info = deployment.CheckForDetailedUpdate();

                }
                catch (DeploymentDownloadException dde)
                {
                    MessageBox.Show("Новая версия приложения не может быть загружена в данный момент. \n\n" +
                                    "Пожалуйста, проверьте соединение с сетью, или повторите позже. Ошибка: " + dde.Message,
                        "Ошибка загрузки", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                catch (InvalidDeploymentException ide)
                {
                    MessageBox.Show(
                        "Невозможно проверить наличие новой версии приложения. ClickOnce поврежден. Пожалуйста, переустановите приложение и повторите попытку. Ошибка: " +
                        ide.Message, "ClickOnce", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                catch (InvalidOperationException ioe)
                {
                    MessageBox.Show("Приложение не может быть обновлено. Оно не является ClickOnce приложением. Ошибка: " +
                                    ioe.Message, "ClickOnce", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (info.UpdateAvailable)
                {
                    Boolean doUpdate = true;

                    worker.ReportProgress(50);


                    // An optional update asks OK or Cancel, while a required update is only
                    // announced and doUpdate stays true.
                    if (!info.IsUpdateRequired)
                    {
                        StatusUpdate("Обнаружены обновления...", IconState.Information);
                        DialogResult dr = MessageBox.Show("Обнаружены новые обновления. Вы хотите обновить приложение сейчас?",
                            "Обнаружены обновления", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                        if (dr != DialogResult.OK)
                        {
                            doUpdate = false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Приложение обнаружило обновление версии " + info.MinimumRequiredVersion.ToString() +
                                        ". Приложение будет обновлено и переустановлено.",
                                        "Update Available", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    if (doUpdate)
                    {
                        // Progress reaches 100 before the download, so the bar is already full
                        // while deployment.Update runs. Only DeploymentDownloadException is
                        // caught, and any other exception from Update propagates to the caller.
                        worker.ReportProgress(100);
                        try
                        {
                            deployment.Update();
                            StatusUpdate("Обновление завершено!", IconState.Warning);
                            MessageBox.Show("Обновление завершено. Требуется перезапустить приложение.",
                                "Обновление", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // Reached only after Update succeeds and the user closes the
                            // completion message.
                            Restart();
                        }
                        catch (DeploymentDownloadException dde)
                        {
                            StatusUpdate("Сбой!", IconState.Error);
                            MessageBox.Show("Не удалось установить последнюю версию приложения. \n\n" +
                                            "Пожалуйста, проверьте соединение с сетью, или повторите позже. Ошибка: " + dde,
                                "Ошибка обновления", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        worker.ReportProgress(100);
                        StatusUpdate("Отменено пользователем!", IconState.Warning);
                    }

                }
                else
                {
                    worker.ReportProgress(100);
                    StatusUpdate("Обновление не требуется!", IconState.Warning);
                }
            }



        }
    }

}
