using System;

namespace Quarizo
{
    /// <summary>
    /// Marks a static property whose value is offered to other components, such as the format
    /// sets that FentaLioFormat publishes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class PublishAttribute : Attribute
    {
    }
}
