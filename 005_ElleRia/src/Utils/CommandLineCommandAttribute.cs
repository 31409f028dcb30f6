/*
 * Attribute carrying a command's text, usage string and unknown-parameter flag; it applies once
 * per class and is inherited by subclasses.
 */
using System;

namespace ElleRia.Utils
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class CommandLineCommandAttribute : Attribute
    {
        private string text;

        public CommandLineCommandAttribute()
        {
            this.ThrowOnUnknownParams = true;
        }

        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Chains to the parameterless constructor, so ThrowOnUnknownParams starts out true here
        /// too.
        /// </summary>
        public CommandLineCommandAttribute(string text) : this()
        {
            this.text = text;
        }

        public bool ThrowOnUnknownParams { get; set; }

        public string Usage { get; set; }
    }
}
