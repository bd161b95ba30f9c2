/*
 * Main window: reports appear in the upper grid and the selected report's versions in the lower
 * one. Every toolbar action works on the current row of one of these grids and then calls
 * RefreshReports, which replaces the DbAccess context and rebinds both grids. Report editing runs
 * in a ReportPanel that has its own context, so the panel's changes show here only after that
 * reload. The main context is used only for deleting, for adding imported reports and for saving
 * receipts.
 */
using System;
using System.Windows.Forms;
using System.Data.Entity;
using System.Linq;
using Cryptos;
using ERespondent.CLS.Parser;
using ERespondent.CLS.Send;
using ERespondent.CLS.UtilityFunction;
using ERespondent.CLS.XML;
using ERespondent.DAL;
using ERespondent.DataBaseImport;
using ERespondent.Entity;
using ERespondent.Properties;
using Version = ERespondent.Entity.Version;

namespace ERespondent.FRM
{
    /// <summary>
    /// Главное окно: список отчетов организации и версии выбранного отчета.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Replaced on every refresh, so entities read before a refresh belong to a context that is
        /// no longer used.
        /// </summary>
        private DbAccess _db;
        private ObservableListSource<Report> _reports;
        internal ToolStrip toolStrip;
        internal DataGridView gridReports;
        internal DataGridView gridVersions;
        private SplitContainer split;

        public MainForm()
        {
            InitializeComponent();
        }

        internal Report CurrentReport
        {
            get { return gridReports.CurrentRow == null ? null : gridReports.CurrentRow.DataBoundItem as Report; }
        }

        internal Version CurrentVersion
        {
            get { return gridVersions.CurrentRow == null ? null : gridVersions.CurrentRow.DataBoundItem as Version; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshReports();
        }

        /// <summary>
        /// Reads the reports anew in a fresh context, so that what other windows saved shows.
        /// </summary>
        internal void RefreshReports()
        {
            _db = new DbAccess();
            _reports = _db.GetAllReport();
            gridReports.DataSource = _reports;
            // Runs after rebinding, because the current report may have changed or disappeared;
            // with no rows, the version grid is cleared.
            ShowVersions();
        }

        private void ShowVersions()
        {
            // The lower grid is bound directly to the report's Versions collection as the current
            // context holds it.
            gridVersions.DataSource = CurrentReport == null ? null : CurrentReport.Versions;
        }

        #region Actions
        private void AddButton(string text, EventHandler handler)
        {
            toolStrip.Items.Add(new ToolStripButton(text, null, handler) { Name = text });
        }

        private bool Confirm(string question)
        {
            return MessageBox.Show(this, question, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private void ShowPanel(ReportPanel panel)
        {
            // The panel is disposed before the reload, whether the user saved or cancelled.
            using (panel)
            {
                panel.ShowDialog(this);
            }
            RefreshReports();
        }

        private void NewReport(object sender, EventArgs e)
        {
            using (var dialog = new NewReportForm(_db.GetAllOKPO()))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // The panel builds the report through its own DbAccess; this window sees the
                // report only after the refresh in ShowPanel.
                ShowPanel(ReportPanel.Create(dialog.Organization.Okpo, dialog.Organization.NameOrganization, dialog.Year, dialog.Quarter));
            }
        }

        private void OpenVersion(object sender, EventArgs e)
        {
            if (CurrentVersion != null) ShowPanel(ReportPanel.Open(CurrentVersion.VersionId));
        }

        private void DeleteReport(object sender, EventArgs e)
        {
            if (CurrentReport == null || !Confirm("Удалить выбранный отчет со всеми версиями?")) return;
            // The report leaves the bound list, Save writes the change, and the grids are then
            // reloaded.
            _reports.Remove(CurrentReport);
            _db.Save();
            RefreshReports();
        }

        private void ShowWindow(Form list)
        {
            using (list)
            {
                list.ShowDialog(this);
            }
        }

        /// <summary>The selected version as a new report for the organisation and period asked.</summary>
        private void CopyReport(object sender, EventArgs e)
        {
            if (CurrentVersion == null) return;
            using (var dialog = new NewReportForm(_db.GetAllOKPO()))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // The dialog has already required an OKPO code of at least nine digits, and the
                // year and quarter come from bounded controls. For example, 2024 fits Int16 and
                // quarter "3" fits byte, so these conversions succeed.
                new CopyEntity(CurrentVersion).CopyAsNew(Convert.ToInt64(dialog.Organization.Okpo), dialog.Organization.NameOrganization,
                                                         Convert.ToInt16(dialog.Year), Convert.ToByte(dialog.Quarter));
            }
            RefreshReports();
        }

        private void NewVersion(object sender, EventArgs e)
        {
            if (CurrentVersion == null) return;
            new CopyEntity(CurrentVersion).CopyDuplicate();
            RefreshReports();
        }

        private void ImportFile(object sender, EventArgs e)
        {
            using (var dialog = new ImportFileReport())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                Report report;
                try
                {
                    // Loading and converting share one try block. A missing file, a wrong root
                    // element and a bad value therefore all end in the same message, and nothing
                    // is added unless both steps succeed.
                    report = new XmlFileReport().ImportReport(Report4Energo.Load(dialog.PathToXmlFile));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Файл не является отчетом или поврежден. " + ex.Message, "Импорт отчета", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The imported report is added and saved through the main context before the
                // reload.
                _db.AddReport(report);
                _db.Save();
            }
            RefreshReports();
        }

        /// <summary>The selected version, read without EF proxies, as an XmlFileReport.</summary>
        private void ExportVersion(object sender, EventArgs e)
        {
            if (CurrentVersion == null) return;
            using (var dialog = new SaveFileDialog { Filter = "Xml документ (*.xml)|*.xml" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) Export(CurrentVersion.VersionId, dialog.FileName);
            }
        }

        internal static void Export(int versionId, string path)
        {
            var db = new DbAccess();
            // With proxies off, related collections are not lazy-loaded, so everything the export
            // reads must come through the Includes below.
            db.Context.Configuration.ProxyCreationEnabled = false;
            // The Includes bring the report, all three sections, the comments and the tickets in
            // one query, read without tracking; Single throws when no version has this id.
            var version = db.Context.Versions.AsNoTracking()
                .Include(v => v.Report).Include(v => v.Section1_TER).Include(v => v.Section2_MVT).Include(v => v.Section3_Plan)
                .Include(v => v.Section3_Task).Include(v => v.Comments).Include(v => v.Tickets)
                .Single(v => v.VersionId == versionId);
            new XmlFileReport(version).Save(path);
        }

        /// <summary>
        /// Signs and sends the selected version to its region's receiving centre; the receipt is
        /// saved with the version.
        /// </summary>
        private void SendVersion(object sender, EventArgs e)
        {
            var version = CurrentVersion;
            if (version == null) return;
            new CustomUserProxy().SetProxy();
            string region = FindRegionServer.ChangeServer(Convert.ToString(version.Report.KodOrganization));
            var send = new SendReport(new Uri(string.Format(Settings.Default.ReceivingCenterAddress, region)));
            // The handler is attached before Send, so it is already in place when a receipt comes
            // back; it saves through the main context, shows the receipt and reloads.
            send.CompileTicket += (s, args) =>
            {
                _db.Save();
                ShowTicket(version);
                RefreshReports();
            };
            try
            {
                // Only ArgumentNullException is turned into a message here; any other failure of
                // Send passes out of this handler.
                send.Send(version, new AvCryptMail());
            }
            catch (ArgumentNullException)
            {
                // XmlCompile writes the contact person's name and phone, which must be filled in.
                MessageBox.Show(this, "Заполните фамилию исполнителя и телефон в контактных данных отчета.", "Отправка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void ShowTicket(Version version)
        {
            // Only the version's first receipt is shown; when there is none, the button does
            // nothing.
            var ticket = version == null ? null : version.Tickets.FirstOrDefault();
            if (ticket == null) return;
            // The icon is Information when FinalResultAccepted is true, and Warning otherwise.
            MessageBox.Show(this, ticket.FinalResultString() + "\n\n" + ticket.DetalizationValue + "\n" + ticket.Period + "; " + ticket.DateProcessing,
                            "Квитанция", MessageBoxButtons.OK, ticket.FinalResultAccepted() ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        /// <summary>The last version of a report takes the report with it (DbAccess).</summary>
        private void DeleteVersion(object sender, EventArgs e)
        {
            if (CurrentVersion == null || !Confirm("Удалить выбранную версию отчета?")) return;
            _db.RemoveVersion(CurrentVersion);
            _db.Save();
            RefreshReports();
        }
        #endregion

        /// <summary>A read-only list grid, as the main window and the reference lists show.</summary>
        internal static DataGridView CreateGrid(string name)
        {
            // Columns are never generated from the bound type, so each grid shows only the columns
            // its form adds. Editing, adding rows and multiple selection are all off, and a click
            // selects the whole row.
            return new DataGridView
            {
                Name = name,
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                MultiSelect = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        }

        /// <summary>A button of a reference list's button row.</summary>
        internal static void AddButton(FlowLayoutPanel panel, string text, EventHandler handler)
        {
            var button = new Button { Text = text, Width = 110 };
            button.Click += handler;
            panel.Controls.Add(button);
        }

        private static void AddColumn(DataGridView grid, string property, string header)
        {
            grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = header, Name = property });
        }

        /// <summary>
        /// Builds a toolbar whose flow layout wraps the many buttons onto more rows. The report
        /// grid goes above the version grid in a horizontal split. A change of selected report
        /// rebinds the versions, and a double-click on a version opens it.
        /// </summary>
        private void InitializeComponent()
        {
            toolStrip = new ToolStrip { Name = "toolStrip", LayoutStyle = ToolStripLayoutStyle.Flow };
            split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 300 };
            gridReports = CreateGrid("gridReports");
            gridVersions = CreateGrid("gridVersions");

            AddColumn(gridReports, "KodOrganization", "Код ОКПО");
            AddColumn(gridReports, "NameOrganization", "Организация");
            AddColumn(gridReports, "Year", "Год");
            AddColumn(gridReports, "Quarter", "Квартал");
            AddColumn(gridReports, "Status", "Статус");
            AddColumn(gridReports, "Edit", "Изменен");
            gridReports.SelectionChanged += (sender, e) => ShowVersions();
            gridVersions.CellDoubleClick += (sender, e) => OpenVersion(sender, e);
            AddButton("Новый отчет", NewReport);
            AddButton("Открыть", OpenVersion);
            AddButton("Копировать", CopyReport);
            AddButton("Новая версия", NewVersion);
            AddButton("Удалить отчет", DeleteReport);
            AddButton("Удалить версию", DeleteVersion);
            AddButton("Отправить", SendVersion);
            AddButton("Квитанция", (sender, e) => ShowTicket(CurrentVersion));
            AddButton("Импорт из файла", ImportFile);
            AddButton("Экспорт в файл", ExportVersion);
            AddButton("Импорт из старой базы", (sender, e) =>
            {
                new ImportDb().StartImport();
                RefreshReports();
            });
            AddButton("Справочник ОКПО", (sender, e) => ShowWindow(new OkpoList()));
            AddButton("Направления", (sender, e) => ShowWindow(new DirectionEnergySave()));
            AddButton("Обновления", (sender, e) => ShowWindow(new UpdateForm()));

            AddColumn(gridVersions, "DateEdit", "Создана");
            AddColumn(gridVersions, "DateLastEdit", "Изменена");
            AddColumn(gridVersions, "Status", "Статус");
            AddColumn(gridVersions, "ControlFunction", "Контроль");
            AddColumn(gridVersions, "Agree", "Дата согласования");

            split.Panel1.Controls.Add(gridReports);
            split.Panel2.Controls.Add(gridVersions);
            Controls.Add(split);
            Controls.Add(toolStrip);
            ClientSize = new System.Drawing.Size(900, 600);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Е-Респондент: отчеты об экономии топливно-энергетических ресурсов";
        }
    }
}
