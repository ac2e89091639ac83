-- The database schema, run once on a new file (see DatabaseManager.UpdateSchema).
create table Settings (Name text primary key, Value text);
create table Stats (StatsId integer primary key, Kind text not null, Time datetime not null, Data text);

create table Credentials (UserId integer primary key, UserName text not null, Password text, IsDefault boolean not null default 0);
create table TargetFilters (TargetFilterId integer primary key, IsInclude boolean not null default 1, Pattern text not null);

-- Kind: Local (made in the console), Library (from the package library) or AutoDeploy (the local copy of an approved library version);
-- PackageVersionId: the library version of a Library or AutoDeploy row
create table Packages (PackageId integer primary key, Name text not null, Path text, PackageDefinitionId integer, RunAs text, Kind text not null default 'Local',
  PackageVersionId integer, IsShared boolean not null default 0);
create table PackageDefinitions (PackageDefinitionId integer primary key, Timeout integer, CopyMode text, ScanAfterDeployment boolean, InventoryScanProfileId integer);
create table PackageSteps (PackageStepId integer primary key, PackageDefinitionId integer not null, Position integer not null, Type text not null default 'Install',
  Title text, IsEnabled boolean not null default 1, File text, Parameters text, SuccessCodes text not null default '0', NestedPackageId integer);

create table Deployments (DeploymentId integer primary key, PackageId integer, PackageDefinitionId integer, PackageName text, PackagePath text,
  ScheduleId integer, UserId integer, RunAs text, SendNotify integer, IsRetryDeployment boolean not null default 0,
  Status text not null default 'Pending', Created datetime, Started datetime, Finished datetime, Modified datetime);
create table DeploymentComputers (DeploymentComputerId integer primary key, DeploymentId integer not null, Name text not null, Stage text not null default 'Ready',
  Error text, Started datetime, Ended datetime, IsReconnecting boolean not null default 0);
create table DeploymentComputerSteps (DeploymentComputerStepId integer primary key, DeploymentComputerId integer not null, Number text, Title text,
  ReturnCode integer, Started datetime, Finished datetime, Error text, IsFailed boolean, OutputFile text, CopyBytesPerSecond integer,
  CopyPercent integer, Note text, NestedPackageId integer);
create table DeploymentNestedPackages (DeploymentId integer not null, NestedPackageId integer not null, unique (DeploymentId, NestedPackageId));
create table ComputerOperatingSystems (Name text primary key, Version text, Architecture integer, Type integer);

create table ScheduleComputers (ScheduleComputerId integer primary key, ScheduleId integer not null, Name text not null, SuccessCount integer, FailCount integer);

-- Schedules
create table Schedules (ScheduleId integer primary key, Name text, LastError text);
-- Kind: Once (at StartTime), Repeat (at StartTime and every Interval 'd.hh:mm:ss' after it) or Heartbeat (no time)
create table ScheduleTriggers (ScheduleTriggerId integer primary key, ScheduleId integer not null, Kind text not null default 'Once', StartTime datetime, Interval text);
-- Auto deploy: LibraryName; approval sets CurrentVersionId and PackageId (the AutoDeploy row)
create table SchedulePackages (SchedulePackageId integer primary key, ScheduleId integer not null, PackageId integer, Position integer not null default 0,
  LibraryName text, CurrentVersionId integer);

-- Notification mail
-- The mail a finished deployment sends when its SendNotify names a row; recipient lists are separated by commas
create table DetailReportDefinitions (DetailReportDefinitionId integer primary key, Recipients text, CcRecipients text, BccRecipients text,
  Subject text, EmailBody text, FileFormat text not null default 'Pdf', SendOnlyOnChange boolean not null default 0,
  DoNotSendForRetryQueue boolean not null default 0, ComputerFilter text not null default 'All', ComputerSort text not null default 'None',
  ComputerSortAscending boolean not null default 1);

-- Retry queue
create table RetryQueueComputers (RetryQueueComputerId integer primary key, Name text not null unique collate nocase, LastTry datetime);
create table RetryQueuePackages (RetryQueuePackageId integer primary key, RetryQueueComputerId integer not null, PackageId integer, DeploymentId integer,
  Created datetime not null, IsRunning boolean not null default 0);

-- Package library
create table PackageVersions (PackageVersionId integer primary key, Name text not null, Version text not null, Released datetime not null);

-- Shared packages
-- Source: the console's file; Modified: its last write time (ticks)
create table SharedPackages (SharedPackageId integer primary key, Source text not null, Modified integer not null, Name text not null, Definition text);

-- Spiceworks
create table SpiceworksGroups (SpiceworksGroupId integer primary key, CollectionId integer not null unique, Name text);
create table SpiceworksComputers (SpiceworksComputerId integer primary key, CollectionId integer not null, Name text not null);

-- Package files and variables
create table FileDetails (FileDetailId integer primary key, FilePath text not null unique, FileExists boolean, FileSize integer, FileModified datetime,
  FileVersion text, NeedsExistsRefresh boolean not null default 1, NeedsDetailsRefresh boolean not null default 1);
create table SystemVariables (SystemVariableId integer primary key, Name text not null unique collate nocase, Value text);
create table CustomVariables (CustomVariableId integer primary key, Name text not null unique collate nocase, Value text);
