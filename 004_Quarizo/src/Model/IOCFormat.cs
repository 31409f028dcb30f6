namespace Quarizo.Model
{
    /// <summary>
    /// The layout of an .ioc file.
    /// </summary>
    public enum IOCFormat
    {
        /// <summary>None of the known layouts.</summary>
        Unknown,
        /// <summary>A resource holding a definition element in no namespace.</summary>
        Old,
        /// <summary>An ioc element as the document element.</summary>
        Unencapsulated,
        /// <summary>An ioc element inside a resource element.</summary>
        Encapsulated
    }
}
