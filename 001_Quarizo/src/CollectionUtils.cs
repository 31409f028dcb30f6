namespace Quarizo
{
    /// <summary>
    /// The collection helpers of ElleRia under the name this library's classes use.
    /// </summary>
    public class CollectionUtils : ElleRia.Utils.CollectionUtils
    {
    }
}
