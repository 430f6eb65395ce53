namespace CommonLibrary
{
    /// <summary>
    /// Database client type
    /// </summary>
    public enum DbClientType
    {
        SqlClient
    }
}
