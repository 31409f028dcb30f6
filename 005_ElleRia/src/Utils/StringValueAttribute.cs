/*
 * Attribute holding one string, set through the constructor and read from StringValue.
 */
using System;

namespace ElleRia.Utils
{
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            this.StringValue = value;
        }
        public string StringValue { get; protected set; }
    }
}
