/*
 * Keeps one Entity Framework context, loads reports, versions, OKPO records and lookup tables into
 * its local cache, and hands them to the UI as bindable lists. Lists from the parameterless
 * GetAllReport and GetAllOKPO raise CollectionChanged, and ProcessingEntities turns those events
 * into adds to and removes from the matching local set, so UI edits become pending context
 * changes. CreateReport or OpenReport sets the current version and splits its section 1 and
 * section 2 rows into three lists each by PRZ1; ItemChange mirrors row additions and deletions in
 * those lists back onto that version. Nothing reaches the database until Save.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ERespondent.Entity;
using ERespondent.Properties;
using Version = ERespondent.Entity.Version;

namespace ERespondent.DAL
{
    public class DbAccess
    {
        #region Fields, Ctor
        /// <summary>
        /// Created in the constructor and used by every member; Context exposes the same instance,
        /// so changes made through it and through this class share one change tracker.
        /// </summary>
        private ERespondentEntities _context;
        /// <summary>
        /// Set by CreateReport and OpenReport; ItemChange, SetProperty, Save and CancelChanges all
        /// read this field when they run, not a value captured earlier.
        /// </summary>
        private Version _currentVersion;
        /// <summary>
        /// Non-null only between CreateReport and the next Save or OpenReport; CancelChanges uses
        /// it to tell a new, unsaved report from an opened one.
        /// </summary>
        private Report _newReport;

        //Обертки для источников данных
        private ObservableListSource<Report> _reportSource = new ObservableListSource<Report>();
        private ObservableListSource<OKPO> _okpoSource = new ObservableListSource<OKPO>();
        /// <summary>
        /// These initial instances are replaced on every GetAllReport or GetAllOKPO call, so each
        /// field holds only the most recently returned list.
        /// </summary>
        private ObservableListSource<Version> _versionSource = new ObservableListSource<Version>();

        public ERespondentEntities Context
        {
            get
            {
                return _context;
            }
        }
      
        #region ctor    
        /// <summary>
        /// The connection string must be set before the first query opens the connection, which is
        /// why it comes before the Load calls.
        /// </summary>
        public DbAccess()
        {
            //Строка подключения из настроек
            _context = new ERespondentEntities();
            _context.Database.Connection.ConnectionString = Settings.Default.ConnectionDB;

            //Загрузка таблиц  без выборки
            _context.Reports.Load();
            // Loading Reports and Versions fills their Local views, which AddItem, RemoveItem and
            // OpenReport search instead of querying the database.
            _context.Versions.Load();
        }
        #endregion
        #endregion

        #region Processing Entities DbContext
        /// <summary>
        /// A single event can carry both lists, as a replace does; new items are added before old
        /// ones are removed.
        /// </summary>
        private void ProcessingEntities(NotifyCollectionChangedEventArgs e)
        {
            //Добавление объекта в контекст
            if (e.NewItems != null)
            {
                foreach (var obj in e.NewItems)
                {
                    AddItem(obj);
                }
            }

             //Удаление объекта из контекста
            if (e.OldItems != null)
            {
                foreach (var obj in e.OldItems)
                {
                    RemoveItem(obj);
                }
            }
        }

        /// <summary>
        /// Routes an item by runtime type to the matching local set; adding to Local marks the
        /// entity Added. An object of any other type is ignored.
        /// </summary>
        private void AddItem(object item)
        {
            //Добавление 
            var report = item as Report;
            if (report != null)
            {
                _context.Reports.Local.Add(report);
            }

            var version = item as Version;
            if (version != null)
            {
                _context.Versions.Local.Add(version);
            }

            var okpo = item as OKPO;
            if (okpo != null)
            {
                _context.OKPOes.Local.Add(okpo);
            }
        }

        /// <summary>
        /// Finds the tracked copy by key, or for OKPO by reference or record code, and removes it
        /// from Local, which marks it for deletion on the next SaveChanges. An item with no tracked
        /// match is ignored.
        /// </summary>
        private void RemoveItem(object item)
        {
            //Удаление
            var report = item as Report;
            if (report != null)
            {
                Report reportItem =
                    _context.Reports.Local
                        .Where(o => o.ReportId == report.ReportId)
                        .FirstOrDefault();
                if (reportItem != null)
                {
                    _context.Reports.Local.Remove(reportItem);
                    return;
                }
            }

            var version = item as Version;
            if (version != null)
            {
                Version versionItem =
                    _context.Versions.Local
                        .Where(o => o.VersionId == version.VersionId)
                        .FirstOrDefault();
                if (versionItem != null)
                {
                    // A version whose report still has other versions is removed on its own.
                    if (versionItem.Report.Versions.Count > 1)
                    {
                        _context.Versions.Local.Remove(versionItem);
                        return;
                    }

                    if (versionItem.Report.Versions.Count == 1)
                    {
                        // When this is the report's only version, the whole report is removed
                        // through RemoveReport, which comes back into this method on the Report
                        // branch.
                        RemoveReport(versionItem.Report);
                        return;
                    }
                }
            }

            var okpo = item as OKPO;
            if (okpo != null)
            {
                // A CodeRecord of 0 is never matched by code, so such a record is found only by
                // reference; a record with code 7 matches any tracked record with code 7.
                OKPO okpoItem =
                    _context.OKPOes.Local
                        .Where(o => o == okpo || (okpo.CodeRecord != 0 && o.CodeRecord == okpo.CodeRecord))
                        .FirstOrDefault();
                if (okpoItem != null)
                {
                    _context.OKPOes.Local.Remove(okpoItem);
                }
            }
        }

        //При удалении отчета должны удаляться связанные с этим отчетом строки в подчиненных таблицах.
        //Так как подчиненные таблицы привязаны к версии отчета, то необходимо найти последнюю версию данного отчета и удалить.
        //В таком случае отчет удалится вместе с подчиненными таблицами каскадом.
        //Если удаляется отчет, при этом существует несколько версий данного отчета, то удалится версия для данного отчета.
        #endregion

        #region Report
        private void _reportSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ProcessingEntities(e);
        }

        /// <summary>
        /// Reloads Reports and wraps the local binding list; the CollectionChanged handler makes
        /// adds and removes on the returned list go through ProcessingEntities.
        /// </summary>
        public ObservableListSource<Report> GetAllReport()
        {
            _context.Reports.Load();
            _reportSource = new ObservableListSource<Report>(_context.Reports.Local.ToBindingList());
            _reportSource.CollectionChanged += _reportSource_CollectionChanged;
            return _reportSource;
        }

        /// <summary>
        /// Filters the local reports with the given predicate; unlike the parameterless overload,
        /// no CollectionChanged handler is attached to this list.
        /// </summary>
        public ObservableListSource<Report> GetAllReport(Func<Report, bool> func)
        {
            _context.Reports.Load();
            _reportSource = new ObservableListSource<Report>(_context.Reports.Local.Where(func));
            return _reportSource;
        }

        public void RemoveReport(Report reportForDelete)
        {
            RemoveItem(reportForDelete);           
        }

        public void AddReport(Report reportForAdd)
        {
            AddItem(reportForAdd);
        }
        #endregion

        #region Version
        public void AddVersion(Version version)
        {
            AddItem(version);
        }

        public void RemoveVersion(Version version)
        {
            RemoveItem(version);
        }

        /// <summary>
        /// Queries the database rather than Local and returns the version with its sections and
        /// comments loaded; AsNoTracking keeps this graph out of the change tracker, so editing it
        /// creates no pending changes. First throws if no version has that id.
        /// </summary>
        public Version CopyVersion(Version version)
        {
            return _context.Versions
                 .Where(o => o.VersionId == version.VersionId)
                 .Include(c => c.Section1_TER)
                 .Include(c => c.Section2_MVT)
                 .Include(c => c.Section3_Plan)
                 .Include(c => c.Section3_Task)
                 .Include(c => c.Comments).AsNoTracking().First();
        }

        #endregion

        #region Okpo
        /// <summary>
        /// The duplicate check only sees OKPO entities already in the local cache, which GetAllOKPO
        /// fills by loading the table; a matching CodeOKPO there throws ApplicationException and
        /// nothing is added.
        /// </summary>
        public void AddOkpo(OKPO okpo)
        {
            if (_context.OKPOes.Local.FirstOrDefault(o => o.CodeOKPO == okpo.CodeOKPO) == null)
            {
                AddItem(okpo);      
            }
            else
            {
                throw new ApplicationException("Запись с таким кодом ОКПО уже существует.");
            }
        }

        /// <summary>
        /// Finds the record by its old code and copies the new values onto it; if no record has
        /// oldOkpo, nothing changes and no error is raised.
        /// </summary>
        public void UpdateOkpo(long oldOkpo, OKPO newOkpo)
        {
            // With the code unchanged, only the name is copied, so no duplicate check is needed.
            if(oldOkpo == newOkpo.CodeOKPO)
            {
                var currentOkpo =
                  _context.OKPOes.Local
                        .Where(o => o.CodeOKPO == oldOkpo).FirstOrDefault();
                if (currentOkpo != null)
                {
                    currentOkpo.NameOrganization = newOkpo.NameOrganization;
                }
            }
            else
            {
                // Changing the code to one another loaded record already uses throws before any
                // field is changed, so a failed update leaves the record as it was.
                if(_context.OKPOes.Local.Where(o => o.CodeOKPO == newOkpo.CodeOKPO).Count() > 0)
                {
                    throw new ApplicationException("Запись с таким кодом ОКПО уже существует.");
                }
                else
                {
                    var currentOkpo =
                    _context.OKPOes.Local
                        .Where(o => o.CodeOKPO == oldOkpo).FirstOrDefault();
                    if (currentOkpo != null)
                    {
                        currentOkpo.CodeOKPO = newOkpo.CodeOKPO;
                        currentOkpo.NameOrganization = newOkpo.NameOrganization;
                    }
                }
            }        
        }

        /// <summary>
        /// Same pattern as GetAllReport: load the table, wrap the local binding list, and route
        /// list adds and removes into the context.
        /// </summary>
        public ObservableListSource<OKPO> GetAllOKPO()
        {
            _context.OKPOes.Load();
            _okpoSource = new ObservableListSource<OKPO>(_context.OKPOes.Local.ToBindingList());
            _okpoSource.CollectionChanged += _okpoSource_CollectionChanged;
            return _okpoSource;
        }

        /// <summary>
        /// Filtered view of the loaded OKPO records; no CollectionChanged handler is attached here.
        /// </summary>
        public ObservableListSource<OKPO> GetAllOKPO(Func<OKPO, bool> func)
        {
            _context.OKPOes.Load();
            _okpoSource = new ObservableListSource<OKPO>(_context.OKPOes.Local.Where(func));
            return _okpoSource;
        }

        private void _okpoSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ProcessingEntities(e);                  
        }

        #endregion

        #region Destination Save
        public ObservableListSource<DestinationSave> GetDestinationSave()
        {
            _context.DestinationSaves.Load();
            // Lookup list sorted by CodeRecord, with no handler, so changes to it are not routed
            // into the context.
            return new ObservableListSource<DestinationSave>(_context.DestinationSaves.Local.ToBindingList().OrderBy(order => order.CodeRecord));
        }
        #endregion

        #region Type Fuel Energy
        public ObservableListSource<TypeFuelEnergy> GetTypeFuelEnergy()
        {
            _context.TypeFuelEnergies.Load();
            return new ObservableListSource<TypeFuelEnergy>(_context.TypeFuelEnergies.Local.ToBindingList().OrderBy(order => order.CodeRecord));
        }
        #endregion

        #region Create Report
        /// <summary>
        /// Builds a new report with one version, adds both to the context as pending inserts, and
        /// returns the version plus bindable lists and single items for each section. Nothing is
        /// saved here.
        /// </summary>
        public Version CreateReport(string okpo, string nameOrganization, string year, string quarter, out BindingList<Section1_TER>[] bindingCollectionS1, out BindingList<Section2_MVT>[] bindingCollectionS2,
                                                        out Section3_Plan planItem, out Section3_Task taskItem, out Comment comment)
        {
            #region Report, Version
            // Convert.ToInt64, ToInt16 and ToByte throw on non-numeric or out-of-range text, so
            // bad input fails before anything is added to the context; for example, a quarter of
            // "300" overflows a byte.
            _newReport = new Report()
            {
                KodOrganization = Convert.ToInt64(okpo),
                NameOrganization = nameOrganization,
                Status = "Формирование",
                Year = Convert.ToInt16(year),
                Quarter = Convert.ToByte(quarter),
                Edit = DateTime.Now,
                Period = 1
            };

            _currentVersion = new Version()
            {
                Report = _newReport,
                DateEdit = DateTime.Now,
                DateLastEdit = DateTime.Now,
                Status = "Формирование",
                ControlFunction = "Не пройден"
            };

            // Adding to Local marks both entities Added; they are removed again only by
            // CancelChanges or written by Save.
            _context.Reports.Local.Add(_newReport);
            _context.Versions.Local.Add(_currentVersion);
            #endregion  

            #region s1(prz1, prz2, prz3), s2(prz1, prz2, prz3)
            // Each section is split into three lists by PRZ1 value 1, 2 and 3; each handler passes
            // the matching PropertyReportRow so rows added to that list get the same PRZ1.
            BindingList<Section1_TER> s1_prz1 =
                new BindingList<Section1_TER>(_currentVersion.Section1_TER.ToBindingList().Where(o => o.PRZ1 == 1).ToList());
            s1_prz1.ListChanged += (sender, e) =>
            {
                BindingList<Section1_TER> sectionBindingList = (BindingList<Section1_TER>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ1, e);
            };

            BindingList<Section1_TER> s1_prz2 =
                new BindingList<Section1_TER>(_currentVersion.Section1_TER.ToBindingList().Where(o => o.PRZ1 == 2).ToList());
            s1_prz2.ListChanged += (sender, e) =>
            {
                BindingList<Section1_TER> sectionBindingList = (BindingList<Section1_TER>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ2, e);
            };

            BindingList<Section1_TER> s1_prz3 =
                new BindingList<Section1_TER>(_currentVersion.Section1_TER.ToBindingList().Where(o => o.PRZ1 == 3).ToList());
            s1_prz3.ListChanged += (sender, e) =>
            {
                BindingList<Section1_TER> sectionBindingList = (BindingList<Section1_TER>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ3, e);
            };

            BindingList<Section2_MVT> s2_prz1 =
                new BindingList<Section2_MVT>(_currentVersion.Section2_MVT.ToBindingList().Where(o => o.PRZ1 == 1).ToList());
            s2_prz1.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section2_MVT>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ1, e);
            };

            BindingList<Section2_MVT> s2_prz2 =
                new BindingList<Section2_MVT>(_currentVersion.Section2_MVT.ToBindingList().Where(o => o.PRZ1 == 2).ToList());
            s2_prz2.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section2_MVT>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ2, e);
            };

            BindingList<Section2_MVT> s2_prz3 =
                new BindingList<Section2_MVT>(_currentVersion.Section2_MVT.ToBindingList().Where(o => o.PRZ1 == 3).ToList());
            s2_prz3.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section2_MVT>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ3, e);
            };
            #endregion

            #region BindingCollectionS1
            // Array index 0, 1 and 2 holds the lists for PRZ1 values 1, 2 and 3.
            bindingCollectionS1 = new BindingList<Section1_TER>[3];
            bindingCollectionS1[0] = s1_prz1;
            bindingCollectionS1[1] = s1_prz2;
            bindingCollectionS1[2] = s1_prz3;
            #endregion

            #region BindingCollectionS2
            bindingCollectionS2 = new BindingList<Section2_MVT>[3];
            bindingCollectionS2[0] = s2_prz1;
            bindingCollectionS2[1] = s2_prz2;
            bindingCollectionS2[2] = s2_prz3;           
            #endregion

            #region Plan
            // Reuses the first existing plan, or creates one and attaches it, so the caller always
            // gets a plan that belongs to the version; task and comment below follow the same
            // rule.
            planItem = _currentVersion.Section3_Plan.FirstOrDefault();
            if (planItem == null)
            {
                planItem = new Section3_Plan();
                _currentVersion.Section3_Plan.Add(planItem);
            }
            #endregion

            #region Task
            taskItem = _currentVersion.Section3_Task.FirstOrDefault();
            if (taskItem == null)
            {
                taskItem = new Section3_Task();
                _currentVersion.Section3_Task.Add(taskItem);
            }
            #endregion

            #region Comment
            comment = _currentVersion.Comments.FirstOrDefault();
            if (comment == null)
            {
                comment = new Comment();
                _currentVersion.Comments.Add(comment);
            }
            #endregion
            return _currentVersion;
        }
        #endregion

        #region Open Report

        /// <summary>
        /// Makes an existing version current and returns the same set of lists and items as
        /// CreateReport, with section rows sorted by RowIndex.
        /// </summary>
        public Version OpenReport(int idVersion, out BindingList<Section1_TER>[] bindingCollectionS1, out BindingList<Section2_MVT>[] bindingCollectionS2,
                                                            out Section3_Plan planItem, out Section3_Task taskItem, out Comment comment)
        {
            #region Version, DestinationSave
            _context.Versions.Load();
            _context.DestinationSaves.Load();
            // idVersion must match a loaded version; otherwise _currentVersion is null and
            // building the section lists below throws.
            _currentVersion = _context.Versions.Local.FirstOrDefault(o => o.VersionId == idVersion);
            // Clearing this means CancelChanges will no longer remove a report created before this
            // call.
            _newReport = null;
            #endregion

            #region s1(prz1, prz2, prz3), s2(prz1, prz2, prz3)
            // Lists handed out by earlier calls keep their handlers, and ItemChange reads
            // _currentVersion when an event fires, so those lists then act on this version.
            BindingList<Section1_TER> s1_prz1 = new BindingList<Section1_TER>(_currentVersion.Section1_TER.ToBindingList().Where(o => o.PRZ1 == 1).OrderBy(col => col.RowIndex).ToList());
            s1_prz1.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section1_TER>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ1, e);
            };

            BindingList<Section1_TER> s1_prz2 = new BindingList<Section1_TER>(_currentVersion.Section1_TER.ToBindingList().Where(o => o.PRZ1 == 2).OrderBy(col => col.RowIndex).ToList());
            s1_prz2.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section1_TER>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ2, e);
            };

            BindingList<Section1_TER> s1_prz3 = new BindingList<Section1_TER>(_currentVersion.Section1_TER.ToBindingList().Where(o => o.PRZ1 == 3).OrderBy(col => col.RowIndex).ToList());
            s1_prz3.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section1_TER>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ3, e);
            };

            BindingList<Section2_MVT> s2_prz1 = new BindingList<Section2_MVT>(_currentVersion.Section2_MVT.ToBindingList().Where(o => o.PRZ1 == 1).OrderBy(col => col.RowIndex).ToList());
            s2_prz1.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section2_MVT>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ1, e);
            };

            BindingList<Section2_MVT> s2_prz2 = new BindingList<Section2_MVT>(_currentVersion.Section2_MVT.ToBindingList().Where(o => o.PRZ1 == 2).OrderBy(col => col.RowIndex).ToList());
            s2_prz2.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section2_MVT>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ2, e);
            };

            BindingList<Section2_MVT> s2_prz3 = new BindingList<Section2_MVT>(_currentVersion.Section2_MVT.ToBindingList().Where(o => o.PRZ1 == 3).OrderBy(col => col.RowIndex).ToList());
            s2_prz3.ListChanged += (sender, e) =>
            {
                var sectionBindingList = (BindingList<Section2_MVT>)sender;
                ItemChange(sectionBindingList, DbAccess.PropertyReportRow.PRZ3, e);
            };
            #endregion

            #region BindingCollectionS1
            bindingCollectionS1 = new BindingList<Section1_TER>[3];
            bindingCollectionS1[0] = s1_prz1;
            bindingCollectionS1[1] = s1_prz2;
            bindingCollectionS1[2] = s1_prz3;
            #endregion

            #region BindingCollectionS2
            bindingCollectionS2 = new BindingList<Section2_MVT>[3];
            bindingCollectionS2[0] = s2_prz1;
            bindingCollectionS2[1] = s2_prz2;
            bindingCollectionS2[2] = s2_prz3;
            #endregion

            #region Plan
            planItem = _currentVersion.Section3_Plan.FirstOrDefault();
            if (planItem == null)
            {
                planItem = new Section3_Plan();
                _currentVersion.Section3_Plan.Add(planItem);
            }
            #endregion

            #region Task
            taskItem = _currentVersion.Section3_Task.FirstOrDefault();
            if (taskItem == null)
            {
                taskItem = new Section3_Task();
                _currentVersion.Section3_Task.Add(taskItem);
            }
            #endregion

            #region Comment
            comment = _currentVersion.Comments.FirstOrDefault();
            if (comment == null)
            {
                comment = new Comment();
                _currentVersion.Comments.Add(comment);
            }
            #endregion
            return _currentVersion;
        }
        #endregion

        #region Change Collection

        /// <summary>
        /// Only ItemAdded and ItemDeleted are handled; other list changes, such as edits to a row's
        /// fields, change the entity directly and need no mirroring.
        /// </summary>
        private void ItemChange(BindingList<Section1_TER> list, PropertyReportRow property, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                // Rows in the list that the version does not yet hold for this PRZ1 value; for
                // example, with rows A and B under PRZ1 2 and C added to that list, the result is
                // C alone.
                var itemsAdded = list.Except
                    (
                        _currentVersion.Section1_TER.Where(o => o.PRZ1 == (byte)property)
                    );
                // Exactly one new row is expected per ItemAdded event; any other count throws and
                // nothing is added.
                if (itemsAdded.Count() != 1) throw new Exception("Ошибка изменения коллекции! Количество элементов для добавления: " + itemsAdded.Count() + ". Ожидался 1 элемент.");
                var addedItem = itemsAdded.FirstOrDefault();
                // The new row takes the organization code of the version's report before it is
                // attached.
                addedItem.KodOrganization = _currentVersion.Report.KodOrganization;
                // Sets PRZ1 and the Version reference on the row, so it joins the version with the
                // value of the list it was added to.
                var section = ChoiceProperty(addedItem, property);
                _currentVersion.Section1_TER.Add(section);
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                // Rows the version holds for this PRZ1 value but the list no longer contains;
                // exactly one is expected.
                var itemsDeleted = _currentVersion.Section1_TER.Where(o => o.PRZ1 == (byte)property).Except(list);
                if (itemsDeleted.Count() != 1) throw new Exception("Ошибка изменения коллекции! Количество элементов для удаления: " + itemsDeleted.Count() + ". Ожидался 1 элемент.");
                var section = itemsDeleted.FirstOrDefault();
                if (section != null)
                {
                    // Removing from Local marks the row for deletion on the next SaveChanges.
                    _context.Section1_TER.Local.Remove(section);
                }
            }
        }

        /// <summary>
        /// Same add and delete mirroring as the Section1_TER overload, applied to Section2_MVT rows
        /// and their set.
        /// </summary>
        private void ItemChange(BindingList<Section2_MVT> list, PropertyReportRow property, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                var itemsAdded = list.Except
                    (
                        _currentVersion.Section2_MVT.Where(o => o.PRZ1 == (byte)property)
                    );
                if (itemsAdded.Count() != 1) throw new Exception("Ошибка изменения коллекции! Количество элементов для добавления: " + itemsAdded.Count() + ". Ожидался 1 элемент.");
                var addedItem = itemsAdded.FirstOrDefault();
                addedItem.KodOrganization = _currentVersion.Report.KodOrganization;
                var section = ChoiceProperty(addedItem, property);
                _currentVersion.Section2_MVT.Add(section);
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                var itemsDeleted = _currentVersion.Section2_MVT.Where(o => o.PRZ1 == (byte)property).Except(list);
                if (itemsDeleted.Count() != 1) throw new Exception("Ошибка изменения коллекции! Количество элементов для удаления: " + itemsDeleted.Count() + ". Ожидался 1 элемент.");
                var section = itemsDeleted.FirstOrDefault();
                if (section != null)
                {
                    _context.Section2_MVT.Local.Remove(section);
                }
            }
        }

        #endregion

        #region Choice/Reflections property
        /// <summary>
        /// Maps the enum to the PRZ1 value as text; SetProperty parses it back to a byte, so PRZ2
        /// stores 2.
        /// </summary>
        private T ChoiceProperty<T>(T item, PropertyReportRow property) where T : class
        {
            switch (property)
            {
                case PropertyReportRow.PRZ1:
                    {
                        item = SetProperty(item, "PRZ1", "1");
                        break;
                    }
                case PropertyReportRow.PRZ2:
                    {
                        item = SetProperty(item, "PRZ1", "2");
                        break;
                    }
                case PropertyReportRow.PRZ3:
                    {
                        item = SetProperty(item, "PRZ1", "3");
                        break;
                    }
            }
            return item;
        }

        /// <summary>
        /// T must have a PRZ1 property of type byte and a Version property that accepts a Version;
        /// if either is missing, GetProperty returns null and SetValue throws.
        /// </summary>
        private T SetProperty<T>(T item, string property, string value) where T : class
        {
            PropertyInfo propertyInfo = typeof(T).GetProperty(property);
            PropertyInfo versionProperty = typeof(T).GetProperty("Version");
            propertyInfo.SetValue(item, byte.Parse(value), null);
            // Assigning Version links the row to the current version as well as setting PRZ1.
            versionProperty.SetValue(item, _currentVersion, null);
            return item;
        }

        /// <summary>
        /// Each value equals the PRZ1 byte stored on a row, which ItemChange relies on when it
        /// casts the enum with (byte).
        /// </summary>
        private enum PropertyReportRow
        {
            PRZ1 = 1, PRZ2 = 2, PRZ3 = 3
        }
        #endregion

        #region Save, Check, Cancel Changes
        /// <summary>
        /// True if any tracked entity is added, modified or deleted, including the pending inserts
        /// from CreateReport.
        /// </summary>
        public bool HasChanges()
        {
            return _context.ChangeTracker.HasChanges();
        }
        public void Save()
        {
            if (_currentVersion != null)
            {
                // The edit time is stamped just before saving, so it counts as a change in the
                // same SaveChanges.
                _currentVersion.DateLastEdit = DateTime.Now;
            }
            _context.SaveChanges();          
            // Cleared only after SaveChanges returns; if saving throws, the new report stays
            // pending and CancelChanges can still undo it.
            _newReport = null;
        }

        public void CancelChanges()
        {
            // This only undoes a report made with CreateReport and not yet saved; Save and
            // OpenReport clear _newReport. Other pending edits stay in the context.
            if (_currentVersion != null && _newReport != null)
            {
                // Both entities are still in Added state here, so DbSet.Remove detaches them
                // instead of scheduling deletes.
                _context.Versions.Remove(_currentVersion);
                _context.Reports.Remove(_newReport);
            }
        }
        #endregion

    }
}
