-- Tables of TELLERA_OCTOPOD that the code reads but no model creates (IsDbCreate false or no DbMap).
-- Global.asax runs this script at start-up; each CREATE runs only when its table is missing.

IF OBJECT_ID(N'OCTOPOD_MANAGER_USERS') IS NULL
CREATE TABLE OCTOPOD_MANAGER_USERS (
    UserID int IDENTITY(1,1) NOT NULL,
    CreateDate datetime NULL,
    UpdateDate datetime NULL,
    UserName nvarchar(50) NULL,
    UserFullName nvarchar(50) NULL,
    UserPassword nvarchar(50) NULL,
    UserEmail nvarchar(150) NULL,
    UserCustomerID int NULL,
    UserCreateProject bit NULL,
    UserCreateUser bit NULL,
    UserCreateCustomer bit NULL,
    UserCreateLicense bit NULL,
    UserCreateIntegration bit NULL,
    UserActive bit NULL,
    UserOnline bit NULL,
    UserAuthTicket nvarchar(250) NULL,
    UserProjectCustomersID nvarchar(max) NULL,
    UserChatState int NULL,
    UserProjectLook bit NULL,
    CONSTRAINT PK_OCTOPOD_MANAGER_USERS PRIMARY KEY (UserID)
);

IF OBJECT_ID(N'OCTOPOD_CUSTOMERS') IS NULL
CREATE TABLE OCTOPOD_CUSTOMERS (
    CustomerID int IDENTITY(1,1) NOT NULL,
    CustomerType int NULL,
    CustomerName nvarchar(250) NULL,
    CustomerTitle nvarchar(250) NULL,
    CustomerPhone nvarchar(50) NULL,
    CustomerContactPerson nvarchar(250) NULL,
    CustomerContactPhone nvarchar(50) NULL,
    CustomerAdress nvarchar(max) NULL,
    CustomerSeller int NULL,
    CustomerConnectType int NULL,
    CustomerConnectUrl nvarchar(250) NULL,
    CustomerAuthority varbinary(max) NULL,
    CustomerExternalIP nvarchar(50) NULL,
    CustomerClientUrl nvarchar(250) NULL,
    CustomerMacAdress nvarchar(50) NULL,
    CustomerSqlUserName nvarchar(128) NULL,
    CustomerSqlUserPsw nvarchar(128) NULL,
    CustomerClientUserName nvarchar(128) NULL,
    CustomerClientUserPsw nvarchar(128) NULL,
    CustomerVersion nvarchar(50) NULL,
    CONSTRAINT PK_OCTOPOD_CUSTOMERS PRIMARY KEY (CustomerID)
);

IF OBJECT_ID(N'OCTOPOD_CUSTOMERS_PROJECTS_BACKUP') IS NULL
CREATE TABLE OCTOPOD_CUSTOMERS_PROJECTS_BACKUP (
    ProjectID int IDENTITY(1,1) NOT NULL,
    CreateDate datetime NULL,
    CreateUser int NULL,
    UpdateDate datetime NULL,
    UpdateUser int NULL,
    CustomerID int NULL,
    ProjectIDOld int NULL,
    ProjectName nvarchar(250) NULL,
    ProjectData varbinary(max) NULL,
    ProjectWorkFlow varbinary(max) NULL,
    Versiyon int NULL,
    Active bit NULL,
    CONSTRAINT PK_OCTOPOD_CUSTOMERS_PROJECTS_BACKUP PRIMARY KEY (ProjectID)
);

-- One row per licence granted to a customer (Firma = OCTOPOD_CUSTOMERS.CustomerID).
IF OBJECT_ID(N'MANAGER_LICENSES') IS NULL
CREATE TABLE MANAGER_LICENSES (
    UserTableID int IDENTITY(1,1) NOT NULL,
    Firma int NOT NULL,
    ProjeSayisi int NOT NULL,
    FormSayisi int NOT NULL,
    KullaniciSayisi int NOT NULL,
    TestDb bit NOT NULL,
    CONSTRAINT PK_MANAGER_LICENSES PRIMARY KEY (UserTableID)
);

-- One row per lease period of a customer (Firma = OCTOPOD_CUSTOMERS.CustomerID).
IF OBJECT_ID(N'MANAGER_LEASE') IS NULL
CREATE TABLE MANAGER_LEASE (
    Firma int NOT NULL,
    BitisZamani datetime NOT NULL
);
