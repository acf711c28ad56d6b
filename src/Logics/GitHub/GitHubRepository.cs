namespace RenroLor.Logics.GitHub
{
    /// <summary>
    /// The repository an error report is filed for.
    /// </summary>
    public enum GitHubRepository
    {
        Velrora,
        RenroLor
    }

    public enum ReportResultType
    {
        Success,
        Failed,
        Duplicated,
        Blocked
    }
}
