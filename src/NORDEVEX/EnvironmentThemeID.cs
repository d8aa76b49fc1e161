namespace NORDEVEX
{
    /// <summary>
    /// Look of the floor a boss effect lands on; ground cracks pick their colour by it.
    /// </summary>
    public enum EnvironmentThemeID
    {
        Dungeon,
        Library
    }
}
