-- Tables of WeOnlineAppDbContext (one per entity; columns = mapped properties). Generated from the EF6 model.
CREATE TABLE [CampInfo] (
    [Id] nvarchar(128) NOT NULL PRIMARY KEY,
    [Name] nvarchar,
    [PackageNo] nvarchar,
    [CourseNo] nvarchar,
    [PackageName] nvarchar,
    [Organizer] nvarchar,
    [ContactInfo] nvarchar,
    [CampState] int NOT NULL,
    [Purposes] nvarchar,
    [AssessRoleNames] nvarchar,
    [RoundScore] decimal(18,2) NOT NULL,
    [Variable] nvarchar,
    [StartDate] datetime,
    [EndDate] datetime,
    [MaxTrainingMinute] decimal(18,2) NOT NULL,
    [Description] nvarchar,
    [EvalBehaviorTags] nvarchar,
    [StudyContent] nvarchar,
    [SubjectType] nvarchar(128),
    [SubjectPoint] int NOT NULL,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [CampPlayInfo] (
    [Id] nvarchar(128) NOT NULL PRIMARY KEY,
    [Name] nvarchar,
    [CampNo] nvarchar(128),
    [CampName] nvarchar,
    [PlayModel] int NOT NULL,
    [IsPublic] bit NOT NULL,
    [InvitationCode] nvarchar,
    [PlayRoleNames] nvarchar,
    [PlayState] int NOT NULL,
    [RoundIndex] int NOT NULL,
    [StartDate] datetime,
    [EndDate] datetime,
    [TrainingMinute] decimal(18,2) NOT NULL,
    [RunningInfo] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [CampPlayLogInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CampNo] nvarchar,
    [PlayNo] nvarchar,
    [RoundIndex] int NOT NULL,
    [LogType] int NOT NULL,
    [LogCommand] nvarchar,
    [LogMessage] nvarchar,
    [LogState] int NOT NULL,
    [LogScore] decimal(18,2) NOT NULL,
    [ScenePath] nvarchar,
    [RoleName] nvarchar,
    [UserId] integer NOT NULL,
    [UserName] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [CampPlayScoreInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [PlayNo] nvarchar,
    [CampNo] nvarchar,
    [GroupNo] nvarchar,
    [RoundIndex] int NOT NULL,
    [SystemScore] decimal(18,2) NOT NULL,
    [CorrectionScore] decimal(18,2) NOT NULL,
    [SpecialistScore] decimal(18,2) NOT NULL,
    [AudienceScore] decimal(18,2) NOT NULL,
    [ReferenceScore] decimal(18,2) NOT NULL,
    [FinalTotalScore] decimal(18,2) NOT NULL,
    [BehaviorTagScoreInfo] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [CampPlayUserInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CampNo] nvarchar,
    [PlayNo] nvarchar,
    [PlayUserId] integer NOT NULL,
    [UserName] nvarchar,
    [PlayerType] int NOT NULL,
    [PlayerState] int NOT NULL,
    [Role] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [CampSceneMapInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CampNo] nvarchar,
    [SceneNo] nvarchar,
    [SceneName] nvarchar,
    [AttachNos] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [PermissionSetting] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TenantId] int,
    [Name] nvarchar,
    [IsGranted] bit NOT NULL,
    [UserId] integer,
    [RoleId] int,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [QuestionAnswerInfo] (
    [Id] nvarchar(128) NOT NULL PRIMARY KEY,
    [QuestionNo] nvarchar(128),
    [AnswerNo] nvarchar,
    [AnswerState] int,
    [ContentInfo] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [QuestionFavoriteInfo] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [QuestionNo] nvarchar(128),
    [UserId] integer NOT NULL,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [QuestionInfo] (
    [Id] nvarchar(128) NOT NULL PRIMARY KEY,
    [SubjectCategoryNo] nvarchar(128),
    [CampNo] nvarchar(128),
    [Title] nvarchar,
    [ContentInfo] nvarchar,
    [QuestionState] int,
    [AnswerNo] nvarchar,
    [AnswerDateTime] datetime,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [Role] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TenantId] int,
    [Name] nvarchar,
    [NormalizedName] nvarchar,
    [DisplayName] nvarchar,
    [RoleType] int NOT NULL,
    [AccountType] int,
    [IsStatic] bit NOT NULL,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [SubjectCategoryInfo] (
    [Id] nvarchar(128) NOT NULL PRIMARY KEY,
    [ParentNo] nvarchar,
    [CategoryName] nvarchar,
    [CategoryPath] nvarchar,
    [Sort] int NOT NULL,
    [Depth] int NOT NULL,
    [Description] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [SysAttachFile] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [AttachNo] nvarchar,
    [TableName] nvarchar,
    [ColumnName] nvarchar,
    [SourceKey] nvarchar,
    [FileTitle] nvarchar,
    [FileName] nvarchar,
    [FilePath] nvarchar,
    [FileExt] nvarchar,
    [FileType] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [SysFunction] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [FunctionNo] nvarchar,
    [ParentNo] nvarchar,
    [FunctionName] nvarchar,
    [PermissionName] nvarchar,
    [FunctionType] int NOT NULL,
    [FunctionPath] nvarchar,
    [Action] nvarchar,
    [Controller] nvarchar,
    [Url] nvarchar,
    [Icon] nvarchar,
    [Class] nvarchar,
    [Script] nvarchar,
    [Sort] int NOT NULL,
    [Depth] int NOT NULL,
    [NeedAuth] bit NOT NULL,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [SysHelp] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Classification] nvarchar,
    [HelpTitle] nvarchar,
    [HelpKeyWords] nvarchar,
    [HelpContent] nvarchar,
    [FunctionNo] nvarchar,
    [PermissionName] nvarchar,
    [Sequence] int NOT NULL,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [SysSetting] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TenantId] int,
    [UserId] integer,
    [Name] nvarchar,
    [Value] nvarchar,
    [DisplayName] nvarchar,
    [Type] int,
    [Description] nvarchar,
    [Remark] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [SysState] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [StateNo] nvarchar,
    [StateName] nvarchar,
    [TableName] nvarchar,
    [ColumnName] nvarchar,
    [CodeValue] nvarchar,
    [DisplayValue] nvarchar,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [Tenant] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TenancyName] nvarchar,
    [Name] nvarchar,
    [ConnectionString] nvarchar,
    [IsActive] bit NOT NULL,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [User] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TenantId] int,
    [UserName] nvarchar,
    [NormalizedUserName] nvarchar,
    [Name] nvarchar,
    [Surname] nvarchar,
    [EmailAddress] nvarchar,
    [NormalizedEmailAddress] nvarchar,
    [Password] nvarchar,
    [AvatarImagePath] nvarchar,
    [ImagePath] nvarchar,
    [UserType] int,
    [AccountType] int,
    [AccountNo] nvarchar,
    [IsActive] bit NOT NULL,
    [IsEmailConfirmed] bit NOT NULL,
    [AccessFailedCount] int NOT NULL,
    [LockoutEndDateUtc] datetime,
    [LastModificationTime] datetime,
    [LastModifierUserId] integer,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
CREATE TABLE [UserLoginAttempt] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TenantId] int,
    [TenancyName] nvarchar,
    [UserId] integer,
    [UserNameOrEmailAddress] nvarchar,
    [ClientIpAddress] nvarchar,
    [ClientName] nvarchar,
    [BrowserInfo] nvarchar,
    [Result] int NOT NULL,
    [CreationTime] datetime NOT NULL
);
CREATE TABLE [UserRole] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [TenantId] int,
    [UserId] integer NOT NULL,
    [RoleId] int NOT NULL,
    [CreationTime] datetime NOT NULL,
    [CreatorUserId] integer
);
