-- Upgrade 70 makes the Role table; upgrades 71 and 311 write to it columns that no upgrade here
-- makes (AnyVALNEVIKSecurityRole, IsSystemRole) and leave its IsSystem (NOT NULL, no default)
-- empty, so on the table as 70 leaves it they fail on every engine. This gives Role the shape they
-- write to, keeping its rows; SQLite can't add a default to a column, so the table is made anew.
ALTER TABLE [Role] RENAME TO [Role_v70];
CREATE TABLE [Role] ([RecordID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [ChangeCtr] rowversion NOT NULL DEFAULT 0,
    [IsSystem] INTEGER NOT NULL DEFAULT 0, [Name] TEXT, [Description] TEXT, [AnyVALNEVIKSecurityRole] INTEGER, [IsSystemRole] INTEGER);
INSERT INTO [Role] ([RecordID], [IsSystem], [Name], [Description]) SELECT [RecordID], [IsSystem], [Name], [Description] FROM [Role_v70];
DROP TABLE [Role_v70];
CREATE UNIQUE INDEX [UQ__ROLE__0000000000001FBE] ON [Role] ([RecordID]);
