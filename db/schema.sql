-- BI Hub database schema (tables and seed data) for MariaDB 10.11; GUIDs are lower-case CHAR(36) text
ALTER DATABASE CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
SET FOREIGN_KEY_CHECKS = 0;
DROP TABLE IF EXISTS ActivityLog, AssetGroup, UserGroup, Groups, ExportHistory, ReportBookmark, ReportSubscription,
  BrandDetails, TenantTheme, DatasetBind, UserTenant, UserRoleMapping, Asset, Role, Users, Tenant, Theme;
SET FOREIGN_KEY_CHECKS = 1;

CREATE TABLE Theme (
  ThemeId CHAR(36) PRIMARY KEY,
  Name VARCHAR(256) NOT NULL,
  Object LONGTEXT NOT NULL
);

CREATE TABLE Tenant (
  TenantId CHAR(36) PRIMARY KEY,
  TenantName VARCHAR(256) NOT NULL UNIQUE,
  ServicePrincipalProfileId CHAR(36) NOT NULL,
  CapacityId CHAR(36),
  DefaultThemeId CHAR(36),
  FOREIGN KEY (DefaultThemeId) REFERENCES Theme (ThemeId) ON DELETE SET NULL
);

CREATE TABLE Users (
  UserId CHAR(36) PRIMARY KEY,
  UserPreference LONGTEXT
);

CREATE TABLE Role (
  RoleId CHAR(36) PRIMARY KEY,
  RoleName VARCHAR(100) NOT NULL UNIQUE,
  CanCreate BOOLEAN NOT NULL DEFAULT 0,
  CanEdit BOOLEAN NOT NULL DEFAULT 0,
  CanExport BOOLEAN NOT NULL DEFAULT 0,
  CanView BOOLEAN NOT NULL DEFAULT 0,
  IsEditable BOOLEAN NOT NULL DEFAULT 1
);

CREATE TABLE Asset (
  AssetId CHAR(36) PRIMARY KEY,
  TenantId CHAR(36) NOT NULL,
  AssetType VARCHAR(20) NOT NULL,
  AssetName VARCHAR(256),
  EmbedUrl TEXT,
  WebUrl TEXT,
  DatasetId CHAR(36),
  ReportType VARCHAR(50),
  ReportPages LONGTEXT,
  IsEffectiveIdentityRequired BOOLEAN NOT NULL DEFAULT 0,
  IsEffectiveIdentityRolesRequired BOOLEAN NOT NULL DEFAULT 0,
  RolesSupported TEXT,
  CreatedDate DATETIME NOT NULL DEFAULT NOW(),
  LastModifiedDate DATETIME NOT NULL DEFAULT NOW(),
  FOREIGN KEY (TenantId) REFERENCES Tenant (TenantId) ON DELETE CASCADE
);

CREATE TABLE UserRoleMapping (
  UserId CHAR(36) NOT NULL,
  TenantId CHAR(36) NOT NULL,
  AssetId CHAR(36) NOT NULL,
  RoleId CHAR(36) NOT NULL,
  RlsRole TEXT,
  DynamicDatasetId CHAR(36),
  PRIMARY KEY (UserId, AssetId),
  FOREIGN KEY (UserId) REFERENCES Users (UserId) ON DELETE CASCADE,
  FOREIGN KEY (TenantId) REFERENCES Tenant (TenantId) ON DELETE CASCADE,
  FOREIGN KEY (AssetId) REFERENCES Asset (AssetId) ON DELETE CASCADE,
  FOREIGN KEY (RoleId) REFERENCES Role (RoleId)
);

CREATE TABLE UserTenant (
  UserId CHAR(36) NOT NULL,
  TenantId CHAR(36) NOT NULL,
  RoleId CHAR(36) NOT NULL,
  PRIMARY KEY (UserId, TenantId),
  FOREIGN KEY (UserId) REFERENCES Users (UserId) ON DELETE CASCADE,
  FOREIGN KEY (TenantId) REFERENCES Tenant (TenantId) ON DELETE CASCADE,
  FOREIGN KEY (RoleId) REFERENCES Role (RoleId)
);

CREATE TABLE DatasetBind (
  TenantId CHAR(36) NOT NULL,
  ReportId CHAR(36) NOT NULL,
  DatasetId CHAR(36) NOT NULL,
  PRIMARY KEY (TenantId, ReportId),
  FOREIGN KEY (TenantId) REFERENCES Tenant (TenantId) ON DELETE CASCADE,
  FOREIGN KEY (ReportId) REFERENCES Asset (AssetId) ON DELETE CASCADE,
  FOREIGN KEY (DatasetId) REFERENCES Asset (AssetId) ON DELETE CASCADE
);

CREATE TABLE TenantTheme (
  TenantId CHAR(36) NOT NULL,
  ThemeId CHAR(36) NOT NULL,
  PRIMARY KEY (TenantId, ThemeId),
  FOREIGN KEY (TenantId) REFERENCES Tenant (TenantId) ON DELETE CASCADE,
  FOREIGN KEY (ThemeId) REFERENCES Theme (ThemeId) ON DELETE CASCADE
);

CREATE TABLE BrandDetails (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  BrandName VARCHAR(256),
  LogoUrl TEXT,
  ImageExtension VARCHAR(10)
);

CREATE TABLE ReportSubscription (
  ReportSubscriptionId CHAR(36) PRIMARY KEY,
  SubscriptionName VARCHAR(256),
  ReportId CHAR(36) NOT NULL,
  BookmarkState LONGTEXT,
  Schedule VARCHAR(100),
  Subscribers TEXT,
  Subject TEXT,
  Content LONGTEXT,
  CreatedByUserId CHAR(36) NOT NULL,
  CreatedByUserEmail VARCHAR(320),
  IsActive BOOLEAN NOT NULL DEFAULT 0,
  ReportPageName VARCHAR(256),
  StartDateTime VARCHAR(20) NOT NULL,
  EndDateTime VARCHAR(20) NOT NULL,
  TimeZone VARCHAR(256),
  FOREIGN KEY (ReportId) REFERENCES Asset (AssetId) ON DELETE CASCADE
);

CREATE TABLE ReportBookmark (
  ReportBookmarkId CHAR(36) PRIMARY KEY,
  ReportId CHAR(36) NOT NULL,
  BookmarkState LONGTEXT,
  DisplayName VARCHAR(256) NOT NULL,
  ModifiedByUserId CHAR(36) NOT NULL,
  Type VARCHAR(20) NOT NULL,
  UNIQUE (ReportId, ModifiedByUserId, DisplayName),
  FOREIGN KEY (ReportId) REFERENCES Asset (AssetId) ON DELETE CASCADE
);

CREATE TABLE ExportHistory (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  ExportId VARCHAR(200) NOT NULL,
  ReportId CHAR(36),
  TenantId CHAR(36),
  AssetType VARCHAR(50),
  ReportName VARCHAR(256),
  PageName VARCHAR(256),
  VisualName VARCHAR(256),
  ExportFormat VARCHAR(10),
  ExportResult VARCHAR(20),
  BookmarkState LONGTEXT,
  BlobUrl TEXT,
  CreatedDate DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE Groups (
  GroupId CHAR(36) PRIMARY KEY,
  TenantId CHAR(36) NOT NULL,
  RoleId CHAR(36),
  DisplayName VARCHAR(256) NOT NULL,
  Description TEXT,
  FOREIGN KEY (TenantId) REFERENCES Tenant (TenantId) ON DELETE CASCADE,
  FOREIGN KEY (RoleId) REFERENCES Role (RoleId)
);

CREATE TABLE UserGroup (
  GroupId CHAR(36) NOT NULL,
  UserId CHAR(36) NOT NULL,
  PRIMARY KEY (GroupId, UserId),
  FOREIGN KEY (GroupId) REFERENCES Groups (GroupId) ON DELETE CASCADE,
  FOREIGN KEY (UserId) REFERENCES Users (UserId) ON DELETE CASCADE
);

CREATE TABLE AssetGroup (
  GroupId CHAR(36) NOT NULL,
  AssetId CHAR(36) NOT NULL,
  RoleId CHAR(36) NOT NULL,
  RlsRole TEXT,
  PRIMARY KEY (GroupId, AssetId),
  FOREIGN KEY (GroupId) REFERENCES Groups (GroupId) ON DELETE CASCADE,
  FOREIGN KEY (AssetId) REFERENCES Asset (AssetId) ON DELETE CASCADE,
  FOREIGN KEY (RoleId) REFERENCES Role (RoleId)
);

CREATE TABLE ActivityLog (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  TraceEvent VARCHAR(256),
  TraceMessage TEXT,
  TraceId VARCHAR(100),
  ParentId VARCHAR(100),
  RequestBody LONGTEXT,
  AuthUserId CHAR(36),
  CreatedDate DATETIME NOT NULL DEFAULT NOW()
);

-- the tenants each user reaches: tenant-level access, asset mappings and group membership
CREATE OR REPLACE VIEW UserTenantAccess AS
  SELECT UserId, TenantId FROM UserTenant
  UNION SELECT UserId, TenantId FROM UserRoleMapping
  UNION SELECT ug.UserId, g.TenantId FROM UserGroup ug JOIN Groups g ON g.GroupId = ug.GroupId;

-- the assets each user reaches: direct mappings (Src 0) and mappings of the user's groups (Src 1)
CREATE OR REPLACE VIEW UserAssetAccess AS
  SELECT UserId, AssetId, RoleId, RlsRole, DynamicDatasetId, 0 Src FROM UserRoleMapping
  UNION ALL SELECT ug.UserId, ag.AssetId, ag.RoleId, ag.RlsRole, NULL, 1
  FROM UserGroup ug JOIN AssetGroup ag ON ag.GroupId = ug.GroupId;

-- roles the code looks up by name (001 "Owner"; 002 "owner", "viewer", "contributor")
INSERT INTO Role (RoleId, RoleName, CanCreate, CanEdit, CanExport, CanView, IsEditable) VALUES
  (UUID(), 'Owner', 1, 1, 1, 1, 0),
  (UUID(), 'Contributor', 0, 1, 1, 1, 0),
  (UUID(), 'Viewer', 0, 0, 0, 1, 0);

-- table types of the table-valued parameters (SqlClient sends TVP columns unnamed): the TDS stand-in names each
-- TVP's columns after tvp_<Parameter>'s columns, in the order the code builds the DataTable
CREATE OR REPLACE TABLE tvp_Assets (TenantAssetId TEXT, TenantId TEXT, AssetId TEXT, AssetType TEXT, CreatedDate DATETIME,
  IsEffectiveIdentityRolesRequired BOOLEAN, AssetName TEXT, EmbedUrl TEXT, WebUrl TEXT, DatasetId TEXT, ReportType TEXT,
  IsEffectiveIdentityRequired BOOLEAN, LastModifiedDate DATETIME, RolesSupported TEXT, ReportPages LONGTEXT);
CREATE OR REPLACE TABLE tvp_TenantUsers (UserId TEXT, TenantId TEXT, RoleId TEXT);
CREATE OR REPLACE TABLE tvp_AssetsWithRolesTable (AssetId TEXT);
CREATE OR REPLACE TABLE tvp_UserGroupList (UserId TEXT);
CREATE OR REPLACE TABLE tvp_AssetGroupList (AssetId TEXT);
CREATE OR REPLACE TABLE tvp_AssetGroupRoleList (AssetId TEXT, RoleId TEXT, RlsRole TEXT);
CREATE OR REPLACE TABLE tvp_ThemeIdType (ThemeId TEXT);
