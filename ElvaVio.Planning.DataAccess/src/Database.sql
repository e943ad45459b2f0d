-- Schema of the Planning element cache (a SQLite file per user and instance), run by
-- ElementDatabaseHelper.CreateDatabase. Tables and columns follow the entity classes of PlanningDbContext.
CREATE TABLE IF NOT EXISTS [Entity] (
    [Id] TEXT NOT NULL PRIMARY KEY,
    [RelatedEntityId] TEXT NULL,
    [Type] INTEGER NOT NULL,
    [CustomEntityType] INTEGER NULL,
    [Name] VARCHAR(64) NOT NULL,
    [SequenceNumber] INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [Element] (
    [Id] VARCHAR(128) NOT NULL,
    [EntityId] TEXT NOT NULL,
    [Name] VARCHAR(2048) NOT NULL,
    [ShortName] VARCHAR(64) NULL,
    [UniqueName] VARCHAR(2048) NULL,
    [Description] VARCHAR(2048) NULL,
    [Code] VARCHAR(2048) NULL,
    [Type] INTEGER NULL,
    [ParentId] TEXT NULL,
    [IsRestricted] BIT NOT NULL DEFAULT 0,
    [SortOrder] INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY ([Id], [EntityId]),
    FOREIGN KEY ([EntityId]) REFERENCES [Entity] ([Id])
);

CREATE TABLE IF NOT EXISTS [Stratum] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [StratumId] VARCHAR(128) NULL,
    [Code] VARCHAR(64) NOT NULL,
    [Name] VARCHAR(255) NOT NULL,
    [ShortName] VARCHAR(255) NOT NULL,
    [ParentId] TEXT NULL
);

CREATE TABLE IF NOT EXISTS [InstanceProperties] (
    [Id] VARCHAR(128) NOT NULL PRIMARY KEY,
    [DefaultVersionId] TEXT NULL,
    [DefaultStratumId] TEXT NULL,
    [IsCustomCalendar] BIT NOT NULL DEFAULT 0,
    [LastUpdated] DATETIME NULL
);

CREATE TABLE IF NOT EXISTS [LevelProperties] (
    [ElementId] VARCHAR(128) NOT NULL,
    [EntityId] TEXT NOT NULL,
    [Currency] VARCHAR(8) NULL,
    [WorkflowStatus] INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY ([ElementId], [EntityId])
);

CREATE TABLE IF NOT EXISTS [PeriodProperties] (
    [ElementId] VARCHAR(128) NOT NULL,
    [EntityId] VARCHAR(128) NOT NULL,
    [StartDate] DATETIME NOT NULL,
    [EndDate] DATETIME NOT NULL,
    [TimeSlot] INTEGER NOT NULL,
    [StratumId] VARCHAR(128) NULL,
    [EncodedTimePeriod] VARCHAR(10) NULL,
    [LegacyTimeId] VARCHAR(128) NULL,
    [LegacySheetTimeId] VARCHAR(10) NULL,
    PRIMARY KEY ([ElementId], [EntityId])
);

CREATE TABLE IF NOT EXISTS [VersionProperties] (
    [ElementId] VARCHAR(128) NOT NULL,
    [EntityId] VARCHAR(128) NOT NULL,
    [StartVersion] VARCHAR(64) NULL,
    [LeftScroll] VARCHAR(64) NULL,
    [StartScroll] VARCHAR(64) NULL,
    [StartPlan] VARCHAR(64) NULL,
    [EndVersion] VARCHAR(64) NULL,
    [EndPlan] VARCHAR(64) NULL,
    [IsActualsVersion] BIT NOT NULL DEFAULT 0,
    PRIMARY KEY ([ElementId], [EntityId])
);

-- The single row of instance properties that the cache handlers read and update.
INSERT OR IGNORE INTO [InstanceProperties] ([Id], [DefaultVersionId], [DefaultStratumId], [IsCustomCalendar], [LastUpdated])
VALUES ('1', NULL, NULL, 0, NULL);
