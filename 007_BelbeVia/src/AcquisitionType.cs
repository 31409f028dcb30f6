namespace BelbeVia
{
    /// <summary>
    /// How memory was acquired; Unknown is the default value of an unset field.
    /// </summary>
    public enum AcquisitionType
    {
        Unknown,
        Driver,
        ProcessMemory
    }
}
