-- Install script for the tables, the function and the stored procedures that
-- Mediachase.Velbero.Data (004) and Mediachase.Velbero.Core (003) read and call by name.
-- Run it once against an empty Microsoft SQL Server database (2005 or later), before first use:
--     sqlcmd -S <server> -d <database> -E -i Install.sql
-- Meta class tables and their mc_<table>Insert/Update/Delete/Select procedures are made by the code
-- itself at run time, as are the tempsp_* procedures; they are not created here.

SET ANSI_NULLS ON
SET QUOTED_IDENTIFIER ON
GO

---------------------------------------------------------------------------------------------------
-- Tables
---------------------------------------------------------------------------------------------------

-- Version stamp of the stored meta model (one row); SqlSerializer compares it with the loaded model.
CREATE TABLE [dbo].[mcmd_MetaModelVersionId] (
	[VersionId] uniqueidentifier NOT NULL
)
GO

-- Registered meta field types (mcmd_MetaFieldTypeRow).
CREATE TABLE [dbo].[mcmd_MetaFieldType] (
	[MetaFieldTypeId] int IDENTITY(1,1) NOT NULL,
	[Name] nvarchar(50) NULL,
	[FriendlyName] nvarchar(255) NULL,
	[McDataType] int NOT NULL,
	[XSViews] ntext NULL,
	[XSAttributes] ntext NULL,
	CONSTRAINT [PK_mcmd_MetaFieldType] PRIMARY KEY ([MetaFieldTypeId])
)
GO

-- Meta classes (mcmd_MetaClassRow).
CREATE TABLE [dbo].[mcmd_MetaClass] (
	[MetaClassId] int IDENTITY(1,1) NOT NULL,
	[Name] nvarchar(50) NULL,
	[FriendlyName] nvarchar(255) NULL,
	[PluralName] nvarchar(255) NULL,
	[TitleFieldName] nvarchar(50) NULL,
	[XSAttributes] ntext NULL,
	[XSValidators] ntext NULL,
	CONSTRAINT [PK_mcmd_MetaClass] PRIMARY KEY ([MetaClassId])
)
GO

-- Data source (primary and extended tables) of each meta class (mcmd_MetaClassDataSourceRow).
CREATE TABLE [dbo].[mcmd_MetaClassDataSource] (
	[MetaClassDataSourceId] int IDENTITY(1,1) NOT NULL,
	[MetaClassId] int NOT NULL,
	[PrimaryTable] nvarchar(50) NULL,
	[XSExtendedTables] ntext NULL,
	[XSConditions] ntext NULL,
	CONSTRAINT [PK_mcmd_MetaClassDataSource] PRIMARY KEY ([MetaClassDataSourceId])
)
GO

-- Meta fields of each meta class (mcmd_MetaFieldRow).
CREATE TABLE [dbo].[mcmd_MetaField] (
	[MetaFieldId] int IDENTITY(1,1) NOT NULL,
	[MetaClassId] int NOT NULL,
	[Name] nvarchar(50) NULL,
	[FriendlyName] nvarchar(255) NULL,
	[TypeName] nvarchar(50) NULL,
	[Nullable] bit NOT NULL,
	[DefaultValue] ntext NULL,
	[ReadOnly] bit NOT NULL,
	[XSDataSource] ntext NULL,
	[XSAttributes] ntext NULL,
	CONSTRAINT [PK_mcmd_MetaField] PRIMARY KEY ([MetaFieldId])
)
GO

-- Meta views (mcmd_MetaViewRow).
CREATE TABLE [dbo].[mcmd_MetaView] (
	[MetaViewId] int IDENTITY(1,1) NOT NULL,
	[MetaClassId] int NOT NULL,
	[Name] nvarchar(50) NULL,
	[Card] nvarchar(50) NULL,
	[FriendlyName] nvarchar(255) NULL,
	[XSAttributes] ntext NULL,
	[XSFilters] ntext NULL,
	[XSSorts] ntext NULL,
	[XSAvailableFields] ntext NULL,
	CONSTRAINT [PK_mcmd_MetaView] PRIMARY KEY ([MetaViewId])
)
GO

-- Field maps between two meta classes (mcmd_MetaFieldMapRow).
CREATE TABLE [dbo].[mcmd_MetaFieldMap] (
	[MetaFieldMapId] int IDENTITY(1,1) NOT NULL,
	[Name] nvarchar(50) NULL,
	[SrcMetaClassId] int NOT NULL,
	[DestMetaClassId] int NOT NULL,
	[XSReferences] ntext NULL,
	[XSElements] ntext NULL,
	CONSTRAINT [PK_mcmd_MetaFieldMap] PRIMARY KEY ([MetaFieldMapId])
)
GO

-- Items of enum meta types; Id is the item handle, given by the caller (mcmd_MetaEnumRow, schema sync).
CREATE TABLE [dbo].[mcmd_MetaEnum] (
	[Id] int NOT NULL,
	[TypeName] nvarchar(50) NULL,
	[FriendlyName] nvarchar(255) NULL,
	[OrderId] int NOT NULL,
	CONSTRAINT [PK_mcmd_MetaEnum] PRIMARY KEY ([Id])
)
GO

-- Selected items of multivalue enum fields, keyed by the field value's Guid (mcmd_SelectedEnumValueRow).
CREATE TABLE [dbo].[mcmd_SelectedEnumValue] (
	[SelectedEnumValueId] int IDENTITY(1,1) NOT NULL,
	[Key] uniqueidentifier NOT NULL,
	[TypeName] nvarchar(50) NULL,
	[Id] int NOT NULL,
	CONSTRAINT [PK_mcmd_SelectedEnumValue] PRIMARY KEY ([SelectedEnumValueId])
)
GO

-- Values of identifier fields (mcmd_MetaIdentifierRow); a duplicate value of one field breaks
-- IX_mcmd_MetaIdentifier, which the code reports as MetaIdentifierUniqueConstraintException.
CREATE TABLE [dbo].[mcmd_MetaIdentifier] (
	[IdentifierId] int IDENTITY(1,1) NOT NULL,
	[TypeName] nvarchar(50) NULL,
	[PeriodKey] varchar(10) NULL,
	[MetaClassName] nvarchar(50) NULL,
	[MetaFieldName] nvarchar(50) NULL,
	[Value] nvarchar(255) NULL,
	CONSTRAINT [PK_mcmd_MetaIdentifier] PRIMARY KEY ([IdentifierId])
)
GO

CREATE UNIQUE INDEX [IX_mcmd_MetaIdentifier] ON [dbo].[mcmd_MetaIdentifier] ([MetaClassName], [MetaFieldName], [Value])
GO

-- Targets of link fields (mcmd_MetaLinkRow).
CREATE TABLE [dbo].[mcmd_MetaLink] (
	[LinkId] int IDENTITY(1,1) NOT NULL,
	[MetaClassName] nvarchar(50) NULL,
	[MetaObjectId] int NULL,
	[Uid] nvarchar(255) NULL,
	CONSTRAINT [PK_mcmd_MetaLink] PRIMARY KEY ([LinkId])
)
GO

-- Files of file fields (mcmd_MetaFileRow); Body is written through SqlBlobStream (.WRITE), Length follows it.
CREATE TABLE [dbo].[mcmd_MetaFile] (
	[FileId] int IDENTITY(1,1) NOT NULL,
	[FileUID] uniqueidentifier NOT NULL,
	[FileName] nvarchar(255) NULL,
	[Body] varbinary(max) NULL,
	[Length] AS (CONVERT(int, ISNULL(DATALENGTH([Body]), 0))),
	CONSTRAINT [PK_mcmd_MetaFile] PRIMARY KEY ([FileId])
)
GO

-- Uploaded files not yet attached to a field (mcmd_TmpMetaFileRow, FileUtil).
CREATE TABLE [dbo].[mcmd_TmpMetaFile] (
	[TmpFileId] int IDENTITY(1,1) NOT NULL,
	[FileUID] uniqueidentifier NOT NULL,
	[FileName] nvarchar(255) NULL,
	[Body] varbinary(max) NULL,
	[Created] datetime NOT NULL CONSTRAINT [DF_mcmd_TmpMetaFile_Created] DEFAULT (GETDATE()),
	CONSTRAINT [PK_mcmd_TmpMetaFile] PRIMARY KEY ([TmpFileId])
)
GO

-- Content type by file extension; the row with an empty Extension is the fallback (mcmd_MetaFileContentTypeRow).
CREATE TABLE [dbo].[mcmd_MetaFileContentType] (
	[ContentTypeId] int NOT NULL,
	[Extension] nvarchar(10) NULL,
	[ContentTypeString] nvarchar(255) NULL,
	[FriendlyName] nvarchar(50) NULL,
	CONSTRAINT [PK_mcmd_MetaFileContentType] PRIMARY KEY ([ContentTypeId])
)
GO

-- Form layouts of 003 (mcweb_FormDocumentRow).
CREATE TABLE [dbo].[mcweb_FormDocument] (
	[FormDocumentId] int IDENTITY(1,1) NOT NULL,
	[MetaClassName] nvarchar(50) NULL,
	[FormDocumentName] nvarchar(50) NULL,
	[FormDocumentXml] ntext NULL,
	[MetaUITypeId] nvarchar(50) NULL,
	CONSTRAINT [PK_mcweb_FormDocument] PRIMARY KEY ([FormDocumentId])
)
GO

-- Meta view preferences of 003, per view and principal; a null PrincipalId is the view's default
-- (mcweb_MetaViewPreferenceRow).
CREATE TABLE [dbo].[mcweb_MetaViewPreference] (
	[MetaViewPreferenceId] int IDENTITY(1,1) NOT NULL,
	[MetaViewName] nvarchar(50) NULL,
	[PrincipalId] int NULL,
	[XSMetaViewPreference] ntext NULL,
	CONSTRAINT [PK_mcweb_MetaViewPreference] PRIMARY KEY ([MetaViewPreferenceId])
)
GO

-- Base rights of the security service (005): SecurityServiceInstaller registers the inheritable
-- ones on each secured class and relates its cls_<Class>_Rights table to this one by BaseRightUid.
CREATE TABLE [dbo].[mcweb_BaseRights] (
	[BaseRightUid] uniqueidentifier NOT NULL,
	[BaseRightName] nvarchar(50) NOT NULL,
	[FriendlyName] nvarchar(50) NOT NULL,
	[IsInheritable] bit NOT NULL,
	CONSTRAINT [PK_mcweb_BaseRights] PRIMARY KEY ([BaseRightUid])
)
GO

---------------------------------------------------------------------------------------------------
-- Data the code needs: the meta model version row and the built-in field types
-- (the names of MetaFieldType's constants; McDataType: Integer 0, DateTime 1, Guid 2, Double 3,
-- Currency 4, Boolean 5, String 6, File 7, Reference 9, ReferencedField 10, BackReference 11,
-- Enum 8, Card 12, Link 14, Aggregation 15).
---------------------------------------------------------------------------------------------------

INSERT INTO [dbo].[mcmd_MetaModelVersionId] ([VersionId]) VALUES (NEWID())

INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Guid', N'Guid', 2)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'DateTime', N'DateTime', 1)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Date', N'Date', 1)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Integer', N'Integer', 0)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Float', N'Float', 3)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Currency', N'Currency', 4)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'CheckboxBoolean', N'CheckboxBoolean', 5)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'DropDownBoolean', N'DropDownBoolean', 5)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Text', N'Text', 6)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'EMail', N'EMail', 6)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Url', N'Url', 6)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'LongText', N'LongText', 6)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Html', N'Html', 6)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'File', N'File', 7)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Image', N'Image', 7)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Reference', N'Reference', 9)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'ReferencedField', N'ReferencedField', 10)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'BackReference', N'BackReference', 11)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Card', N'Card', 12)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Link', N'Link', 14)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'Aggregation', N'Aggregation', 15)

-- The security service (005): the rights that Security names (RightCreate ... RightAdmin); the
-- enum RightValue of every right column, whose item ids are the values of Security.Rights
-- (None 1, Allow 2, Forbid 3), and the multivalue enum PrincipalType of the roles' PermittedTypes.
INSERT INTO [dbo].[mcweb_BaseRights] ([BaseRightUid], [BaseRightName], [FriendlyName], [IsInheritable]) VALUES (NEWID(), N'Create', N'Create', 1)
INSERT INTO [dbo].[mcweb_BaseRights] ([BaseRightUid], [BaseRightName], [FriendlyName], [IsInheritable]) VALUES (NEWID(), N'Read', N'Read', 1)
INSERT INTO [dbo].[mcweb_BaseRights] ([BaseRightUid], [BaseRightName], [FriendlyName], [IsInheritable]) VALUES (NEWID(), N'Write', N'Write', 1)
INSERT INTO [dbo].[mcweb_BaseRights] ([BaseRightUid], [BaseRightName], [FriendlyName], [IsInheritable]) VALUES (NEWID(), N'Delete', N'Delete', 1)
INSERT INTO [dbo].[mcweb_BaseRights] ([BaseRightUid], [BaseRightName], [FriendlyName], [IsInheritable]) VALUES (NEWID(), N'Admin', N'Admin', 1)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType]) VALUES (N'RightValue', N'RightValue', 8)
INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType], [XSAttributes]) VALUES (N'PrincipalType', N'PrincipalType', 8,
	N'<?xml version="1.0"?><AttributeCollection><Attr><Name>MultiValue</Name><Type>System.Boolean, mscorlib</Type><Value><boolean>true</boolean></Value></Attr></AttributeCollection>')
INSERT INTO [dbo].[mcmd_MetaEnum] ([Id], [TypeName], [FriendlyName], [OrderId]) VALUES (1, N'RightValue', N'None', 1)
INSERT INTO [dbo].[mcmd_MetaEnum] ([Id], [TypeName], [FriendlyName], [OrderId]) VALUES (2, N'RightValue', N'Allow', 2)
INSERT INTO [dbo].[mcmd_MetaEnum] ([Id], [TypeName], [FriendlyName], [OrderId]) VALUES (3, N'RightValue', N'Forbid', 3)
GO

---------------------------------------------------------------------------------------------------
-- Split: the items of a comma-separated list, trimmed, empty ones left out
-- (SelectCommandBuilder's IN lists, 005's principal and object lists).
---------------------------------------------------------------------------------------------------

CREATE FUNCTION [dbo].[Split]
	(@List nvarchar(max))
RETURNS @Items TABLE ([Item] nvarchar(4000))
AS
BEGIN
	DECLARE @Start int, @End int, @Item nvarchar(4000)
	SET @List = @List + N','
	SET @Start = 1
	WHILE @Start <= LEN(@List)
	BEGIN
		SET @End = CHARINDEX(N',', @List, @Start)
		SET @Item = LTRIM(RTRIM(SUBSTRING(@List, @Start, @End - @Start)))
		IF @Item <> N''
			INSERT INTO @Items ([Item]) VALUES (@Item)
		SET @Start = @End + 1
	END
	RETURN
END
GO

---------------------------------------------------------------------------------------------------
-- Procedures the code calls by name
---------------------------------------------------------------------------------------------------

-- Temporary procedures made by DataHelper.CheckTempSp: the names it finds, and removal of the old ones.
CREATE PROCEDURE [dbo].[mc_tempsp_List]
AS
BEGIN
	SET NOCOUNT ON
	SELECT [name] FROM sys.procedures WHERE [schema_id] = SCHEMA_ID(N'dbo') AND [name] LIKE N'tempsp[_]%'
END
GO

CREATE PROCEDURE [dbo].[mc_tempsp_Remove]
	@ExpirationDate datetime
AS
BEGIN
	SET NOCOUNT ON
	DECLARE @Name sysname, @Sql nvarchar(max)
	DECLARE Expired CURSOR LOCAL FAST_FORWARD FOR
		SELECT [name] FROM sys.procedures
		WHERE [schema_id] = SCHEMA_ID(N'dbo') AND [name] LIKE N'tempsp[_]%' AND [create_date] < @ExpirationDate
	OPEN Expired
	FETCH NEXT FROM Expired INTO @Name
	WHILE @@FETCH_STATUS = 0
	BEGIN
		SET @Sql = N'DROP PROCEDURE [dbo].' + QUOTENAME(@Name)
		EXEC (@Sql)
		FETCH NEXT FROM Expired INTO @Name
	END
	CLOSE Expired
	DEALLOCATE Expired
END
GO

-- Meta model version (SqlSerializer, SqlMetaModelStorageProvider).
CREATE PROCEDURE [dbo].[mc_mcmd_MetaModelVersionIdSelect]
AS
BEGIN
	SET NOCOUNT ON
	SELECT [VersionId] FROM [dbo].[mcmd_MetaModelVersionId]
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaModelVersionIdUpdate]
	@VersionId uniqueidentifier
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaModelVersionId] SET [VersionId] = @VersionId
END
GO

-- Temporary files (FileUtil): move one to mcmd_MetaFile, and remove the ones older than the date.
CREATE PROCEDURE [dbo].[mc_mcmd_TmpMetaFileMove]
	@FileUid uniqueidentifier
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaFile] ([FileUID], [FileName], [Body])
		SELECT [FileUID], [FileName], [Body] FROM [dbo].[mcmd_TmpMetaFile] WHERE [FileUID] = @FileUid
	DELETE FROM [dbo].[mcmd_TmpMetaFile] WHERE [FileUID] = @FileUid
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_TmpMetaFileCleanUp]
	@ExpiredDate datetime
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_TmpMetaFile] WHERE [Created] < @ExpiredDate
END
GO

-- Row procedures called through DataHelper.Select/Insert/Update/Delete: mc_<table><operation>,
-- one parameter per value the row class passes; Insert hands a generated key back in its OUTPUT parameter.

-- mcmd_MetaFieldType
CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldTypeSelect]
	@MetaFieldTypeId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT * FROM [dbo].[mcmd_MetaFieldType] WHERE [MetaFieldTypeId] = @MetaFieldTypeId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldTypeInsert]
	@MetaFieldTypeId int OUTPUT,
	@Name nvarchar(50),
	@FriendlyName nvarchar(255),
	@McDataType int,
	@XSViews ntext,
	@XSAttributes ntext
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaFieldType] ([Name], [FriendlyName], [McDataType], [XSViews], [XSAttributes])
	VALUES (@Name, @FriendlyName, @McDataType, @XSViews, @XSAttributes)
	SET @MetaFieldTypeId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldTypeUpdate]
	@MetaFieldTypeId int,
	@Name nvarchar(50),
	@FriendlyName nvarchar(255),
	@McDataType int,
	@XSViews ntext,
	@XSAttributes ntext
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaFieldType] SET [Name] = @Name, [FriendlyName] = @FriendlyName, [McDataType] = @McDataType,
		[XSViews] = @XSViews, [XSAttributes] = @XSAttributes
	WHERE [MetaFieldTypeId] = @MetaFieldTypeId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldTypeDelete]
	@MetaFieldTypeId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaFieldType] WHERE [MetaFieldTypeId] = @MetaFieldTypeId
END
GO

-- mcmd_MetaClass
CREATE PROCEDURE [dbo].[mc_mcmd_MetaClassSelect]
	@MetaClassId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT * FROM [dbo].[mcmd_MetaClass] WHERE [MetaClassId] = @MetaClassId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaClassInsert]
	@MetaClassId int OUTPUT,
	@Name nvarchar(50),
	@FriendlyName nvarchar(255),
	@PluralName nvarchar(255),
	@TitleFieldName nvarchar(50),
	@XSAttributes ntext,
	@XSValidators ntext
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaClass] ([Name], [FriendlyName], [PluralName], [TitleFieldName], [XSAttributes], [XSValidators])
	VALUES (@Name, @FriendlyName, @PluralName, @TitleFieldName, @XSAttributes, @XSValidators)
	SET @MetaClassId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaClassUpdate]
	@MetaClassId int,
	@Name nvarchar(50),
	@FriendlyName nvarchar(255),
	@PluralName nvarchar(255),
	@TitleFieldName nvarchar(50),
	@XSAttributes ntext,
	@XSValidators ntext
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaClass] SET [Name] = @Name, [FriendlyName] = @FriendlyName, [PluralName] = @PluralName,
		[TitleFieldName] = @TitleFieldName, [XSAttributes] = @XSAttributes, [XSValidators] = @XSValidators
	WHERE [MetaClassId] = @MetaClassId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaClassDelete]
	@MetaClassId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaClass] WHERE [MetaClassId] = @MetaClassId
END
GO

-- mcmd_MetaClassDataSource
CREATE PROCEDURE [dbo].[mc_mcmd_MetaClassDataSourceSelect]
	@MetaClassDataSourceId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT * FROM [dbo].[mcmd_MetaClassDataSource] WHERE [MetaClassDataSourceId] = @MetaClassDataSourceId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaClassDataSourceInsert]
	@MetaClassDataSourceId int OUTPUT,
	@MetaClassId int,
	@PrimaryTable nvarchar(50),
	@XSExtendedTables ntext,
	@XSConditions ntext
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaClassDataSource] ([MetaClassId], [PrimaryTable], [XSExtendedTables], [XSConditions])
	VALUES (@MetaClassId, @PrimaryTable, @XSExtendedTables, @XSConditions)
	SET @MetaClassDataSourceId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaClassDataSourceUpdate]
	@MetaClassDataSourceId int,
	@MetaClassId int,
	@PrimaryTable nvarchar(50),
	@XSExtendedTables ntext,
	@XSConditions ntext
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaClassDataSource] SET [MetaClassId] = @MetaClassId, [PrimaryTable] = @PrimaryTable,
		[XSExtendedTables] = @XSExtendedTables, [XSConditions] = @XSConditions
	WHERE [MetaClassDataSourceId] = @MetaClassDataSourceId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaClassDataSourceDelete]
	@MetaClassDataSourceId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaClassDataSource] WHERE [MetaClassDataSourceId] = @MetaClassDataSourceId
END
GO

-- mcmd_MetaField
CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldSelect]
	@MetaFieldId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT * FROM [dbo].[mcmd_MetaField] WHERE [MetaFieldId] = @MetaFieldId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldInsert]
	@MetaFieldId int OUTPUT,
	@MetaClassId int,
	@Name nvarchar(50),
	@FriendlyName nvarchar(255),
	@TypeName nvarchar(50),
	@Nullable bit,
	@DefaultValue ntext,
	@ReadOnly bit,
	@XSDataSource ntext,
	@XSAttributes ntext
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaField] ([MetaClassId], [Name], [FriendlyName], [TypeName], [Nullable], [DefaultValue],
		[ReadOnly], [XSDataSource], [XSAttributes])
	VALUES (@MetaClassId, @Name, @FriendlyName, @TypeName, @Nullable, @DefaultValue, @ReadOnly, @XSDataSource, @XSAttributes)
	SET @MetaFieldId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldUpdate]
	@MetaFieldId int,
	@MetaClassId int,
	@Name nvarchar(50),
	@FriendlyName nvarchar(255),
	@TypeName nvarchar(50),
	@Nullable bit,
	@DefaultValue ntext,
	@ReadOnly bit,
	@XSDataSource ntext,
	@XSAttributes ntext
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaField] SET [MetaClassId] = @MetaClassId, [Name] = @Name, [FriendlyName] = @FriendlyName,
		[TypeName] = @TypeName, [Nullable] = @Nullable, [DefaultValue] = @DefaultValue, [ReadOnly] = @ReadOnly,
		[XSDataSource] = @XSDataSource, [XSAttributes] = @XSAttributes
	WHERE [MetaFieldId] = @MetaFieldId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldDelete]
	@MetaFieldId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaField] WHERE [MetaFieldId] = @MetaFieldId
END
GO

-- mcmd_MetaView
CREATE PROCEDURE [dbo].[mc_mcmd_MetaViewInsert]
	@MetaViewId int OUTPUT,
	@MetaClassId int,
	@Name nvarchar(50),
	@Card nvarchar(50),
	@FriendlyName nvarchar(255),
	@XSAttributes ntext,
	@XSFilters ntext,
	@XSSorts ntext,
	@XSAvailableFields ntext
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaView] ([MetaClassId], [Name], [Card], [FriendlyName], [XSAttributes], [XSFilters], [XSSorts],
		[XSAvailableFields])
	VALUES (@MetaClassId, @Name, @Card, @FriendlyName, @XSAttributes, @XSFilters, @XSSorts, @XSAvailableFields)
	SET @MetaViewId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaViewUpdate]
	@MetaViewId int,
	@MetaClassId int,
	@Name nvarchar(50),
	@Card nvarchar(50),
	@FriendlyName nvarchar(255),
	@XSAttributes ntext,
	@XSFilters ntext,
	@XSSorts ntext,
	@XSAvailableFields ntext
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaView] SET [MetaClassId] = @MetaClassId, [Name] = @Name, [Card] = @Card,
		[FriendlyName] = @FriendlyName, [XSAttributes] = @XSAttributes, [XSFilters] = @XSFilters, [XSSorts] = @XSSorts,
		[XSAvailableFields] = @XSAvailableFields
	WHERE [MetaViewId] = @MetaViewId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaViewDelete]
	@MetaViewId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaView] WHERE [MetaViewId] = @MetaViewId
END
GO

-- mcmd_MetaFieldMap
CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldMapInsert]
	@MetaFieldMapId int OUTPUT,
	@Name nvarchar(50),
	@SrcMetaClassId int,
	@DestMetaClassId int,
	@XSReferences ntext,
	@XSElements ntext
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaFieldMap] ([Name], [SrcMetaClassId], [DestMetaClassId], [XSReferences], [XSElements])
	VALUES (@Name, @SrcMetaClassId, @DestMetaClassId, @XSReferences, @XSElements)
	SET @MetaFieldMapId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldMapUpdate]
	@MetaFieldMapId int,
	@Name nvarchar(50),
	@SrcMetaClassId int,
	@DestMetaClassId int,
	@XSReferences ntext,
	@XSElements ntext
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaFieldMap] SET [Name] = @Name, [SrcMetaClassId] = @SrcMetaClassId,
		[DestMetaClassId] = @DestMetaClassId, [XSReferences] = @XSReferences, [XSElements] = @XSElements
	WHERE [MetaFieldMapId] = @MetaFieldMapId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFieldMapDelete]
	@MetaFieldMapId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaFieldMap] WHERE [MetaFieldMapId] = @MetaFieldMapId
END
GO

-- mcmd_MetaEnum
CREATE PROCEDURE [dbo].[mc_mcmd_MetaEnumDelete]
	@Id int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaEnum] WHERE [Id] = @Id
END
GO

-- mcmd_SelectedEnumValue
CREATE PROCEDURE [dbo].[mc_mcmd_SelectedEnumValueInsert]
	@SelectedEnumValueId int OUTPUT,
	@Key uniqueidentifier,
	@TypeName nvarchar(50),
	@Id int
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_SelectedEnumValue] ([Key], [TypeName], [Id]) VALUES (@Key, @TypeName, @Id)
	SET @SelectedEnumValueId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_SelectedEnumValueUpdate]
	@SelectedEnumValueId int,
	@Key uniqueidentifier,
	@TypeName nvarchar(50),
	@Id int
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_SelectedEnumValue] SET [Key] = @Key, [TypeName] = @TypeName, [Id] = @Id
	WHERE [SelectedEnumValueId] = @SelectedEnumValueId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_SelectedEnumValueDelete]
	@SelectedEnumValueId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_SelectedEnumValue] WHERE [SelectedEnumValueId] = @SelectedEnumValueId
END
GO

-- mcmd_MetaIdentifier. Insert numbers the value: the first group of # signs in @Value becomes the
-- next free number of the identifier type and period, padded with zeros to @MaskLength digits; a
-- value without # is stored as given. The stored value is handed back in @Value.
CREATE PROCEDURE [dbo].[mc_mcmd_MetaIdentifierSelect]
	@IdentifierId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT * FROM [dbo].[mcmd_MetaIdentifier] WHERE [IdentifierId] = @IdentifierId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaIdentifierInsert]
	@IdentifierId int OUTPUT,
	@PeriodKey varchar(10),
	@TypeName nvarchar(50),
	@MetaClassName nvarchar(50),
	@MetaFieldName nvarchar(50),
	@MaskLength int,
	@Value nvarchar(255) OUTPUT
AS
BEGIN
	SET NOCOUNT ON
	DECLARE @Start int, @Count int, @Number int, @Digits nvarchar(255), @Candidate nvarchar(255)
	SET @Start = CHARINDEX(N'#', @Value)
	IF @Start > 0
	BEGIN
		SET @Count = PATINDEX(N'%[^#]%', SUBSTRING(@Value, @Start, 255) + N'x') - 1
		SELECT @Number = COUNT(*) + 1 FROM [dbo].[mcmd_MetaIdentifier] WITH (UPDLOCK, HOLDLOCK)
			WHERE [TypeName] = @TypeName AND [PeriodKey] = @PeriodKey
		WHILE 1 = 1
		BEGIN
			SET @Digits = CONVERT(nvarchar(255), @Number)
			IF LEN(@Digits) < @MaskLength
				SET @Digits = RIGHT(REPLICATE(N'0', @MaskLength) + @Digits, @MaskLength)
			SET @Candidate = STUFF(@Value, @Start, @Count, @Digits)
			IF NOT EXISTS (SELECT * FROM [dbo].[mcmd_MetaIdentifier] WHERE [TypeName] = @TypeName AND [Value] = @Candidate)
				BREAK
			SET @Number = @Number + 1
		END
		SET @Value = @Candidate
	END
	INSERT INTO [dbo].[mcmd_MetaIdentifier] ([TypeName], [PeriodKey], [MetaClassName], [MetaFieldName], [Value])
	VALUES (@TypeName, @PeriodKey, @MetaClassName, @MetaFieldName, @Value)
	SET @IdentifierId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaIdentifierUpdate]
	@IdentifierId int,
	@Value nvarchar(255)
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaIdentifier] SET [Value] = @Value WHERE [IdentifierId] = @IdentifierId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaIdentifierDelete]
	@IdentifierId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaIdentifier] WHERE [IdentifierId] = @IdentifierId
END
GO

-- mcmd_MetaLink
CREATE PROCEDURE [dbo].[mc_mcmd_MetaLinkSelect]
	@LinkId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT * FROM [dbo].[mcmd_MetaLink] WHERE [LinkId] = @LinkId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaLinkInsert]
	@LinkId int OUTPUT,
	@MetaClassName nvarchar(50),
	@MetaObjectId int,
	@Uid nvarchar(255)
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaLink] ([MetaClassName], [MetaObjectId], [Uid]) VALUES (@MetaClassName, @MetaObjectId, @Uid)
	SET @LinkId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaLinkUpdate]
	@LinkId int,
	@MetaClassName nvarchar(50),
	@MetaObjectId int,
	@Uid nvarchar(255)
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaLink] SET [MetaClassName] = @MetaClassName, [MetaObjectId] = @MetaObjectId, [Uid] = @Uid
	WHERE [LinkId] = @LinkId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaLinkDelete]
	@LinkId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaLink] WHERE [LinkId] = @LinkId
END
GO

-- mcmd_MetaFile (the body is read and written by SqlBlobStream, not here)
CREATE PROCEDURE [dbo].[mc_mcmd_MetaFileSelect]
	@FileId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT [FileId], [FileUID], [FileName], [Length] FROM [dbo].[mcmd_MetaFile] WHERE [FileId] = @FileId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFileInsert]
	@FileId int OUTPUT,
	@FileUID uniqueidentifier,
	@FileName nvarchar(255)
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaFile] ([FileUID], [FileName]) VALUES (@FileUID, @FileName)
	SET @FileId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFileUpdate]
	@FileId int,
	@FileUID uniqueidentifier,
	@FileName nvarchar(255)
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaFile] SET [FileUID] = @FileUID, [FileName] = @FileName WHERE [FileId] = @FileId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFileDelete]
	@FileId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaFile] WHERE [FileId] = @FileId
END
GO

-- mcmd_TmpMetaFile
CREATE PROCEDURE [dbo].[mc_mcmd_TmpMetaFileSelect]
	@TmpFileId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT [TmpFileId], [FileUID], [FileName], [Created] FROM [dbo].[mcmd_TmpMetaFile] WHERE [TmpFileId] = @TmpFileId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_TmpMetaFileInsert]
	@TmpFileId int OUTPUT,
	@FileUID uniqueidentifier,
	@FileName nvarchar(255)
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_TmpMetaFile] ([FileUID], [FileName]) VALUES (@FileUID, @FileName)
	SET @TmpFileId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_TmpMetaFileDelete]
	@TmpFileId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_TmpMetaFile] WHERE [TmpFileId] = @TmpFileId
END
GO

-- mcmd_MetaFileContentType (the key is given by the caller)
CREATE PROCEDURE [dbo].[mc_mcmd_MetaFileContentTypeSelect]
	@ContentTypeId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT * FROM [dbo].[mcmd_MetaFileContentType] WHERE [ContentTypeId] = @ContentTypeId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFileContentTypeInsert]
	@ContentTypeId int,
	@Extension nvarchar(10),
	@ContentTypeString nvarchar(255),
	@FriendlyName nvarchar(50)
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcmd_MetaFileContentType] ([ContentTypeId], [Extension], [ContentTypeString], [FriendlyName])
	VALUES (@ContentTypeId, @Extension, @ContentTypeString, @FriendlyName)
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFileContentTypeUpdate]
	@ContentTypeId int,
	@Extension nvarchar(10),
	@ContentTypeString nvarchar(255),
	@FriendlyName nvarchar(50)
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcmd_MetaFileContentType] SET [Extension] = @Extension, [ContentTypeString] = @ContentTypeString,
		[FriendlyName] = @FriendlyName
	WHERE [ContentTypeId] = @ContentTypeId
END
GO

CREATE PROCEDURE [dbo].[mc_mcmd_MetaFileContentTypeDelete]
	@ContentTypeId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcmd_MetaFileContentType] WHERE [ContentTypeId] = @ContentTypeId
END
GO

-- mcweb_FormDocument (003)
CREATE PROCEDURE [dbo].[mc_mcweb_FormDocumentSelect]
	@FormDocumentId int
AS
BEGIN
	SET NOCOUNT ON
	SELECT * FROM [dbo].[mcweb_FormDocument] WHERE [FormDocumentId] = @FormDocumentId
END
GO

CREATE PROCEDURE [dbo].[mc_mcweb_FormDocumentInsert]
	@FormDocumentId int OUTPUT,
	@MetaClassName nvarchar(50),
	@FormDocumentName nvarchar(50),
	@FormDocumentXml ntext,
	@MetaUITypeId nvarchar(50)
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcweb_FormDocument] ([MetaClassName], [FormDocumentName], [FormDocumentXml], [MetaUITypeId])
	VALUES (@MetaClassName, @FormDocumentName, @FormDocumentXml, @MetaUITypeId)
	SET @FormDocumentId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcweb_FormDocumentUpdate]
	@FormDocumentId int,
	@MetaClassName nvarchar(50),
	@FormDocumentName nvarchar(50),
	@FormDocumentXml ntext,
	@MetaUITypeId nvarchar(50)
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcweb_FormDocument] SET [MetaClassName] = @MetaClassName, [FormDocumentName] = @FormDocumentName,
		[FormDocumentXml] = @FormDocumentXml, [MetaUITypeId] = @MetaUITypeId
	WHERE [FormDocumentId] = @FormDocumentId
END
GO

CREATE PROCEDURE [dbo].[mc_mcweb_FormDocumentDelete]
	@FormDocumentId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcweb_FormDocument] WHERE [FormDocumentId] = @FormDocumentId
END
GO

-- mcweb_MetaViewPreference (003)
CREATE PROCEDURE [dbo].[mc_mcweb_MetaViewPreferenceInsert]
	@MetaViewPreferenceId int OUTPUT,
	@MetaViewName nvarchar(50),
	@PrincipalId int,
	@XSMetaViewPreference ntext
AS
BEGIN
	SET NOCOUNT ON
	INSERT INTO [dbo].[mcweb_MetaViewPreference] ([MetaViewName], [PrincipalId], [XSMetaViewPreference])
	VALUES (@MetaViewName, @PrincipalId, @XSMetaViewPreference)
	SET @MetaViewPreferenceId = SCOPE_IDENTITY()
END
GO

CREATE PROCEDURE [dbo].[mc_mcweb_MetaViewPreferenceUpdate]
	@MetaViewPreferenceId int,
	@MetaViewName nvarchar(50),
	@PrincipalId int,
	@XSMetaViewPreference ntext
AS
BEGIN
	SET NOCOUNT ON
	UPDATE [dbo].[mcweb_MetaViewPreference] SET [MetaViewName] = @MetaViewName, [PrincipalId] = @PrincipalId,
		[XSMetaViewPreference] = @XSMetaViewPreference
	WHERE [MetaViewPreferenceId] = @MetaViewPreferenceId
END
GO

CREATE PROCEDURE [dbo].[mc_mcweb_MetaViewPreferenceDelete]
	@MetaViewPreferenceId int
AS
BEGIN
	SET NOCOUNT ON
	DELETE FROM [dbo].[mcweb_MetaViewPreference] WHERE [MetaViewPreferenceId] = @MetaViewPreferenceId
END
GO
