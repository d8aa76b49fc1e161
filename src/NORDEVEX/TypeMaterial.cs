namespace NORDEVEX
{
    /// <summary>
    /// The meta currencies. Currency is 0: CharacterManager passes (int)Currency as the second
    /// amount of DataManager.AddMaterial/SubMaterial, so run pickups change material1 only.
    /// </summary>
    public enum TypeMaterial
    {
        Currency
    }
}
