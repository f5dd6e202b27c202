namespace LegacyRMDataSizeCalculate
{
    /// <summary>
    /// The int that the newer server stores in MigrationInfoes.MigrationStatus.
    /// </summary>
    public enum MigrationStatus
    {
        Finished = 1,
        FinishedWithOffLine = 2
    }
}
