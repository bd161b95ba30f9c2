-- Schema of the program's database: tables and columns in entity property order.
-- The SQLite stand-in runs it to create a missing database file.
CREATE TABLE [Comments] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ReportId] int,
    [VersionId] int,
    [FIO] nvarchar,
    [NumbetPhone] nvarchar,
    [Email] nvarchar,
    FOREIGN KEY ([ReportId]) REFERENCES [Reports]([ReportId]) ON DELETE CASCADE,
    FOREIGN KEY ([VersionId]) REFERENCES [Version]([VersionId]) ON DELETE CASCADE
);
CREATE TABLE [DestinationSave] (
    [CodeRecord] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CodeDirection] int,
    [DestinationsSave] nvarchar,
    [Unit] nvarchar
);
CREATE TABLE [Log] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [date] datetime,
    [levelError] nvarchar,
    [message] nvarchar,
    [loggerName] nvarchar,
    [exceptionMessage] nvarchar,
    [exceptionStackTrace] nvarchar
);
CREATE TABLE [OKPO] (
    [CodeOKPO] bigint,
    [NameOrganization] nvarchar,
    [CodeRecord] INTEGER PRIMARY KEY AUTOINCREMENT
);
CREATE TABLE [Reports] (
    [ReportId] INTEGER PRIMARY KEY AUTOINCREMENT,
    [KodOrganization] bigint,
    [NameOrganization] nvarchar,
    [Year] smallint,
    [Quarter] tinyint,
    [Period] tinyint,
    [Edit] datetime,
    [Status] nvarchar
);
CREATE TABLE [Section1_TER] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ReportId] int,
    [VersionId] int,
    [KodOrganization] bigint,
    [PRZ1] tinyint,
    [PRZ2] tinyint,
    [PRZ3] tinyint,
    [KodNapr] int,
    [NumbEvent] nvarchar,
    [NameMeropr] nvarchar,
    [DateIntro] datetime,
    [VolumeIntro] decimal(18,2),
    [ActualSaving] decimal(18,2),
    [AllCost] decimal(18,2),
    [NatBudgetFinance] decimal(18,2),
    [InvestmentFunds] decimal(18,2),
    [NationalBudget] decimal(18,2),
    [LocalBudget] decimal(18,2),
    [Organization] decimal(18,2),
    [Credit] decimal(18,2),
    [Other] decimal(18,2),
    [RowIndex] int,
    FOREIGN KEY ([ReportId]) REFERENCES [Reports]([ReportId]) ON DELETE CASCADE,
    FOREIGN KEY ([VersionId]) REFERENCES [Version]([VersionId]) ON DELETE CASCADE
);
CREATE TABLE [Section2_MVT] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ReportId] int,
    [VersionId] int,
    [KodOrganization] bigint,
    [PRZ1] tinyint,
    [PRZ2] tinyint,
    [PRZ3] tinyint,
    [KodNapr] int,
    [NumbEvent] nvarchar,
    [NameMeropr] nvarchar,
    [DateIntro] datetime,
    [KodFuelBefore] int,
    [KodFuelAfter] int,
    [VolumeIntro] decimal(18,2),
    [UsingMVT] decimal(18,2),
    [AllCosts] decimal(18,2),
    [NatBudgetFinance] decimal(18,2),
    [InvestmentFunds] decimal(18,2),
    [NationalBudget] decimal(18,2),
    [LocalBudget] decimal(18,2),
    [Organization] decimal(18,2),
    [Credit] decimal(18,2),
    [Other] decimal(18,2),
    [RowIndex] int,
    FOREIGN KEY ([ReportId]) REFERENCES [Reports]([ReportId]) ON DELETE CASCADE,
    FOREIGN KEY ([VersionId]) REFERENCES [Version]([VersionId]) ON DELETE CASCADE
);
CREATE TABLE [Section3_Plan] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ReportId] int,
    [VersionId] int,
    [KodOrganization] bigint,
    [Plan1] decimal(18,2),
    [Fact1] decimal(18,2),
    [Complete1] real,
    [Plan2] decimal(18,2),
    [Fact2] decimal(18,2),
    [Complete2] real,
    [Plan3] decimal(18,2),
    [Fact3] decimal(18,2),
    [Complete3] real,
    [Plan4] decimal(18,2),
    [Fact4] decimal(18,2),
    [Complete4] real,
    FOREIGN KEY ([ReportId]) REFERENCES [Reports]([ReportId]) ON DELETE CASCADE,
    FOREIGN KEY ([VersionId]) REFERENCES [Version]([VersionId]) ON DELETE CASCADE
);
CREATE TABLE [Section3_ReasonFailure] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [idReport] int,
    [idVersion] int,
    [NumberEventProgramm] nvarchar,
    [NameEvent] nvarchar,
    [ReasonFailEvent] nvarchar,
    FOREIGN KEY ([idReport]) REFERENCES [Reports]([ReportId]) ON DELETE CASCADE,
    FOREIGN KEY ([idVersion]) REFERENCES [Version]([VersionId]) ON DELETE CASCADE
);
CREATE TABLE [Section3_Task] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ReportId] int,
    [VersionId] int,
    [YearTask] decimal(18,2),
    [InFact] decimal(18,2),
    [TargetYear] decimal(18,2),
    [TargetFact] decimal(18,2),
    FOREIGN KEY ([ReportId]) REFERENCES [Reports]([ReportId]) ON DELETE CASCADE,
    FOREIGN KEY ([VersionId]) REFERENCES [Version]([VersionId]) ON DELETE CASCADE
);
CREATE TABLE [sysdiagrams] (
    [name] nvarchar NOT NULL,
    [principal_id] int NOT NULL,
    [diagram_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [version] int,
    [definition] varbinary
);
CREATE TABLE [Ticket] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [idReport] int,
    [idVersion] int,
    [Period] nvarchar,
    [Okpo] nvarchar,
    [FinalResultAsBoolean] bit,
    [FinalResult] nvarchar,
    [DateProcessing] datetime,
    [DetalizationValue] nvarchar,
    [OrgName] nvarchar,
    [Phone] nvarchar,
    FOREIGN KEY ([idReport]) REFERENCES [Reports]([ReportId]) ON DELETE CASCADE,
    FOREIGN KEY ([idVersion]) REFERENCES [Version]([VersionId]) ON DELETE CASCADE
);
CREATE TABLE [TypeFuelEnergy] (
    [CodeRecord] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CodeTypeFuel] int,
    [TypeFuel] nvarchar
);
CREATE TABLE [Version] (
    [VersionId] INTEGER PRIMARY KEY AUTOINCREMENT,
    [ReportId] int NOT NULL,
    [DateEdit] datetime,
    [DateLastEdit] datetime,
    [Status] nvarchar,
    [ControlFunction] nvarchar,
    [Agree] datetime,
    FOREIGN KEY ([ReportId]) REFERENCES [Reports]([ReportId]) ON DELETE CASCADE
);
-- Reference lists a new database starts with.
INSERT INTO [TypeFuelEnergy] ([CodeTypeFuel], [TypeFuel]) VALUES
    (100, 'Природный газ'), (200, 'Мазут топочный'), (300, 'Уголь каменный'), (400, 'Торф топливный'),
    (500, 'Дрова'), (600, 'Электрическая энергия'), (700, 'Тепловая энергия');
INSERT INTO [DestinationSave] ([CodeDirection], [DestinationsSave], [Unit]) VALUES
    (1100, 'Внедрение энергоэффективного оборудования', 'шт.'),
    (1200, 'Оптимизация систем теплоснабжения', 'Гкал'),
    (1400, 'Модернизация систем освещения', 'шт.'),
    (1500, 'Использование местных видов топлива', 'т у.т.');
