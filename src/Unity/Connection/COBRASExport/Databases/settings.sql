-- The settings database (settings.mdb): saved server logins and backup settings per server.
-- The login window adds its newer columns and the EmailNotification table at start.
CREATE TABLE Servers (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ServerName TEXT(255) COLLATE NOCASE,
    LoginName TEXT(64),
    Port INTEGER,
    PWHash TEXT(64)
);
CREATE TABLE BackupSettings (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ServerName TEXT(255) COLLATE NOCASE,
    BackupFolder TEXT(255),
    IncludeVoiceNames BIT,
    IncludeGreetings BIT,
    IncludeMessages BIT,
    IncludeSecureMessages BIT,
    MessageAge INTEGER
);
