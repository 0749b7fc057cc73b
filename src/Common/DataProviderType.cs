namespace Common
{
    /// <summary>
    /// Database kinds that DbUtil can open.
    /// </summary>
    public enum DataProviderType { SqlServer };
}
