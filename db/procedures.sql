-- BI Hub stored procedures for MariaDB 10.11 (one per [dbo].[UspX] the code calls). Parameters carry the callers'
-- names without '@', so columns are always qualified; table-valued parameters arrive as JSON arrays of row objects.
-- Write results are the rows the CALL affects; where a caller reads 0 ReturnValue is also 1, where it reads -1
-- (invalid role/asset/tenant) ReturnValue is -1 and no row changes.
DELIMITER //

CREATE OR REPLACE PROCEDURE UspUserAssetDetails(UserId TEXT, TenantId TEXT, AssetId TEXT, AssetType TEXT)
SELECT a.TenantId, a.AssetId, a.AssetType, a.AssetName, a.EmbedUrl, a.WebUrl, a.DatasetId,
  COALESCE(m.DynamicDatasetId, d.DatasetId) BindedDatasetId, a.ReportType, a.ReportPages,
  a.IsEffectiveIdentityRolesRequired, a.IsEffectiveIdentityRequired, m.RoleId, r.RoleName,
  r.CanView, r.CanCreate, r.CanEdit, r.CanExport, m.RlsRole
FROM (SELECT v.*, ROW_NUMBER() OVER (PARTITION BY v.AssetId
        ORDER BY v.Src, x.CanCreate + x.CanEdit + x.CanExport + x.CanView DESC) n
      FROM UserAssetAccess v JOIN Role x ON x.RoleId = v.RoleId WHERE v.UserId = UserId) m
JOIN Asset a ON a.AssetId = m.AssetId
JOIN Role r ON r.RoleId = m.RoleId
LEFT JOIN DatasetBind d ON d.TenantId = a.TenantId AND d.ReportId = a.AssetId
WHERE m.n = 1 AND (TenantId IS NULL OR a.TenantId = TenantId) AND (AssetId IS NULL OR a.AssetId = AssetId)
  AND (AssetType IS NULL OR a.AssetType = AssetType)
ORDER BY a.TenantId, a.AssetName//

CREATE OR REPLACE PROCEDURE UspServicePrincipalProfile(UserId TEXT, TenantId TEXT)
SELECT v.UserId, t.TenantId, t.TenantName, t.ServicePrincipalProfileId, t.CapacityId, r.RoleName
FROM UserTenantAccess v JOIN Tenant t ON t.TenantId = v.TenantId
LEFT JOIN UserTenant ut ON ut.UserId = v.UserId AND ut.TenantId = v.TenantId
LEFT JOIN Role r ON r.RoleId = ut.RoleId
WHERE v.UserId = UserId AND (TenantId IS NULL OR t.TenantId = TenantId)
ORDER BY t.TenantName//

CREATE OR REPLACE PROCEDURE UspUserDetails(UserId TEXT)
SELECT t.TenantId, t.DefaultThemeId, t.TenantName, r.RoleName TenantLevelRole, g.GroupId, g.DisplayName, g.Description
FROM UserTenantAccess v JOIN Tenant t ON t.TenantId = v.TenantId
LEFT JOIN UserTenant ut ON ut.UserId = v.UserId AND ut.TenantId = v.TenantId
LEFT JOIN Role r ON r.RoleId = ut.RoleId
LEFT JOIN (UserGroup ug JOIN Groups g ON g.GroupId = ug.GroupId) ON ug.UserId = v.UserId AND g.TenantId = v.TenantId
WHERE v.UserId = UserId
ORDER BY t.TenantName//

CREATE OR REPLACE PROCEDURE UspUserPreferences(StatementType TEXT, UserId TEXT, UserPreference LONGTEXT)
BEGIN
  IF StatementType = 'Update' THEN
    INSERT INTO Users (UserId, UserPreference) VALUES (UserId, UserPreference)
      ON DUPLICATE KEY UPDATE UserPreference = VALUES(UserPreference);
  END IF;
  SELECT u.UserPreference FROM Users u WHERE u.UserId = UserId;
END//

CREATE OR REPLACE PROCEDURE UspAdminUserAssetDetails(UserId TEXT, TenantAdminId TEXT, TenantId TEXT, RoleId TEXT,
  AssetId TEXT, PageNumber INT, PageSize INT)
BEGIN
  DECLARE fromRank INT DEFAULT IF(PageSize > 0, (GREATEST(PageNumber, 1) - 1) * PageSize + 1, 1);
  DECLARE toRank INT DEFAULT IF(PageSize > 0, fromRank + PageSize - 1, 2147483647);
  SELECT * FROM (SELECT f.*, MAX(f.UserRank) OVER () TotalCount
    FROM (SELECT v.UserId, t.TenantId, t.TenantName, tr.RoleName TenantLevelRole, m.AssetId, a.AssetName, a.AssetType,
            m.RlsRole, m.RoleId, r.RoleName, r.CanCreate, r.CanEdit, r.CanView, r.CanExport,
            DENSE_RANK() OVER (ORDER BY v.UserId) UserRank
          FROM UserTenantAccess v JOIN Tenant t ON t.TenantId = v.TenantId
          LEFT JOIN UserTenant ut ON ut.UserId = v.UserId AND ut.TenantId = v.TenantId
          LEFT JOIN Role tr ON tr.RoleId = ut.RoleId
          LEFT JOIN UserRoleMapping m ON m.UserId = v.UserId AND m.TenantId = v.TenantId
          LEFT JOIN Asset a ON a.AssetId = m.AssetId
          LEFT JOIN Role r ON r.RoleId = m.RoleId
          WHERE (UserId IS NULL OR v.UserId = UserId) AND (TenantId IS NULL OR v.TenantId = TenantId)
            AND (RoleId IS NULL OR m.RoleId = RoleId) AND (AssetId IS NULL OR m.AssetId = AssetId)
            AND (TenantAdminId IS NULL OR v.TenantId IN (SELECT o.TenantId FROM UserTenant o
              JOIN Role orl ON orl.RoleId = o.RoleId WHERE o.UserId = TenantAdminId AND orl.RoleName = 'Owner'))) f) p
  WHERE p.UserRank BETWEEN fromRank AND toRank
  ORDER BY p.UserId, p.TenantName, p.AssetName;
END//

CREATE OR REPLACE PROCEDURE UspRoleTable(StatementType TEXT, RoleId TEXT, RoleName TEXT, CanCreate BOOLEAN,
  CanEdit BOOLEAN, CanExport BOOLEAN, CanView BOOLEAN, OUT OutputParameter VARCHAR(200), OUT ReturnValue INT)
BEGIN
  SET ReturnValue = 0;
  IF StatementType = 'Select' THEN
    SELECT r.* FROM Role r WHERE (RoleId IS NULL OR r.RoleId = RoleId) AND (RoleName IS NULL OR r.RoleName = RoleName)
    ORDER BY r.RoleName;
  ELSEIF EXISTS (SELECT 1 FROM Role r WHERE r.RoleName = RoleName AND (StatementType = 'Insert' OR r.RoleId <> RoleId)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '409;Role with the same name already exist, Please provide a different name.';
  ELSEIF StatementType = 'Insert' THEN
    SET OutputParameter = UUID();
    INSERT INTO Role VALUES (OutputParameter, RoleName, IFNULL(CanCreate, 0), IFNULL(CanEdit, 0), IFNULL(CanExport, 0),
      IFNULL(CanView, 0), 1);
  ELSEIF NOT EXISTS (SELECT 1 FROM Role r WHERE r.RoleId = RoleId) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '404;Role doesn''t exist.';
  ELSEIF EXISTS (SELECT 1 FROM Role r WHERE r.RoleId = RoleId AND NOT r.IsEditable) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '400;Default roles cannot be changed or deleted.';
  ELSEIF StatementType = 'Update' THEN
    UPDATE Role r SET r.RoleName = IFNULL(RoleName, r.RoleName), r.CanCreate = IFNULL(CanCreate, r.CanCreate),
      r.CanEdit = IFNULL(CanEdit, r.CanEdit), r.CanExport = IFNULL(CanExport, r.CanExport), r.CanView = IFNULL(CanView, r.CanView)
    WHERE r.RoleId = RoleId;
    SET OutputParameter = RoleId;
  ELSEIF StatementType = 'Delete' THEN
    IF EXISTS (SELECT 1 FROM UserRoleMapping m WHERE m.RoleId = RoleId UNION ALL SELECT 1 FROM UserTenant m WHERE m.RoleId = RoleId
        UNION ALL SELECT 1 FROM AssetGroup m WHERE m.RoleId = RoleId UNION ALL SELECT 1 FROM Groups m WHERE m.RoleId = RoleId) THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '409;Role is assigned and cannot be deleted.';
    END IF;
    DELETE r FROM Role r WHERE r.RoleId = RoleId;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspUserRoleMappingTable(StatementType TEXT, UserId TEXT, TenantId TEXT, AssetId TEXT, RoleId TEXT,
  RlsRole TEXT, DynamicDatasetId TEXT, AssetName TEXT, AssetType TEXT, DatasetId TEXT, EmbedUrl TEXT, WebUrl TEXT,
  ReportType TEXT, IsEffectiveIdentityRequired BOOLEAN, IsEffectiveIdentityRolesRequired BOOLEAN, RolesSupported TEXT,
  ReportPages LONGTEXT, AssetsWithRolesTable LONGTEXT, OUT ReturnValue INT)
BEGIN
  SET ReturnValue = 0;
  IF StatementType = 'Select' THEN
    SELECT m.AssetId, m.RoleId, m.RlsRole, m.DynamicDatasetId FROM UserRoleMapping m
    WHERE m.UserId = UserId AND m.TenantId = TenantId;
  ELSEIF StatementType = 'Delete' THEN
    DELETE m FROM UserRoleMapping m WHERE m.UserId = UserId AND m.TenantId = TenantId AND m.AssetId IN
      (SELECT j.AssetId FROM JSON_TABLE(AssetsWithRolesTable, '$[*]' COLUMNS (AssetId VARCHAR(36) PATH '$.AssetId')) j);
  ELSEIF StatementType = 'Insert' THEN
    IF AssetName IS NOT NULL THEN -- 001 (save/clone report): register the new report, then map its owner
      INSERT INTO Asset (AssetId, TenantId, AssetType, AssetName, EmbedUrl, WebUrl, DatasetId, ReportType, ReportPages,
        IsEffectiveIdentityRequired, IsEffectiveIdentityRolesRequired, RolesSupported)
      VALUES (AssetId, TenantId, AssetType, AssetName, EmbedUrl, WebUrl, DatasetId, ReportType, ReportPages,
        IFNULL(IsEffectiveIdentityRequired, 0), IFNULL(IsEffectiveIdentityRolesRequired, 0), RolesSupported)
      ON DUPLICATE KEY UPDATE LastModifiedDate = NOW();
    END IF;
    IF NOT EXISTS (SELECT 1 FROM Asset a WHERE a.AssetId = AssetId AND a.TenantId = TenantId)
        OR NOT EXISTS (SELECT 1 FROM Role r WHERE r.RoleId = RoleId) THEN
      SET ReturnValue = -1;
    ELSE
      INSERT IGNORE INTO Users (UserId) VALUES (UserId);
      INSERT IGNORE INTO UserRoleMapping VALUES (UserId, TenantId, AssetId, RoleId, RlsRole, NULLIF(DynamicDatasetId, ''));
      IF ROW_COUNT() = 0 THEN SET ReturnValue = 1; END IF;
    END IF;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspUserTable(StatementType TEXT, UserId TEXT, RoleId TEXT, TenantId TEXT, AssetId TEXT,
  RlsRole TEXT, DynamicDatasetId TEXT, TenantAdminId TEXT, OUT ReturnValue INT)
BEGIN
  DECLARE tenants TEXT;
  SET ReturnValue = 0;
  IF StatementType = 'Insert' THEN
    CALL UspUserRoleMappingTable('Insert', UserId, TenantId, AssetId, RoleId, RlsRole, DynamicDatasetId,
      NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, ReturnValue);
  ELSEIF StatementType = 'Delete' AND TenantAdminId IS NULL THEN
    DELETE u FROM Users u WHERE u.UserId = UserId;
  ELSEIF StatementType = 'Delete' THEN -- a tenant admin removes the user from the tenants they own only
    SET tenants = (SELECT GROUP_CONCAT(o.TenantId) FROM UserTenant o JOIN Role r ON r.RoleId = o.RoleId
      WHERE o.UserId = TenantAdminId AND r.RoleName = 'Owner');
    DELETE ug FROM UserGroup ug JOIN Groups g ON g.GroupId = ug.GroupId WHERE ug.UserId = UserId AND FIND_IN_SET(g.TenantId, tenants);
    DELETE ut FROM UserTenant ut WHERE ut.UserId = UserId AND FIND_IN_SET(ut.TenantId, tenants);
    DELETE m FROM UserRoleMapping m WHERE m.UserId = UserId AND FIND_IN_SET(m.TenantId, tenants);
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspUpdateDynamicDatasetIdForAsset(StatementType TEXT, AssetId TEXT, DynamicDatasetId TEXT, UserId TEXT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM UserRoleMapping m WHERE m.UserId = UserId AND m.AssetId = AssetId) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '404;User doesn''t have this role/asset/tenant.';
  END IF;
  UPDATE UserRoleMapping m SET m.DynamicDatasetId = IF(StatementType = 'Delete', NULL, NULLIF(DynamicDatasetId, ''))
  WHERE m.UserId = UserId AND m.AssetId = AssetId;
  IF StatementType = 'Update' THEN
    SELECT m.AssetId, m.DynamicDatasetId FROM UserRoleMapping m WHERE m.UserId = UserId AND m.AssetId = AssetId;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspAssetTable(StatementType TEXT, TenantId TEXT, Assets LONGTEXT)
BEGIN
  IF StatementType = 'Select' THEN
    SELECT a.* FROM Asset a WHERE a.TenantId = TenantId ORDER BY a.AssetType, a.AssetName;
  ELSEIF StatementType = 'Delete' THEN
    DELETE a FROM Asset a WHERE a.TenantId = TenantId;
  ELSEIF StatementType = 'Insert' THEN -- refresh: the tenant's assets become exactly those of @Assets
    DELETE a FROM Asset a WHERE a.TenantId = TenantId
      AND NOT JSON_CONTAINS(IFNULL(JSON_EXTRACT(Assets, '$[*].AssetId'), '[]'), JSON_QUOTE(a.AssetId));
    INSERT INTO Asset (AssetId, TenantId, AssetType, AssetName, EmbedUrl, WebUrl, DatasetId, ReportType, ReportPages,
      IsEffectiveIdentityRequired, IsEffectiveIdentityRolesRequired, RolesSupported)
    SELECT j.AssetId, TenantId, j.AssetType, j.AssetName, j.EmbedUrl, j.WebUrl, j.DatasetId, j.ReportType, j.ReportPages,
      IFNULL(j.IsEffectiveIdentityRequired, 0), IFNULL(j.IsEffectiveIdentityRolesRequired, 0), j.RolesSupported
    FROM JSON_TABLE(Assets, '$[*]' COLUMNS (AssetId VARCHAR(36) PATH '$.AssetId', AssetType VARCHAR(20) PATH '$.AssetType',
      AssetName VARCHAR(256) PATH '$.AssetName', EmbedUrl TEXT PATH '$.EmbedUrl', WebUrl TEXT PATH '$.WebUrl',
      DatasetId VARCHAR(36) PATH '$.DatasetId', ReportType VARCHAR(50) PATH '$.ReportType', ReportPages LONGTEXT PATH '$.ReportPages',
      IsEffectiveIdentityRequired BOOLEAN PATH '$.IsEffectiveIdentityRequired',
      IsEffectiveIdentityRolesRequired BOOLEAN PATH '$.IsEffectiveIdentityRolesRequired',
      RolesSupported TEXT PATH '$.RolesSupported')) j
    ON DUPLICATE KEY UPDATE AssetType = VALUES(AssetType), AssetName = VALUES(AssetName), EmbedUrl = VALUES(EmbedUrl),
      WebUrl = VALUES(WebUrl), DatasetId = VALUES(DatasetId), ReportType = VALUES(ReportType), ReportPages = VALUES(ReportPages),
      IsEffectiveIdentityRequired = VALUES(IsEffectiveIdentityRequired),
      IsEffectiveIdentityRolesRequired = VALUES(IsEffectiveIdentityRolesRequired), RolesSupported = VALUES(RolesSupported),
      LastModifiedDate = NOW();
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspTenantTable(StatementType TEXT, TenantId TEXT, TenantName TEXT, ServicePrincipalProfileId TEXT,
  CapacityId TEXT, DefaultThemeId TEXT, OUT ReturnValue INT)
BEGIN
  SET ReturnValue = 0;
  IF StatementType = 'Select' THEN
    SELECT t.* FROM Tenant t WHERE (TenantId IS NULL OR t.TenantId = TenantId) AND (TenantName IS NULL OR t.TenantName = TenantName)
    ORDER BY t.TenantName;
  ELSEIF StatementType = 'Insert' THEN
    INSERT INTO Tenant (TenantId, TenantName, ServicePrincipalProfileId) VALUES (TenantId, TenantName, ServicePrincipalProfileId);
  ELSEIF StatementType = 'Update' THEN -- a rename or theme change keeps the capacity; a capacity update (neither sent)
    -- stores CapacityId, Guid.Empty or NULL (workspace off its capacity) removing it
    UPDATE Tenant t SET t.TenantName = IFNULL(TenantName, t.TenantName), t.DefaultThemeId = IFNULL(DefaultThemeId, t.DefaultThemeId),
      t.CapacityId = IF(COALESCE(TenantName, DefaultThemeId) IS NULL, NULLIF(CapacityId, '00000000-0000-0000-0000-000000000000'), t.CapacityId)
    WHERE t.TenantId = TenantId;
    SELECT t.* FROM Tenant t WHERE t.TenantId = TenantId;
  ELSEIF StatementType = 'Delete' THEN
    DELETE t FROM Tenant t WHERE t.TenantId = TenantId;
    IF ROW_COUNT() = 0 THEN SET ReturnValue = 1; END IF;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspDatasetBindTable(StatementType TEXT, ReportId TEXT, DatasetId TEXT, TenantId TEXT)
BEGIN
  IF StatementType = 'Select' THEN
    SELECT d.* FROM DatasetBind d WHERE d.TenantId = TenantId AND (ReportId IS NULL OR d.ReportId = ReportId);
  ELSEIF StatementType = 'Insert' AND EXISTS (SELECT 1 FROM Asset a WHERE a.AssetId = ReportId AND a.TenantId = TenantId)
      AND EXISTS (SELECT 1 FROM Asset a WHERE a.AssetId = DatasetId) THEN
    REPLACE INTO DatasetBind VALUES (TenantId, ReportId, DatasetId);
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspUserTenantTable(StatementType TEXT, TenantId TEXT, UserId TEXT, RoleName TEXT)
BEGIN
  DECLARE newRole CHAR(36) DEFAULT (SELECT r.RoleId FROM Role r WHERE r.RoleName = RoleName);
  IF StatementType = 'Select' THEN
    SELECT ut.UserId, ut.TenantId, ut.RoleId, r.RoleName FROM UserTenant ut JOIN Role r ON r.RoleId = ut.RoleId
    WHERE ut.TenantId = TenantId AND (IFNULL(RoleName, 'All') = 'All' OR r.RoleName = RoleName);
  ELSEIF StatementType = 'Delete' THEN
    DELETE ut FROM UserTenant ut WHERE ut.TenantId = TenantId AND ut.UserId = UserId;
  ELSEIF NOT EXISTS (SELECT 1 FROM Tenant t WHERE t.TenantId = TenantId) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '404;Tenant doesn''t exist.';
  ELSEIF newRole IS NULL THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '404;Role doesn''t exist.';
  ELSEIF StatementType = 'Update' THEN
    IF NOT EXISTS (SELECT 1 FROM UserTenant ut WHERE ut.TenantId = TenantId AND ut.UserId = UserId) THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '404;User doesn''t have any roles.';
    END IF;
    UPDATE UserTenant ut SET ut.RoleId = newRole WHERE ut.TenantId = TenantId AND ut.UserId = UserId;
  ELSEIF StatementType = 'Insert' THEN
    INSERT IGNORE INTO Users (UserId) VALUES (UserId);
    INSERT INTO UserTenant VALUES (UserId, TenantId, newRole) ON DUPLICATE KEY UPDATE RoleId = VALUES(RoleId);
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspTenantLevelAccess(TenantUsers LONGTEXT, TenantId TEXT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE TenantUserRows AS SELECT j.UserId, IFNULL(j.TenantId, CAST(TenantId AS CHAR(36))) TenantId, j.RoleId, 0 Valid
  FROM JSON_TABLE(TenantUsers, '$[*]' COLUMNS (UserId VARCHAR(36) PATH '$.UserId', TenantId VARCHAR(36) PATH '$.TenantId',
    RoleId VARCHAR(36) PATH '$.RoleId')) j;
  UPDATE TenantUserRows u SET u.Valid = u.UserId IS NOT NULL AND EXISTS (SELECT 1 FROM Tenant t WHERE t.TenantId = u.TenantId)
    AND EXISTS (SELECT 1 FROM Role r WHERE r.RoleId = u.RoleId);
  INSERT IGNORE INTO Users (UserId) SELECT u.UserId FROM TenantUserRows u WHERE u.Valid;
  INSERT INTO UserTenant SELECT u.UserId, u.TenantId, u.RoleId FROM TenantUserRows u WHERE u.Valid
  ON DUPLICATE KEY UPDATE RoleId = VALUES(RoleId);
  SELECT u.UserId, u.TenantId, u.RoleId FROM TenantUserRows u WHERE NOT u.Valid;
  DROP TEMPORARY TABLE TenantUserRows;
END//

CREATE OR REPLACE PROCEDURE UspGroupsDetails(StatementType TEXT, TenantId TEXT, GroupId TEXT, RoleId TEXT, DisplayName TEXT,
  Description TEXT)
BEGIN
  DECLARE id CHAR(36) DEFAULT IF(StatementType = 'Insert', UUID(), GroupId);
  IF StatementType = 'Insert' THEN
    INSERT INTO Groups SELECT id, TenantId, RoleId, DisplayName, Description FROM DUAL
    WHERE EXISTS (SELECT 1 FROM Tenant t WHERE t.TenantId = TenantId)
      AND (RoleId IS NULL OR EXISTS (SELECT 1 FROM Role r WHERE r.RoleId = RoleId));
  ELSEIF StatementType = 'Update' THEN
    UPDATE Groups g SET g.RoleId = IFNULL(RoleId, g.RoleId), g.DisplayName = IFNULL(DisplayName, g.DisplayName),
      g.Description = IFNULL(Description, g.Description)
    WHERE g.GroupId = id AND g.TenantId = TenantId AND (RoleId IS NULL OR EXISTS (SELECT 1 FROM Role r WHERE r.RoleId = RoleId));
  ELSEIF StatementType = 'Delete' THEN
    DELETE g FROM Groups g WHERE g.GroupId = id;
  END IF;
  IF StatementType <> 'Delete' THEN
    SELECT g.* FROM Groups g WHERE (TenantId IS NULL OR g.TenantId = TenantId) AND (id IS NULL OR g.GroupId = id)
    ORDER BY g.DisplayName;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspUserGroupOperation(StatementType TEXT, TenantId TEXT, GroupId TEXT, UserGroupList LONGTEXT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE GroupUserRows AS SELECT j.UserId FROM JSON_TABLE(IFNULL(UserGroupList, '[]'), '$[*]'
    COLUMNS (UserId VARCHAR(36) PATH '$.UserId')) j;
  IF StatementType = 'Select' THEN
    SELECT ug.UserId FROM UserGroup ug WHERE ug.GroupId = GroupId;
  ELSEIF StatementType = 'Insert' THEN -- users outside the group's tenant are not added and are returned
    INSERT IGNORE INTO UserGroup SELECT g.GroupId, u.UserId FROM GroupUserRows u JOIN Groups g ON g.GroupId = GroupId
    WHERE g.TenantId = TenantId AND u.UserId IN (SELECT v.UserId FROM UserTenantAccess v WHERE v.TenantId = TenantId);
    SELECT u.UserId FROM GroupUserRows u
    WHERE NOT EXISTS (SELECT 1 FROM UserGroup ug WHERE ug.GroupId = GroupId AND ug.UserId = u.UserId);
  ELSEIF StatementType = 'Delete' THEN
    DELETE ug FROM UserGroup ug WHERE ug.GroupId = GroupId AND ug.UserId IN (SELECT u.UserId FROM GroupUserRows u);
  END IF;
  DROP TEMPORARY TABLE GroupUserRows;
END//

CREATE OR REPLACE PROCEDURE UspAssetGroupOperation(StatementType TEXT, TenantId TEXT, GroupId TEXT, AssetId TEXT, RoleId TEXT,
  RlsRole TEXT, AssetGroupRoleList LONGTEXT, AssetGroupList LONGTEXT)
BEGIN
  IF StatementType = 'Select' THEN
    SELECT ag.AssetId, a.AssetName, a.AssetType, a.DatasetId, d.DatasetId BindedDatasetId, ag.RoleId, r.RoleName, ag.RlsRole
    FROM AssetGroup ag JOIN Asset a ON a.AssetId = ag.AssetId JOIN Role r ON r.RoleId = ag.RoleId
    LEFT JOIN DatasetBind d ON d.TenantId = a.TenantId AND d.ReportId = a.AssetId
    WHERE ag.GroupId = GroupId ORDER BY a.AssetName;
  ELSEIF StatementType = 'Insert' THEN -- assets outside the group's tenant or with an unknown role are returned
    CREATE OR REPLACE TEMPORARY TABLE GroupAssetRows AS SELECT j.* FROM JSON_TABLE(IFNULL(AssetGroupRoleList, '[]'), '$[*]'
      COLUMNS (AssetId VARCHAR(36) PATH '$.AssetId', RoleId VARCHAR(36) PATH '$.RoleId', RlsRole TEXT PATH '$.RlsRole')) j;
    INSERT INTO AssetGroup SELECT g.GroupId, u.AssetId, r.RoleId, u.RlsRole FROM GroupAssetRows u
      JOIN Groups g ON g.GroupId = GroupId AND g.TenantId = TenantId
      JOIN Asset a ON a.AssetId = u.AssetId AND a.TenantId = g.TenantId JOIN Role r ON r.RoleId = u.RoleId
    ON DUPLICATE KEY UPDATE RoleId = VALUES(RoleId), RlsRole = VALUES(RlsRole);
    SELECT u.AssetId FROM GroupAssetRows u WHERE NOT EXISTS
      (SELECT 1 FROM AssetGroup ag WHERE ag.GroupId = GroupId AND ag.AssetId = u.AssetId AND ag.RoleId = u.RoleId);
    DROP TEMPORARY TABLE GroupAssetRows;
  ELSEIF StatementType = 'Update' THEN
    UPDATE AssetGroup ag JOIN Groups g ON g.GroupId = ag.GroupId
    SET ag.RoleId = IFNULL((SELECT r.RoleId FROM Role r WHERE r.RoleId = RoleId), ag.RoleId), ag.RlsRole = IFNULL(RlsRole, ag.RlsRole)
    WHERE ag.GroupId = GroupId AND ag.AssetId = AssetId AND (TenantId IS NULL OR g.TenantId = TenantId);
  ELSEIF StatementType = 'Delete' THEN
    DELETE ag FROM AssetGroup ag WHERE ag.GroupId = GroupId AND ag.AssetId IN (SELECT j.AssetId
      FROM JSON_TABLE(AssetGroupList, '$[*]' COLUMNS (AssetId VARCHAR(36) PATH '$.AssetId')) j);
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspThemeDetailsTable(StatementType TEXT, TenantId TEXT, ThemeId TEXT, Name TEXT, Object LONGTEXT,
  ThemeIdType LONGTEXT, OUT OutputParameter VARCHAR(200))
BEGIN
  DECLARE id CHAR(36) DEFAULT IF(StatementType = 'Insert' AND ThemeIdType IS NULL, UUID(), ThemeId);
  DECLARE tenant CHAR(36) DEFAULT NULLIF(TenantId, '00000000-0000-0000-0000-000000000000');
  IF ThemeIdType IS NOT NULL THEN -- assign (Insert) or unassign (Delete) the listed themes to/from the tenant
    CREATE OR REPLACE TEMPORARY TABLE ThemeRows AS SELECT j.ThemeId FROM JSON_TABLE(ThemeIdType, '$[*]'
      COLUMNS (ThemeId VARCHAR(36) PATH '$.ThemeId')) j;
    IF StatementType = 'Insert' THEN
      INSERT IGNORE INTO TenantTheme SELECT tenant, t.ThemeId FROM Theme t JOIN ThemeRows u ON u.ThemeId = t.ThemeId;
    ELSE
      DELETE tt FROM TenantTheme tt WHERE tt.TenantId = tenant AND tt.ThemeId IN (SELECT u.ThemeId FROM ThemeRows u);
    END IF;
    DROP TEMPORARY TABLE ThemeRows;
  ELSEIF StatementType = 'Insert' THEN
    INSERT INTO Theme VALUES (id, Name, Object);
    SET OutputParameter = id;
  ELSEIF StatementType = 'Update' THEN
    UPDATE Theme t SET t.Name = IFNULL(Name, t.Name), t.Object = IFNULL(Object, t.Object) WHERE t.ThemeId = id;
    SET OutputParameter = id;
  ELSEIF StatementType = 'Delete' THEN
    DELETE t FROM Theme t WHERE t.ThemeId = id;
  END IF;
  IF StatementType <> 'Delete' AND ThemeIdType IS NULL THEN
    SELECT t.ThemeId, t.Name, t.Object FROM Theme t WHERE (id IS NULL OR t.ThemeId = id)
      AND (tenant IS NULL OR EXISTS (SELECT 1 FROM TenantTheme tt WHERE tt.TenantId = tenant AND tt.ThemeId = t.ThemeId))
    ORDER BY t.Name;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspBrandDetailsTable(StatementType TEXT, BrandName TEXT, LogoUrl TEXT, ImageExtention TEXT)
BEGIN
  IF StatementType = 'Select' THEN
    SELECT b.BrandName, b.LogoUrl, b.ImageExtension FROM BrandDetails b ORDER BY b.Id LIMIT 1;
  ELSEIF StatementType = 'Insert' THEN
    INSERT INTO BrandDetails (BrandName, LogoUrl, ImageExtension) VALUES (BrandName, LogoUrl, ImageExtention);
  ELSEIF StatementType = 'Update' THEN
    UPDATE BrandDetails b SET b.BrandName = IFNULL(BrandName, b.BrandName), b.LogoUrl = IFNULL(LogoUrl, b.LogoUrl),
      b.ImageExtension = IFNULL(ImageExtention, b.ImageExtension);
  ELSEIF StatementType = 'Delete' THEN
    DELETE FROM BrandDetails;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspReportSubscriptionTable(StatementType TEXT, ReportSubscriptionId TEXT, CreatedByUserId TEXT,
  CreatedByUserName TEXT, SubscriptionName TEXT, ReportId TEXT, BookmarkState LONGTEXT, Subject TEXT, Content LONGTEXT,
  Subscribers TEXT, Schedule TEXT, IsActive BOOLEAN, ReportPageName TEXT, StartDateTime TEXT, EndDateTime TEXT, TimeZone TEXT,
  OUT OutputParameter VARCHAR(200), OUT ReturnValue INT)
BEGIN
  SET ReturnValue = 0;
  IF StatementType = 'Select' THEN
    SELECT s.* FROM ReportSubscription s WHERE (ReportSubscriptionId IS NULL OR s.ReportSubscriptionId = ReportSubscriptionId)
      AND (CreatedByUserId IS NULL OR s.CreatedByUserId = CreatedByUserId) AND (ReportId IS NULL OR s.ReportId = ReportId)
    ORDER BY s.SubscriptionName;
  ELSEIF StatementType = 'Insert' THEN
    IF NOT EXISTS (SELECT 1 FROM UserAssetAccess v WHERE v.UserId = CreatedByUserId AND v.AssetId = ReportId) THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '403;User don''t have access on the report to create a subscription';
    END IF;
    SET OutputParameter = UUID();
    INSERT INTO ReportSubscription VALUES (OutputParameter, SubscriptionName, ReportId, BookmarkState, Schedule, Subscribers,
      Subject, Content, CreatedByUserId, CreatedByUserName, IFNULL(IsActive, 0), ReportPageName, StartDateTime, EndDateTime, TimeZone);
  ELSEIF StatementType = 'Update' THEN -- omitted values (and the unset date 01/01/0001 12:00 AM) keep the stored ones
    UPDATE ReportSubscription s SET s.SubscriptionName = IFNULL(SubscriptionName, s.SubscriptionName),
      s.BookmarkState = IFNULL(BookmarkState, s.BookmarkState), s.Subject = IFNULL(Subject, s.Subject),
      s.Content = IFNULL(Content, s.Content), s.Subscribers = IFNULL(Subscribers, s.Subscribers),
      s.Schedule = IFNULL(Schedule, s.Schedule), s.IsActive = IFNULL(IsActive, s.IsActive),
      s.ReportPageName = IFNULL(ReportPageName, s.ReportPageName), s.TimeZone = IFNULL(TimeZone, s.TimeZone),
      s.CreatedByUserEmail = IFNULL(CreatedByUserName, s.CreatedByUserEmail),
      s.StartDateTime = IFNULL(NULLIF(StartDateTime, '01/01/0001 12:00 AM'), s.StartDateTime),
      s.EndDateTime = IFNULL(NULLIF(EndDateTime, '01/01/0001 12:00 AM'), s.EndDateTime)
    WHERE s.ReportSubscriptionId = ReportSubscriptionId AND s.CreatedByUserId = CreatedByUserId AND s.ReportId = ReportId;
    IF ROW_COUNT() = 0 THEN SET ReturnValue = 1; END IF;
  ELSEIF StatementType = 'Delete' THEN
    DELETE s FROM ReportSubscription s
    WHERE s.ReportSubscriptionId = ReportSubscriptionId AND s.CreatedByUserId = CreatedByUserId AND s.ReportId = ReportId;
    IF ROW_COUNT() = 0 THEN SET ReturnValue = 1; END IF;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspReportBookmarkTable(StatementType TEXT, ReportBookmarkId TEXT, ReportId TEXT, ModifiedByUserId TEXT,
  BookmarkState LONGTEXT, DisplayName TEXT, Type TEXT, OUT OutputParameter VARCHAR(200), OUT ReturnValue INT)
BEGIN
  SET ReturnValue = 0;
  IF StatementType = 'Select' THEN -- the user's own bookmarks and the shared ones of the report
    SELECT b.* FROM ReportBookmark b WHERE b.ReportId = ReportId AND (ReportBookmarkId IS NULL OR b.ReportBookmarkId = ReportBookmarkId)
      AND (b.ModifiedByUserId = ModifiedByUserId OR b.Type = 'Shared')
    ORDER BY b.DisplayName;
  ELSEIF StatementType <> 'Insert' AND NOT EXISTS (SELECT 1 FROM ReportBookmark b WHERE b.ReportBookmarkId = ReportBookmarkId
      AND b.ReportId = ReportId AND b.ModifiedByUserId = ModifiedByUserId) THEN
    IF StatementType = 'Update' THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '403;User don''t have access to update a bookmark';
    END IF;
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '403;User don''t have access to delete a bookmark';
  ELSEIF StatementType <> 'Delete' AND EXISTS (SELECT 1 FROM ReportBookmark b WHERE b.ReportId = ReportId
      AND b.ModifiedByUserId = ModifiedByUserId AND b.DisplayName = DisplayName AND b.ReportBookmarkId <> IFNULL(ReportBookmarkId, '')) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '409;Bookmark''s display name already exists.';
  ELSEIF StatementType = 'Insert' THEN
    IF NOT EXISTS (SELECT 1 FROM UserAssetAccess v WHERE v.UserId = ModifiedByUserId AND v.AssetId = ReportId) THEN
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '403;Either report does not exist or User don''t have access to create a bookmark';
    END IF;
    SET OutputParameter = UUID();
    INSERT INTO ReportBookmark VALUES (OutputParameter, ReportId, BookmarkState, DisplayName, ModifiedByUserId, Type);
  ELSEIF StatementType = 'Update' THEN
    UPDATE ReportBookmark b SET b.BookmarkState = IFNULL(BookmarkState, b.BookmarkState),
      b.DisplayName = IFNULL(DisplayName, b.DisplayName), b.Type = IFNULL(Type, b.Type)
    WHERE b.ReportBookmarkId = ReportBookmarkId;
  ELSEIF StatementType = 'Delete' THEN
    DELETE b FROM ReportBookmark b WHERE b.ReportBookmarkId = ReportBookmarkId;
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspExportHistoryTable(StatementType TEXT, ExportId TEXT, ReportId TEXT, TenantId TEXT, AssetType TEXT,
  ReportName TEXT, PageName TEXT, VisualName TEXT, ExportFormat TEXT, ExportResult TEXT, BookmarkState LONGTEXT, BlobUrl TEXT)
BEGIN
  IF StatementType = 'Insert' THEN
    INSERT INTO ExportHistory (ExportId, ReportId, TenantId, AssetType, ReportName, PageName, VisualName, ExportFormat,
      ExportResult, BookmarkState, BlobUrl)
    VALUES (ExportId, ReportId, TenantId, AssetType, ReportName, PageName, VisualName, ExportFormat, ExportResult, BookmarkState, BlobUrl);
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspActivityLogTable(StatementType TEXT, TraceEvent TEXT, TraceMessage TEXT, TraceId TEXT,
  ParentId TEXT, RequestBody LONGTEXT, AuthUserId TEXT)
BEGIN
  IF StatementType = 'Insert' THEN
    INSERT INTO ActivityLog (TraceEvent, TraceMessage, TraceId, ParentId, RequestBody, AuthUserId)
    VALUES (TraceEvent, TraceMessage, TraceId, ParentId, RequestBody, AuthUserId);
  END IF;
END//

CREATE OR REPLACE PROCEDURE UspDeleteAsset(AssetId TEXT, UserId TEXT, OUT ReturnValue INT)
BEGIN -- 0 rows (not found, or the user has no create/delete right on it) makes the callers answer 409
  SET ReturnValue = 0;
  DELETE a FROM Asset a WHERE a.AssetId = AssetId AND EXISTS (SELECT 1 FROM UserAssetAccess v JOIN Role r ON r.RoleId = v.RoleId
    WHERE v.UserId = UserId AND v.AssetId = AssetId AND r.CanCreate);
  IF ROW_COUNT() = 0 THEN SET ReturnValue = 1; END IF;
END//

CREATE OR REPLACE PROCEDURE UspCleanup()
DELETE u FROM Users u WHERE u.UserPreference IS NULL AND u.UserId NOT IN (SELECT v.UserId FROM UserTenantAccess v)//

DELIMITER ;
