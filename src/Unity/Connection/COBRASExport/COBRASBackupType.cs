/*
 * Numbered kinds of backup, from a full backup to one limited to tenants.
 */
namespace Calranex.Unity.Connection.COBRASExport
{
    public enum COBRASBackupType
    {
        FullBackup = 0,
        HotMode = 1,
        LimitedBackupMode = 2,
        TenantBackup = 3
    }
}
