using System;
using System.Collections.Generic;

namespace BelbeVia.Data
{
    /// <summary>
    /// Registry collection parameters.
    /// </summary>
    public class RegistryParameters : AuditScriptParameters
    {
        /// <summary>
        /// Which registry modules run: the API module, the raw hive reader, or both.
        /// </summary>
        public enum RegistryMode
        {
            API,
            Raw,
            Both
        }

        #region Fields
        private RegistryMode mode = RegistryMode.API;
        private string path;
        private string pathRegex;
        private string valueRegex;
        private string regexType;
        private object depth;
        #endregion

        /// <summary>
        /// Which registry modules run.
        /// </summary>
        public RegistryMode Mode
        {
            get { return this.mode; }
            set { if (!object.Equals(value, this.mode)) { this.OnPropertyChanging("Mode"); this.mode = value; this.OnPropertyChanged("Mode"); } }
        }
        /// <summary>
        /// The key path to start at.
        /// </summary>
        public string Path
        {
            get { return this.path; }
            set { if (!object.Equals(value, this.path)) { this.OnPropertyChanging("Path"); this.path = value; this.OnPropertyChanged("Path"); } }
        }
        /// <summary>
        /// Regular expression the key paths must match.
        /// </summary>
        public string PathRegex
        {
            get { return this.pathRegex; }
            set { if (!object.Equals(value, this.pathRegex)) { this.OnPropertyChanging("PathRegex"); this.pathRegex = value; this.OnPropertyChanged("PathRegex"); } }
        }
        /// <summary>
        /// Regular expression the values must match.
        /// </summary>
        public string ValueRegex
        {
            get { return this.valueRegex; }
            set { if (!object.Equals(value, this.valueRegex)) { this.OnPropertyChanging("ValueRegex"); this.valueRegex = value; this.OnPropertyChanged("ValueRegex"); } }
        }
        /// <summary>
        /// The value types the regular expression applies to.
        /// </summary>
        public string RegexType
        {
            get { return this.regexType; }
            set { if (!object.Equals(value, this.regexType)) { this.OnPropertyChanging("RegexType"); this.regexType = value; this.OnPropertyChanged("RegexType"); } }
        }
        /// <summary>
        /// How many levels below Path are read; empty for all.
        /// </summary>
        public object Depth
        {
            get { return this.depth; }
            set { if (!object.Equals(value, this.depth)) { this.OnPropertyChanging("Depth"); this.depth = value; this.OnPropertyChanged("Depth"); } }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            RegistryParameters that = obj as RegistryParameters;
            if (that == null)
            {
                return false;
            }

            return
                AreParametersEqual(this.Mode, that.Mode) &&
                AreParametersEqual(this.Path, that.Path) &&
                AreParametersEqual(this.PathRegex, that.PathRegex) &&
                AreParametersEqual(this.ValueRegex, that.ValueRegex) &&
                AreParametersEqual(this.RegexType, that.RegexType) &&
                AreParametersEqual(this.Depth, that.Depth) &&
                base.Equals(obj);
        }

        /// <summary>
        /// Takes in the other set's registry modules and the key and expressions not set here.
        /// </summary>
        public override void FixScript(AuditScriptParameters that)
        {
            RegistryParameters other = that as RegistryParameters;
            if (other == null)
            {
                return;
            }
            // Registry modules the other set runs are run here too, and its key and expressions fill those
            // not set here.
            if (other.Mode != this.Mode)
            {
                this.Mode = RegistryMode.Both;
            }
            if (string.IsNullOrEmpty(this.Path))
            {
                this.Path = other.Path;
            }
            if (string.IsNullOrEmpty(this.PathRegex))
            {
                this.PathRegex = other.PathRegex;
            }
            if (string.IsNullOrEmpty(this.ValueRegex))
            {
                this.ValueRegex = other.ValueRegex;
            }
            if (string.IsNullOrEmpty(this.RegexType))
            {
                this.RegexType = other.RegexType;
            }
            base.FixScript(that);
        }
    }
}
