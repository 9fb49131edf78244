-- Tenant database (catalog CyvaVel): the tables of the entity sets of 004, the ASP.NET membership tables
-- with the extra columns the code writes, and CooItemIndex. Statements are separated by GO lines.

CREATE TABLE [dbo].[Attachment] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Filename] nvarchar(max) NULL,
    [FilePath] nvarchar(max) NULL,
    [UserId] uniqueidentifier NULL,
    [ContentSize] int NULL,
    [UploadDate] datetime NULL,
    [companyId] int NULL,
    [ContentType] nvarchar(max) NULL,
    [Ext] nvarchar(max) NULL,
    [itemId] int NULL,
    [Filedesc] nvarchar(max) NULL,
    [t] datetime NULL,
    [att_identity] uniqueidentifier NULL,
    [ga] nvarchar(max) NULL,
    [gb] nvarchar(max) NULL,
    [gc] nvarchar(max) NULL,
    [g] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[Company] (
    [ID] int NOT NULL,
    [cname] nvarchar(max) NULL,
    [dname] nvarchar(max) NULL,
    [sadmin] uniqueidentifier NULL,
    [totalSize] real NULL,
    [salt] nvarchar(max) NULL,
    [allowRegister] bit NULL,
    [propertyName] nvarchar(max) NULL,
    [propertyValuesString] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooCategory] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [categoryName] nvarchar(max) NULL,
    [cOrder] int NULL,
    [status] bit NULL,
    [eName] nvarchar(max) NULL,
    [parentId] int NULL,
    [t] datetime NULL,
    [appId] int NULL,
    [property] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooItemAuth] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [cRole] nvarchar(max) NULL,
    [userPatternId] int NULL,
    [isReadable] bit NULL,
    [isEditable] bit NULL,
    [RoleId] uniqueidentifier NULL,
    [t] datetime NULL,
    [groupId] uniqueidentifier NULL,
    [rowRule] nvarchar(max) NULL,
    [pName] nvarchar(max) NULL,
    [eName] nvarchar(max) NULL,
    [eventType] int NULL,
    [eventSource] nvarchar(max) NULL,
    [eDesc] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooItemColumnAuth] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [patternId] int NULL,
    [userPatternId] int NULL,
    [isReadable] bit NULL,
    [isEditable] bit NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [roleId] uniqueidentifier NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooItemJoin] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [baseId] int NULL,
    [joinId] int NULL,
    [companyId] int NULL,
    [joinCategoryId] int NULL,
    [t] datetime NULL,
    [baseCategoryId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooItemPattern] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [pName] nvarchar(max) NULL,
    [pTypeId] int NULL,
    [pOrder] int NULL,
    [eName] nvarchar(max) NULL,
    [validator] nvarchar(max) NULL,
    [required] bit NULL,
    [disabled] bit NULL,
    [isUnique] bit NULL,
    [t] datetime NULL,
    [isSortStatistic] int NULL,
    [property] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooMessage] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [itemId] int NULL,
    [creator] uniqueidentifier NULL,
    [parentId] int NULL,
    [mContent] nvarchar(max) NULL,
    [updateTime] datetime NULL,
    [createTime] datetime NULL,
    [isRoot] bit NULL,
    [status] int NULL,
    [mCount] int NULL,
    [companyId] int NULL,
    [replyUser] uniqueidentifier NULL,
    [needFeedBack] smallint NULL,
    [categoryId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooMessageOp] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [messageId] int NULL,
    [mUser] uniqueidentifier NULL,
    [isRead] bit NULL,
    [isReply] bit NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooTagAuth] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [tagName] nvarchar(max) NULL,
    [companyId] int NULL,
    [tagGroupId] int NULL,
    [tagNote] nvarchar(max) NULL,
    [tagCount] int NULL,
    [categoryId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooTagAuthLists] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [messageId] int NULL,
    [tagAuthId] int NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooTagNormal] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [tagName] nvarchar(max) NULL,
    [companyId] int NULL,
    [tagCount] int NULL,
    [tagNote] nvarchar(max) NULL,
    [categoryId] int NULL,
    [t] datetime NULL,
    [color] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CyvaVelFlow] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [tagId1] int NULL,
    [tagId2] int NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [patternId] int NULL,
    [roleId] uniqueidentifier NULL,
    [t] datetime NULL,
    [departmentInherit] bit NULL,
    [ccUserPats] nvarchar(max) NULL,
    [informUserPats] nvarchar(max) NULL,
    [contentPats] nvarchar(max) NULL,
    [ccUsers] nvarchar(max) NULL,
    [createUserPat] int NULL,
    [notifyFlag] bit NULL,
    [userId] uniqueidentifier NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[Department] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [departmentName] nvarchar(max) NULL,
    [parentId] int NULL,
    [departmentDesc] nvarchar(max) NULL,
    [leader] uniqueidentifier NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooCacheTime] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [cacheName] nvarchar(max) NULL,
    [cacheTime] datetime NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooViewItem] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [patternId] int NULL,
    [viewId] int NULL,
    [itemProperty] nvarchar(max) NULL,
    [vorder] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooViewList] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [panelName] nvarchar(max) NULL,
    [panelProperty] nvarchar(max) NULL,
    [vorder] int NULL,
    [pageId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[aspnet_Users] (
    [ApplicationId] uniqueidentifier NOT NULL,
    [UserId] uniqueidentifier NOT NULL,
    [UserName] nvarchar(max) NULL,
    [LoweredUserName] nvarchar(max) NULL,
    [MobileAlias] nvarchar(max) NULL,
    [IsAnonymous] bit NOT NULL,
    [LastActivityDate] datetime NOT NULL,
    [companyId] int NULL,
    [xingming] nvarchar(max) NULL,
    [departmentId] int NULL,
    [t] datetime NULL,
    [family] uniqueidentifier NULL,
    [groupIds] nvarchar(max) NULL,
    PRIMARY KEY ([UserId])
)
GO

CREATE TABLE [dbo].[CooPage] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [pageName] nvarchar(max) NULL,
    [pageType] smallint NULL,
    [pageProperty] nvarchar(max) NULL,
    [UIname] nvarchar(max) NULL,
    [isEditable] bit NULL,
    [parentId] int NULL,
    [pageOrder] int NULL,
    [t] datetime NULL,
    [template] nvarchar(max) NULL,
    [dif] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooPageElement] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [patternId] int NULL,
    [pageId] int NULL,
    [eorder] int NULL,
    [t] datetime NULL,
    [isRelated] bit NULL,
    [property] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooPageEvent] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [eventSource] nvarchar(max) NULL,
    [pageId] int NULL,
    [eventType] int NULL,
    [t] datetime NULL,
    [eName] nvarchar(max) NULL,
    [pName] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[aspnet_UsersInRoles] (
    [UserId] uniqueidentifier NOT NULL,
    [RoleId] uniqueidentifier NOT NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([UserId], [RoleId])
)
GO

CREATE TABLE [dbo].[CooTagAuthUserRole] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [tagAuthId] int NULL,
    [roleId] uniqueidentifier NULL,
    [userPatternId] int NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [owner] uniqueidentifier NULL,
    [authLevel] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooPageAuth] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [pageId] int NULL,
    [roleId] uniqueidentifier NULL,
    [userPatternId] int NULL,
    [isReadable] bit NULL,
    [isEditable] bit NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooViewJoin] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [categoryId] int NULL,
    [companyId] int NULL,
    [joinPatternId] int NULL,
    [joinCategoryId] int NULL,
    [t] datetime NULL,
    [nRelation] int NULL,
    [baseId] int NULL,
    [viewPatternId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooTemplateFile] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [filename] nvarchar(max) NULL,
    [checkSum] nvarchar(max) NULL,
    [updateTime] datetime NULL,
    [companyId] int NULL,
    [ContentSize] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooItemIndex] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [indexId] int NULL,
    [itemId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooCategoryAuth] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [categoryId] int NULL,
    [companyId] int NULL,
    [roleId] uniqueidentifier NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooApp] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [pName] nvarchar(max) NULL,
    [eName] nvarchar(max) NULL,
    [status] bit NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooItem] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [parentId] int NULL,
    [status] int NULL,
    [depth] int NULL,
    [companyId] int NULL,
    [intSET] nvarchar(max) NULL,
    [datetimeSET] nvarchar(max) NULL,
    [floatSET] nvarchar(max) NULL,
    [userSET] nvarchar(max) NULL,
    [stringSET] nvarchar(max) NULL,
    [wikiSET] nvarchar(max) NULL,
    [statGroupSET] nvarchar(max) NULL,
    [categoryId] int NULL,
    [workflowId] int NULL,
    [userGroupSET] nvarchar(max) NULL,
    [boolSET] nvarchar(max) NULL,
    [attachmentSET] nvarchar(max) NULL,
    [tagSET] nvarchar(max) NULL,
    [indexId] int NULL,
    [rootId] int NULL,
    [treeIndex] float NULL,
    [t] datetime NULL,
    [bkSessionId] int NULL,
    [i0] int NULL,
    [i1] int NULL,
    [i2] int NULL,
    [i3] int NULL,
    [i4] int NULL,
    [i5] int NULL,
    [i6] int NULL,
    [i7] int NULL,
    [i8] int NULL,
    [i9] int NULL,
    [f0] decimal(18,4) NULL,
    [f1] decimal(18,4) NULL,
    [f2] decimal(18,4) NULL,
    [f3] decimal(18,4) NULL,
    [f4] decimal(18,4) NULL,
    [f5] decimal(18,4) NULL,
    [f6] decimal(18,4) NULL,
    [f7] decimal(18,4) NULL,
    [f8] decimal(18,4) NULL,
    [f9] decimal(18,4) NULL,
    [d0] datetime NULL,
    [d1] datetime NULL,
    [d2] datetime NULL,
    [d3] datetime NULL,
    [d4] datetime NULL,
    [d5] datetime NULL,
    [d6] datetime NULL,
    [d7] datetime NULL,
    [d8] datetime NULL,
    [d9] datetime NULL,
    [g0] uniqueidentifier NULL,
    [g1] uniqueidentifier NULL,
    [g2] uniqueidentifier NULL,
    [g3] uniqueidentifier NULL,
    [g4] uniqueidentifier NULL,
    [isPublic] bit NULL,
    [groupId] uniqueidentifier NULL,
    [family] uniqueidentifier NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooCategoryGroup] (
    [groupId] uniqueidentifier NOT NULL,
    [groupName] nvarchar(max) NULL,
    [categoryId] int NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    [description] nvarchar(max) NULL,
    [parentId] uniqueidentifier NULL,
    PRIMARY KEY ([groupId])
)
GO

CREATE TABLE [dbo].[CooFamily] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [familyId] uniqueidentifier NULL,
    [roleId] uniqueidentifier NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[aspnet_Roles] (
    [ApplicationId] uniqueidentifier NOT NULL,
    [RoleId] uniqueidentifier NOT NULL,
    [RoleName] nvarchar(max) NULL,
    [LoweredRoleName] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([RoleId])
)
GO

CREATE TABLE [dbo].[CooTrigger] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [categoryId] int NULL,
    [companyId] int NULL,
    [triggerSource] nvarchar(max) NULL,
    [triggerType] int NULL,
    [t] datetime NULL,
    [eName] nvarchar(max) NULL,
    [pName] nvarchar(max) NULL,
    [triggerBefore] bit NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[AttachmentMap] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [itemId] int NULL,
    [attachmentId] int NULL,
    [categoryId] int NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    [att_identity] uniqueidentifier NULL,
    [server_identity] uniqueidentifier NULL,
    [ga] nvarchar(max) NULL,
    [gb] nvarchar(max) NULL,
    [gc] nvarchar(max) NULL,
    [g] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooCloudType] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [cTypeId] int NULL,
    [cName] nvarchar(max) NULL,
    [cLength] int NULL,
    [cIntScript] nvarchar(max) NULL,
    [cUpdteScript] nvarchar(max) NULL,
    [cDelteScript] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooLog] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Logtxt] nvarchar(max) NULL,
    [Loguser] uniqueidentifier NULL,
    [LogTime] datetime NULL,
    [Logpattern] int NULL,
    [itemId] int NULL,
    [categoryId] int NULL,
    [ctype] nvarchar(max) NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CyvaVelFlowLog] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [tagId1] int NULL,
    [tagId2] int NULL,
    [logUser] uniqueidentifier NULL,
    [logTime] datetime NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [itemId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooStatus] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [statusName] nvarchar(max) NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [statusOrder] int NULL,
    [patternId] int NULL,
    [parentId] int NULL,
    [t] datetime NULL,
    [stype] int NULL,
    [data1] nvarchar(max) NULL,
    [data2] nvarchar(max) NULL,
    [groupId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooStatusGroup] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [name] nvarchar(max) NULL,
    [t] decimal(18,4) NULL,
    [companyId] int NULL,
    [ename] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooStatusMap] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [patternId] int NULL,
    [categoryId] int NULL,
    [companyId] int NULL,
    [groupId] int NULL,
    [depth] int NULL,
    [init] bit NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooNavigateTags] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [pageId] int NULL,
    [MetaData] nvarchar(max) NULL,
    [vorder] int NULL,
    [navigateName] nvarchar(max) NULL,
    [companyId] int NULL,
    [categoryId] int NULL,
    [tagId] int NULL,
    [t] datetime NULL,
    [parentId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooMenu] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [pName] nvarchar(max) NULL,
    [eName] nvarchar(max) NULL,
    [url] nvarchar(max) NULL,
    [morder] int NULL,
    [icon] nvarchar(max) NULL,
    [parentId] int NULL,
    [isMobile] bit NULL,
    [companyId] int NULL,
    [mcExt1] nvarchar(max) NULL,
    [mcExt2] nvarchar(max) NULL,
    [mcExt3] nvarchar(max) NULL,
    [miExt1] int NULL,
    [miExt2] int NULL,
    [miExt3] int NULL,
    [t] datetime NULL,
    [property] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooMenuAuth] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [menuId] int NULL,
    [roleId] uniqueidentifier NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooInterface] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NULL,
    [interfaceType] int NULL,
    [interfaceName] nvarchar(max) NULL,
    [interfaceReturn] nvarchar(max) NULL,
    [interfaceParameters] nvarchar(max) NULL,
    [interfaceDesc] nvarchar(max) NULL,
    [interfaceSource] nvarchar(max) NULL,
    [t] datetime NULL,
    [interfaceRaw] nvarchar(max) NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooConfiguration] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [configuration_title] nvarchar(max) NULL,
    [configuration_key] nvarchar(max) NULL,
    [configuration_value] nvarchar(max) NULL,
    [configuration_description] nvarchar(max) NULL,
    [configuration_group_id] int NULL,
    [sort_order] int NULL,
    [last_modified] datetime NULL,
    [date_added] datetime NULL,
    [use_function] nvarchar(max) NULL,
    [set_function] nvarchar(max) NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooGroupInCategory] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [categoryId] int NULL,
    [groupId] uniqueidentifier NULL,
    [t] datetime NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooGroupSet] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [mainGroup] uniqueidentifier NULL,
    [subGroup] uniqueidentifier NULL,
    [t] datetime NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooUsersAutoGroup] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [userId] uniqueidentifier NULL,
    [groupId] uniqueidentifier NULL,
    [categoryId] int NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooUsersInGroup] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [userId] uniqueidentifier NULL,
    [groupId] uniqueidentifier NULL,
    [companyId] int NULL,
    [t] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooAbsctract] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [abstract_name] nvarchar(max) NULL,
    [abstract_id] nvarchar(max) NULL,
    [abstract_route] nvarchar(max) NULL,
    [abstract_desc] nvarchar(max) NULL,
    [abstract_version] nvarchar(max) NULL,
    [abstract_reference] nvarchar(max) NULL,
    [procedure_list] nvarchar(max) NULL,
    [exta] nvarchar(max) NULL,
    [extb] nvarchar(max) NULL,
    [extc] nvarchar(max) NULL,
    [extd] nvarchar(max) NULL,
    [exte] nvarchar(max) NULL,
    [t1] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooProcedure] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [procedure_name] nvarchar(max) NULL,
    [procedure_id] nvarchar(max) NULL,
    [procedure_desc] nvarchar(max) NULL,
    [procedure_code] nvarchar(max) NULL,
    [procedure_version] nvarchar(max) NULL,
    [procedure_input] nvarchar(max) NULL,
    [procedure_reference] nvarchar(max) NULL,
    [procedure_category] nvarchar(max) NULL,
    [exta] nvarchar(max) NULL,
    [extb] nvarchar(max) NULL,
    [extc] nvarchar(max) NULL,
    [extd] nvarchar(max) NULL,
    [exte] nvarchar(max) NULL,
    [t1] datetime NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooApiAuth] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [itemAuthId] int NULL,
    [roleId] uniqueidentifier NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooTransformColumn] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [include_on] nvarchar(max) NULL,
    [target_column_id] int NULL,
    [source_column_id] int NULL,
    [pk] smallint NULL,
    [transform_type] int NULL,
    [transform_expression] nvarchar(max) NULL,
    [transform_order] int NULL,
    [create_time] datetime NULL,
    [last_update_by] uniqueidentifier NULL,
    [last_update_time] datetime NULL,
    [source_category_id] int NULL,
    [target_category_id] int NULL,
    [companyId] int NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[aspnet_Applications] (
    [ApplicationName] nvarchar(256) NOT NULL,
    [LoweredApplicationName] nvarchar(256) NOT NULL,
    [ApplicationId] uniqueidentifier NOT NULL,
    [Description] nvarchar(256) NULL,
    PRIMARY KEY ([ApplicationId])
)
GO

CREATE TABLE [dbo].[aspnet_Membership] (
    [ApplicationId] uniqueidentifier NOT NULL,
    [UserId] uniqueidentifier NOT NULL,
    [Password] nvarchar(128) NOT NULL,
    [PasswordFormat] int NOT NULL DEFAULT 0,
    [PasswordSalt] nvarchar(128) NOT NULL,
    [MobilePIN] nvarchar(16) NULL,
    [Email] nvarchar(256) NULL,
    [LoweredEmail] nvarchar(256) NULL,
    [PasswordQuestion] nvarchar(256) NULL,
    [PasswordAnswer] nvarchar(128) NULL,
    [IsApproved] bit NOT NULL,
    [IsLockedOut] bit NOT NULL DEFAULT 0,
    [CreateDate] datetime NOT NULL,
    [LastLoginDate] datetime NOT NULL,
    [LastPasswordChangedDate] datetime NOT NULL,
    [LastLockoutDate] datetime NOT NULL,
    [FailedPasswordAttemptCount] int NOT NULL DEFAULT 0,
    [FailedPasswordAttemptWindowStart] datetime NOT NULL,
    [FailedPasswordAnswerAttemptCount] int NOT NULL DEFAULT 0,
    [FailedPasswordAnswerAttemptWindowStart] datetime NOT NULL,
    [Comment] nvarchar(max) NULL,
    [companyId] int NULL,
    PRIMARY KEY ([UserId])
)
GO

INSERT INTO [dbo].[aspnet_Applications] ([ApplicationName], [LoweredApplicationName], [ApplicationId], [Description]) VALUES (N'CyvaVel', N'cyvavel', '5d7e1a52-0c3e-4f0e-9d5b-1f2a3b4c5d6e', NULL)
GO
