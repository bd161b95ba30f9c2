/*
 * Copies reports and OKPO rows from an existing SQL Server database into the entity context
 * exposed by DbAccess. StartImport tries the server connection string first, falls back to the
 * local one, and hands whichever connection opened to Processing. Processing lists report ids,
 * collects each report's version ids and calls ReaderRawReport, which loads the report row, its
 * versions and the fuel-type table and passes them to CreateReport. CreateReport calls
 * FillDataTable once per version to load that version's section tables. Built entities gather in
 * the context's Local collections and are saved in one db.Save call at the end, so an exception
 * anywhere in Processing leaves nothing saved through that context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using ERespondent.DAL;
using ERespondent.Entity;

namespace ERespondent.DataBaseImport
{
    public class ImportDb
    {
        

        /// <summary>
        /// Вызов метода для запуска конвертации.
        /// </summary>
        public void StartImport()
        {
            //Строка подключение к локальной БД
            string connectionStringLocal = @"Data Source=.\SQLEXPRESS;Initial Catalog=E_Respondent;Integrated Security=True;";
            //Строка подключения к базе данных сервера;
            string connectionStringServer = @"Data Source=.\SQLEXPRESS;Persist Security Info=False;User ID=userEresp;Password=<password>;Initial Catalog=E_Respondent;";
            //Подключение к БД сервера.
            var connectionServer = new SqlConnection(connectionStringServer);
            //Подключение к локальной БД.
            var connectionLocal = new SqlConnection(connectionStringLocal);
            //Проверяется подключение к БД сервера. Если оно доступно работаем с нео, если нет пробуем подключиться к локальной БД.
            if (OpenConnection(connectionServer))
            {
                // The connection opened here is passed on and closed when the import ends.
                Processing(connectionServer);
            }
            else if (OpenConnection(connectionLocal))
            {
                // The local database is tried only when the server connection failed to open. If
                // neither opens, nothing is imported and no message is shown, because
                // OpenConnection swallows the error.
                Processing(connectionLocal);
            }
            // Both connections are disposed whichever branch ran. Disposing closes the one that
            // was opened, and it also runs after Processing has caught and reported its own
            // errors.
            connectionServer.Dispose();
            connectionLocal.Dispose();
        
        }

        /// <summary>
        /// Метод для кнвертации отчетов из существующей базы.
        /// </summary>
        /// <param name="connection">Подключения к БД.</param>
        private void Processing(SqlConnection connection)
        {
            try
            {
                // Every entity built below is attached to this single context, and nothing reaches
                // the database until Save at the end of the try block.
                DbAccess db = new DbAccess();
                // The connection is already open when it reaches here, so Fill uses it as is and
                // leaves it open for the later queries.
                SqlDataAdapter adapterListReportId = new SqlDataAdapter("select ReportId from Reports", connection);
                // The left join yields a row with a DBNull VersionId for reports that have no
                // versions; such a row adds nothing to the list.
                SqlDataAdapter adapterListVersions = new SqlDataAdapter("select R.ReportId, V.VersionId from Reports R " +
                                                                        "left join Version V ON R.ReportId=V.ReportId", connection);

                DataTable listReportId = new DataTable("ListReportId");
                DataTable listReportsToVersions = new DataTable("ListReportsToVersions");

                // Both lists are read in full up front. The per-report queries in ReaderRawReport
                // then run on the same connection.
                adapterListReportId.Fill(listReportId);
                adapterListVersions.Fill(listReportsToVersions);

                // For each report, the whole report-to-version table is scanned, so the work grows
                // with reports times rows. Example: rows (5,10), (5,11), (6,12) give report 5 the
                // version list [10, 11].
                foreach (DataRow idReport in listReportId.Rows)
                {
                    int id = Convert.ToInt32(idReport.ItemArray[0]);
                    List<int> versionsId = new List<int>();

                    foreach (DataRow idVersions in listReportsToVersions.Rows)
                    {
                        // The id is compared first, and the DBNull check then keeps out the
                        // left-join row of a report without versions.
                        if (id == Convert.ToInt32(idVersions.ItemArray[0]) && idVersions[1] != DBNull.Value)
                        {
                            versionsId.Add(Convert.ToInt32(idVersions.ItemArray[1]));
                        }
                    }
                    // A null result means CreateReport rejected the report by its year and
                    // quarter. Such a report is skipped rather than stopping the loop.
                    var report = ReaderRawReport(id, versionsId, connection);

                    if (report != null)
                    {
                        // Adding to Local attaches the report, with the versions and sections it
                        // holds, to the context so that the final Save picks it up.
                        db.Context.Reports.Local.Add(report);
                    }

                }
                // OKPO rows are read after all reports and copied without any filter.
                SqlDataAdapter adapterOkpo = new SqlDataAdapter("select * from OKPO", connection);
                
                DataTable okpo = new DataTable("OKPO");

                adapterOkpo.Fill(okpo);
                foreach (DataRow rowOkpo in okpo.Rows)
                {
                    // ReaderOkpo maps one row to a new entity, and each mapped row is added to the
                    // context.
                    db.Context.OKPOes.Local.Add(ReaderOkpo(rowOkpo));
                }
                // This is the only save call, so the reports and OKPO rows are written together or
                // not at all by this context.
                db.Save();
            }
            catch (Exception ex)
            {
                // The import does not rethrow, so control returns to StartImport, which then
                // disposes both connections.
                MessageBox.Show($"Не удалось импортировать существующе отчеты.{ex.Message}", "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Преобразование ОКПО.
        /// </summary>
        /// <param name="rowOkpo">Строка Таблицы.</param>
        private OKPO ReaderOkpo(DataRow rowOkpo)
        {
            // Columns are read by position: 0 is the code and 1 the name. A DBNull value in either
            // becomes null instead of making Convert throw.
            var okpo = new OKPO()
            {
                CodeOKPO = rowOkpo[0].GetType() == typeof(DBNull) ? null : (long?)Convert.ToInt64(rowOkpo[0]),
                NameOrganization = rowOkpo[1].GetType() == typeof(DBNull) ? null : Convert.ToString(rowOkpo[1])
            };

            return okpo;
        }

        /// <summary>
        /// Метод вычитывания отчета из базы данных.
        /// </summary>
        /// <param name="idReport">Идентификатор отчета.</param>
        /// <param name="versionsId">Таблица с информацией о версиях отчета.</param>
        /// <param name="connection">Подключение к БД.</param>
        private Report ReaderRawReport(int idReport, List<int> versionsId, SqlConnection connection)
        {
            SqlCommand command;
            // One adapter is reused for three commands. Each Fill writes into its own table, so
            // the results stay separate.
            SqlDataAdapter adapter = new SqlDataAdapter();

            DataTable tableReports = new DataTable("Reports");
            DataTable tableVersions = new DataTable("Version");
            DataTable tableFuel = new DataTable("KodFuel");


            // The int id is concatenated into the query text, so only the rows of this one report
            // are returned.
            command = new SqlCommand("select * from Reports where ReportId=" + idReport, connection);
            adapter.SelectCommand = command;
            adapter.Fill(tableReports);

            command = new SqlCommand("select * from Version where ReportId=" + idReport, connection);
            adapter.SelectCommand = command;
            adapter.Fill(tableVersions);

            // The full fuel-type table is read again for every report, because CreateReport needs
            // it to map fuel codes in section 2.
            command = new SqlCommand("select * from TypeFuelEnergy", connection);
            adapter.SelectCommand = command;
            adapter.Fill(tableFuel);

            // The three tables go to CreateReport, which returns null when the report falls
            // outside the allowed periods.
            return CreateReport(tableReports, tableVersions, tableFuel, connection);
        }

        /// <summary>
        /// Метод создания отчета из вычитанных таблиц.
        /// </summary>
        /// <param name="report">Таблица отчета.</param>
        /// <param name="versions">Таблица версий отчета.</param>
        /// <param name="tableFuel">Таблица видов топлива.</param>
        /// <param name="conn">Подключение к БД.</param>
        private Report CreateReport(DataTable report, DataTable versions, DataTable tableFuel, SqlConnection conn)
        {
            // Rows[0] requires the report query to have returned a row. An empty table throws
            // here, and the catch in Processing stops the whole import.
            short year = Convert.ToInt16(report.Rows[0][3]); // Получаем год отчета.
            byte quarter = Convert.ToByte(report.Rows[0][4]); //Получаем квартал.

            // Only quarters 1 and 2 of 2016 or earlier pass. Example: 2016 Q2 and 2015 Q1 are
            // imported, while 2016 Q3 and 2017 Q1 make the method return null.
            if (year <= 2016 && (quarter == 1 || quarter == 2))
            {
                
                //Создаем новый отчет.
                Report newReport = new Report()
                {
                    //Создаем свойства.
                    KodOrganization = Convert.ToInt64(report.Rows[0][1]),
                    NameOrganization = Convert.ToString(report.Rows[0][2]),
                    Year = Convert.ToInt16(report.Rows[0][3]),
                    Quarter = Convert.ToByte(report.Rows[0][4]),
                    Period = Convert.ToByte(report.Rows[0][5]),
                    Edit = Convert.ToDateTime(report.Rows[0][6]),
                    Status = Convert.ToString(report.Rows[0][7])
                };
                //Перебираем таблицу версий.
                foreach (DataRow version in versions.Rows)
                {
                    // Version columns are read by position: 2 through 6 hold the fields, and
                    // column 0 holds the id that FillDataTable uses. Only Agree allows DBNull. A
                    // DBNull in columns 2 or 3 makes Convert.ToDateTime throw.
                    var newVersion = new Entity.Version(); //Создаем новый объект.
                    newVersion.DateEdit = Convert.ToDateTime(version[2]);
                    newVersion.DateLastEdit = Convert.ToDateTime(version[3]);
                    newVersion.Status = Convert.ToString(version[4]);
                    newVersion.ControlFunction = Convert.ToString(version[5]);
                    newVersion.Agree = version[6].GetType() == typeof(DBNull) ? null : (DateTime?)Convert.ToDateTime(version[6]);
                    //Получаем списки Версии отчета.
                    DataTable tableS1;
                    DataTable tableS2;
                    DataTable tableS3Plan;
                    DataTable tableS3Task;
                    DataTable ticket;
                    DataTable comments;
                    //Заполняем разделы версии.
                    FillDataTable(Convert.ToInt32(version[0]), conn, out tableS1, out tableS2, out tableS3Plan, out tableS3Task, out ticket, out comments);
                    // row numbers section 1 rows in query order. It advances for every row,
                    // including dropped ones, so stored indices can have gaps. Example: if the
                    // second of three rows is dropped, the kept rows get 0 and 2.
                    int row = 0;
                    //Заполняем раздел 1.
                    foreach (DataRow rowS1 in tableS1.Rows)
                    {
                        var data = new Section1_TER();
                        data.Version = newVersion;
                        // Each nullable column maps DBNull to null and otherwise converts the
                        // value to the property's type.
                        data.KodOrganization = rowS1[3].GetType() == typeof(DBNull) ? null : (long?)Convert.ToInt64(rowS1[3]);
                        data.PRZ1 = rowS1[4].GetType() == typeof(DBNull) ? null : (byte?)Convert.ToByte(rowS1[4]);
                        data.PRZ2 = rowS1[5].GetType() == typeof(DBNull) ? null : (byte?)Convert.ToByte(rowS1[5]);
                        data.PRZ3 = rowS1[6].GetType() == typeof(DBNull) ? null : (byte?)Convert.ToByte(rowS1[6]);
                        data.KodNapr = rowS1[7].GetType() == typeof(DBNull) ? null : (int?)Convert.ToInt32(rowS1[7]);
                        data.NumbEvent = rowS1[8].GetType() == typeof(DBNull) ? null : Convert.ToString(rowS1[8]);
                        data.NameMeropr = rowS1[9].GetType() == typeof(DBNull) ? null : Convert.ToString(rowS1[9]);
                        data.DateIntro = rowS1[10].GetType() == typeof(DBNull) ? null : (DateTime?)Convert.ToDateTime(rowS1[10]);
                        data.VolumeIntro = rowS1[11].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[11]);
                        data.ActualSaving = rowS1[12].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[12]);
                        // The money columns from here on are multiplied by 100, for example 12.5
                        // becomes 1250. A DBNull stays null, because the conditional yields null
                        // before any multiplication.
                        data.AllCost = rowS1[13].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[13]) * 100;
                        data.NatBudgetFinance = rowS1[14].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[14]) * 100;
                        data.InvestmentFunds = rowS1[15].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[15]) * 100;
                        data.NationalBudget = rowS1[16].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[16]) * 100;
                        data.LocalBudget = rowS1[17].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[17]) * 100;
                        data.Organization = rowS1[18].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[18]) * 100;
                        data.Credit = rowS1[19].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[19]) * 100;
                        data.Other = rowS1[20].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS1[20]) * 100;
                        data.RowIndex = row;
                        row++;
                        // A row is dropped only when all three PRZ values equal 0. If any PRZ is
                        // null, the comparison with 0 is false and the row is kept.
                        if (!(data.PRZ1 == 0 && data.PRZ2 == 0 && data.PRZ3 == 0))
                        {
                            newVersion.Section1_TER.Add(data);
                        }
                    }
                    //Заполняем раздел 2.
                    foreach (DataRow rowS2 in tableS2.Rows)
                    {
                        var data = new Section2_MVT();
                        data.Version = newVersion;
                        data.KodOrganization = rowS2[3].GetType() == typeof(DBNull) ? null : (long?)Convert.ToInt64(rowS2[3]);
                        data.PRZ1 = rowS2[4].GetType() == typeof(DBNull) ? null : (byte?)Convert.ToByte(rowS2[4]);
                        data.PRZ2 = rowS2[5].GetType() == typeof(DBNull) ? null : (byte?)Convert.ToByte(rowS2[5]);
                        data.PRZ3 = rowS2[6].GetType() == typeof(DBNull) ? null : (byte?)Convert.ToByte(rowS2[6]);
                        data.KodNapr = rowS2[7].GetType() == typeof(DBNull) ? null : (int?)Convert.ToInt32(rowS2[7]);
                        data.NumbEvent = rowS2[8].GetType() == typeof(DBNull) ? null : Convert.ToString(rowS2[8]);
                        data.NameMeropr = rowS2[9].GetType() == typeof(DBNull) ? null : Convert.ToString(rowS2[9]);
                        data.DateIntro = rowS2[10].GetType() == typeof(DBNull) ? null : (DateTime?)Convert.ToDateTime(rowS2[10]);

                        // Column 11 holds a TypeFuelEnergy id. It is matched against fuel column
                        // 0, and the value in fuel column 1 is stored. Example: code 3 and fuel
                        // row (3, 110) give KodFuelBefore 110.
                        if (rowS2[11].GetType() != typeof(DBNull))
                        {
                            int code = Convert.ToInt32(rowS2[11]);
                            foreach (DataRow rowFuel in tableFuel.Rows)
                            {
                                // The loop does not stop at a match, so if several fuel rows share
                                // the id, the last one wins. If none match, KodFuelBefore is left
                                // as the entity's initial value and is not set to null.
                                if (Convert.ToInt32(rowFuel[0]) == code)
                                {
                                    data.KodFuelBefore = Convert.ToInt32(rowFuel[1]);
                                }
                            }
                        }
                        else
                        {
                            data.KodFuelBefore = null;
                        }
                        // The fuel-after code in column 12 is mapped through the fuel table the
                        // same way as the fuel-before code, with the same last-match and no-match
                        // behaviour.
                        if (rowS2[12].GetType() != typeof(DBNull))
                        {
                            int code = Convert.ToInt32(rowS2[12]);
                            foreach (DataRow rowFuel in tableFuel.Rows)
                            {
                                if (Convert.ToInt32(rowFuel[0]) == code)
                                {
                                    data.KodFuelAfter = Convert.ToInt32(rowFuel[1]);
                                }
                            }
                        }
                        else
                        {
                            data.KodFuelAfter = null;
                        }
                        data.VolumeIntro = rowS2[13].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[13]);
                        data.UsingMVT = rowS2[14].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[14]);
                        // As in section 1, every cost column from here to column 22 is multiplied
                        // by 100, and DBNull stays null.
                        data.AllCosts = rowS2[15].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[15]) * 100;
                        data.NatBudgetFinance = rowS2[16].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[16]) * 100;
                        data.InvestmentFunds = rowS2[17].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[17]) * 100;
                        data.NationalBudget = rowS2[18].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[18]) * 100;
                        data.LocalBudget = rowS2[19].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[19]) * 100;
                        data.Organization = rowS2[20].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[20]) * 100;
                        data.Credit = rowS2[21].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[21]) * 100;
                        data.Other = rowS2[22].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS2[22]) * 100;

                        // Section 2 rows are filtered the same way as section 1 rows, but no
                        // RowIndex is set for them.
                        if (!(data.PRZ1 == 0 && data.PRZ2 == 0 && data.PRZ3 == 0))
                        {
                            newVersion.Section2_MVT.Add(data);
                        }
                    }

                    //Заполняем раздел 3 Планы.
                    foreach (DataRow rowS3 in tableS3Plan.Rows)
                    {
                        // Version is not assigned on plan rows. They are linked to the version
                        // only by being added to its Section3_Plan collection below.
                        var data = new Section3_Plan();
                        data.KodOrganization = rowS3[3].GetType() == typeof(DBNull) ? null : (long?)Convert.ToInt64(rowS3[3]);
                        data.Plan1 = rowS3[4].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[4]);
                        data.Fact1 = rowS3[5].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[5]);
                        // The Complete columns are converted to float, while the Plan and Fact
                        // columns are converted to decimal.
                        data.Complete1 = rowS3[6].GetType() == typeof(DBNull) ? null : (float?)Convert.ToSingle(rowS3[6]);
                        data.Plan2 = rowS3[7].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[7]);
                        data.Fact2 = rowS3[8].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[8]);
                        data.Complete2 = rowS3[9].GetType() == typeof(DBNull) ? null : (float?)Convert.ToSingle(rowS3[9]);
                        data.Plan3 = rowS3[10].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[10]);
                        data.Fact3 = rowS3[11].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[11]);
                        data.Complete3 = rowS3[12].GetType() == typeof(DBNull) ? null : (float?)Convert.ToSingle(rowS3[12]);
                        // Only the fourth plan/fact pair is multiplied by 100. Plan1 to Plan3 and
                        // Fact1 to Fact3 are stored unscaled, and the Complete values are never
                        // scaled.
                        data.Plan4 = rowS3[13].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[13]) * 100;
                        data.Fact4 = rowS3[14].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[14]) * 100;
                        data.Complete4 = rowS3[15].GetType() == typeof(DBNull) ? null : (float?)Convert.ToSingle(rowS3[15]);
                        newVersion.Section3_Plan.Add(data);
                    }
                    //Заполняем раздел 3 Задачи.
                    foreach (DataRow rowS3 in tableS3Task.Rows)
                    {
                        // Task rows start reading at column 3, just like the other section tables,
                        // and each of the four values may be null.
                        var data = new Section3_Task();
                        data.YearTask = rowS3[3].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[3]);
                        data.InFact = rowS3[4].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[4]);
                        data.TargetYear = rowS3[5].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[5]);
                        data.TargetFact = rowS3[6].GetType() == typeof(DBNull) ? null : (decimal?)Convert.ToDecimal(rowS3[6]);
                        newVersion.Section3_Task.Add(data);
                    }
                    //Заполняем раздел Справка 1.
                    foreach (DataRow rowTicket in ticket.Rows)
                    {
                        var data = new Ticket();
                        data.Period = rowTicket[3].GetType() == typeof(DBNull) ? null : Convert.ToString(rowTicket[3]);
                        data.Okpo = rowTicket[4].GetType() == typeof(DBNull) ? null : Convert.ToString(rowTicket[4]);
                        data.FinalResultAsBoolean = rowTicket[5].GetType() == typeof(DBNull) ? null : (bool?)Convert.ToBoolean(rowTicket[5]);
                        // FinalResult is the only Ticket field converted without a DBNull check.
                        data.FinalResult = Convert.ToString(rowTicket[6]);
                        data.DateProcessing = rowTicket[7].GetType() == typeof(DBNull) ? null : (DateTime?)Convert.ToDateTime(rowTicket[7]);
                        data.DetalizationValue = rowTicket[8].GetType() == typeof(DBNull) ? null : Convert.ToString(rowTicket[8]);
                        data.OrgName = rowTicket[9].GetType() == typeof(DBNull) ? null : Convert.ToString(rowTicket[9]);
                        data.Phone = rowTicket[10].GetType() == typeof(DBNull) ? null : Convert.ToString(rowTicket[10]);
                        newVersion.Tickets.Add(data);
                    }
                    //Заполняем раздел Справка 2.
                    foreach (DataRow rowComment in comments.Rows)
                    {
                        var data = new Comment();
                        // Comment fields are converted directly, with no DBNull check on any
                        // column.
                        data.FIO = Convert.ToString(rowComment[3]);
                        data.NumbetPhone = Convert.ToString(rowComment[4]);
                        data.Email = Convert.ToString(rowComment[5]);
                        newVersion.Comments.Add(data);
                    }

                    //Добавляем версию в список версий.
                    newReport.Versions.Add(newVersion);
                }

                // The returned report holds every version of the report, each carrying its filled
                // sections.
                return newReport;
            }
            // null tells Processing to skip this report.
            return null;
        }
       
        /// <summary>
        /// Метод, получения данных разделов определенной версии отчета.
        /// </summary>
        /// <param name="versionId">Идентификатор версии отчета.</param>
        /// <param name="conn">Подключение к БД.</param>
        /// <param name="tableS1">Таблица Раздела 1.</param>
        /// <param name="tableS2">Таблица Раздела 2.</param>
        /// <param name="tableS3Plan">Таблица Раздела 3 (Планы).</param>
        /// <param name="tableS3Task">Таблица Раздела 3 (Задачи).</param>
        /// <param name="ticket">Таблица Справка.</param>
        /// <param name="comments">Таблица с примечаниями.</param>
        public void FillDataTable(int versionId, SqlConnection conn, out DataTable tableS1, out DataTable tableS2, out DataTable tableS3Plan, out DataTable tableS3Task, out DataTable ticket, out DataTable comments)
        {
            // The six tables are filled in a fixed order through one reused adapter, and each
            // receives only the rows of the given version.
            SqlCommand command;
            SqlDataAdapter adapter = new SqlDataAdapter();

            // New tables are created on every call, so results never carry over between versions.
            tableS1 = new DataTable("Section1_TER");
            tableS2 = new DataTable("Section2_MVT");
            tableS3Plan = new DataTable("Section3_Plan");
            tableS3Task = new DataTable("Section3_Task");
            ticket = new DataTable("Ticket");
            comments = new DataTable("Comments");


            command = new SqlCommand("select * from Section1_TER where VersionId=" + versionId, conn);
            adapter.SelectCommand = command;
            adapter.Fill(tableS1);

            command = new SqlCommand("select * from Section2_MVT where VersionId=" + versionId, conn);
            adapter.SelectCommand = command;
            adapter.Fill(tableS2);

            command = new SqlCommand("select * from Section3_Plan where VersionId=" + versionId, conn);
            adapter.SelectCommand = command;
            adapter.Fill(tableS3Plan);

            command = new SqlCommand("select * from Section3_Task where VersionId=" + versionId, conn);
            adapter.SelectCommand = command;
            adapter.Fill(tableS3Task);

            // The Ticket table is filtered on its idVersion column, while the other five section
            // tables use VersionId.
            command = new SqlCommand("select * from Ticket where idVersion=" + versionId, conn);
            adapter.SelectCommand = command;
            adapter.Fill(ticket);

            command = new SqlCommand("select * from Comments where VersionId=" + versionId, conn);
            adapter.SelectCommand = command;
            adapter.Fill(comments);
        }

        /// <summary>
        /// Тестируем подключение к БД.
        /// </summary>
        /// <param name="connection">Подключение к БД.</param>
        private bool OpenConnection(SqlConnection connection)
        {
            // Any exception from Open, such as an unreachable server or a rejected login, is
            // turned into false. On success the connection stays open for the caller.
            try
            {
                connection.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }


    }
}
