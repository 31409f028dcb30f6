namespace BelbeVia
{
    /// <summary>
    /// How memory was acquired; Unknown is the default value of an unset field.
    /// </summary>
    public enum AcquisitionType
    {
        Unknown,
        Driver,
        ProcessMemory,
        /// <summary>
        /// A driver module's file, as 012 queues it from the modules grid; acquired and stored as Driver.
        /// </summary>
        File,
        /// <summary>
        /// A process's address space, as 012 queues it from a PID column; acquired and stored as ProcessMemory.
        /// </summary>
        Process,
        /// <summary>
        /// What 012's history shows for a stored type other than Driver or ProcessMemory; not acquired.
        /// </summary>
        Physical
    }
}
