// The logged in player, as the server knows them
public static class NetworkData
{
    /// <summary>
    /// Filled in after login; Send posts both id and key with every request.
    /// </summary>
    public static int id;
    public static string key;
}
