namespace BackupProject.Backup.BackupDecription
{
    /// <summary>
    /// The domains of a backup's files, named as the backup names them (DecryptByDomain uses the
    /// name as the domain prefix).
    /// </summary>
    public enum FileDomain
    {
        AppDomain,
        CameraRollDomain,
        DatabaseDomain,
        HomeDomain,
        KeychainDomain,
        ManagedPreferencesDomain,
        MediaDomain,
        MobileDeviceDomain,
        RootDomain,
        SystemPreferencesDomain,
        WirelessDomain
    }
}
