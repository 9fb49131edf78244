-- Master database (catalog CyvaVelMaster): the companies, each company's database (coo) and the
-- database registry (CooDb) that SCS.DictionaryConfig reads. Statements are separated by GO lines.

CREATE TABLE [dbo].[Company] (
    [ID] int IDENTITY(1,1) NOT NULL,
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

CREATE TABLE [dbo].[coo] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [companyId] int NOT NULL,
    [dbId] int NOT NULL,
    [icount] int NULL,
    [vip] bit NULL,
    PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[CooDb] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [dbString] nvarchar(max) NOT NULL,
    [icount] int NULL DEFAULT 0,
    [initialCatalog] nvarchar(128) NULL,
    [userId] nvarchar(128) NULL,
    [password] nvarchar(128) NULL,
    [dataSource] nvarchar(128) NULL,
    PRIMARY KEY ([ID])
)
GO

INSERT INTO [dbo].[CooDb] ([dbString], [icount], [initialCatalog], [userId], [password], [dataSource]) VALUES (N'Data Source=127.0.0.1,14330;Initial Catalog=CyvaVel;User ID=sa;Password=sa', 0, N'CyvaVel', N'sa', N'sa', N'127.0.0.1,14330')
GO
