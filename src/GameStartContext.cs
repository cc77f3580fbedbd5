public static class GameStartContext
{
    /// <summary>
    /// One static, writable value shared by every reader; it holds Auto until code assigns another
    /// mode.
    /// </summary>
    public static StartMode Mode = StartMode.Auto;
}
