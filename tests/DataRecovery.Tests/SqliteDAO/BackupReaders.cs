using Xunit;

namespace DataRecovery.Tests.SqliteDAO
{
    /// <summary>
    /// The readers share one manifest (ManifestManager's instance): their tests run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class BackupReaders
    {
        public const string Name = "Backup readers";
    }
}
