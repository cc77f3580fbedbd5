public enum StartMode
{
    /// <summary>
    /// Auto is value 0, the same value GameStartContext.Mode is given at start.
    /// </summary>
    Auto,
    NewGame,
    LoadGame
}
