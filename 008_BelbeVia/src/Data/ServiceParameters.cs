using System;
using System.Collections.Generic;

namespace BelbeVia.Data
{
    /// <summary>
    /// Service collection parameters: the hashes and signature checks of each service's files.
    /// </summary>
    public class ServiceParameters : AuditScriptParameters
    {
        #region Fields
        private bool md5 = true;
        private bool sha1 = false;
        private bool sha256 = false;
        private bool verifyDigitalSignatures = true;
        private bool preserveTimes = false;
        private bool rawMode = false;
        #endregion

        /// <summary>
        /// Whether MD5 is on.
        /// </summary>
        public bool MD5
        {
            get { return this.md5; }
            set { if (value != this.md5) { this.OnPropertyChanging("MD5"); this.md5 = value; this.OnPropertyChanged("MD5"); } }
        }

        /// <summary>
        /// Whether SHA1 is on.
        /// </summary>
        public bool SHA1
        {
            get { return this.sha1; }
            set { if (value != this.sha1) { this.OnPropertyChanging("SHA1"); this.sha1 = value; this.OnPropertyChanged("SHA1"); } }
        }

        /// <summary>
        /// Whether SHA256 is on.
        /// </summary>
        public bool SHA256
        {
            get { return this.sha256; }
            set { if (value != this.sha256) { this.OnPropertyChanging("SHA256"); this.sha256 = value; this.OnPropertyChanged("SHA256"); } }
        }

        /// <summary>
        /// Whether VerifyDigitalSignatures is on.
        /// </summary>
        public bool VerifyDigitalSignatures
        {
            get { return this.verifyDigitalSignatures; }
            set { if (value != this.verifyDigitalSignatures) { this.OnPropertyChanging("VerifyDigitalSignatures"); this.verifyDigitalSignatures = value; this.OnPropertyChanged("VerifyDigitalSignatures"); } }
        }

        /// <summary>
        /// Whether PreserveTimes is on.
        /// </summary>
        public bool PreserveTimes
        {
            get { return this.preserveTimes; }
            set { if (value != this.preserveTimes) { this.OnPropertyChanging("PreserveTimes"); this.preserveTimes = value; this.OnPropertyChanged("PreserveTimes"); } }
        }

        /// <summary>
        /// Whether RawMode is on.
        /// </summary>
        public bool RawMode
        {
            get { return this.rawMode; }
            set { if (value != this.rawMode) { this.OnPropertyChanging("RawMode"); this.rawMode = value; this.OnPropertyChanged("RawMode"); } }
        }

        /// <summary>
        /// The options in the order they are compared.
        /// </summary>
        private IEnumerable<KeyValuePair<string, bool>> Options
        {
            get
            {
                yield return new KeyValuePair<string, bool>("MD5", this.MD5);
                yield return new KeyValuePair<string, bool>("SHA1", this.SHA1);
                yield return new KeyValuePair<string, bool>("SHA256", this.SHA256);
                yield return new KeyValuePair<string, bool>("VerifyDigitalSignatures", this.VerifyDigitalSignatures);
                yield return new KeyValuePair<string, bool>("PreserveTimes", this.PreserveTimes);
                yield return new KeyValuePair<string, bool>("RawMode", this.RawMode);
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ServiceParameters that = obj as ServiceParameters;
            if (that == null)
            {
                return false;
            }

            return
                AreParametersEqual(this.MD5, that.MD5) &&
                AreParametersEqual(this.SHA1, that.SHA1) &&
                AreParametersEqual(this.SHA256, that.SHA256) &&
                AreParametersEqual(this.VerifyDigitalSignatures, that.VerifyDigitalSignatures) &&
                AreParametersEqual(this.PreserveTimes, that.PreserveTimes) &&
                AreParametersEqual(this.RawMode, that.RawMode) &&
                base.Equals(obj);
        }

        /// <summary>
        /// Switches on the options the other set has on; options are never switched off.
        /// </summary>
        public override void FixScript(AuditScriptParameters that)
        {
            ServiceParameters other = that as ServiceParameters;
            if (other == null)
            {
                return;
            }
            if (other.MD5)
            {
                this.MD5 = true;
            }
            if (other.SHA1)
            {
                this.SHA1 = true;
            }
            if (other.SHA256)
            {
                this.SHA256 = true;
            }
            if (other.VerifyDigitalSignatures)
            {
                this.VerifyDigitalSignatures = true;
            }
            if (other.PreserveTimes)
            {
                this.PreserveTimes = true;
            }
            if (other.RawMode)
            {
                this.RawMode = true;
            }
            base.FixScript(that);
        }

        /// <summary>
        /// The options the other set has on and this one has off, then the base differences; null for a set of another kind.
        /// </summary>
        public override ScriptConfigDiffResult GetDiff(AuditScriptParameters that)
        {
            ServiceParameters other = that as ServiceParameters;
            if (other == null)
            {
                return null;
            }
            ScriptConfigDiffResult result = new ScriptConfigDiffResult { ConfigParamters = new ScriptConfigParamters() };
            using (IEnumerator<KeyValuePair<string, bool>> theirs = other.Options.GetEnumerator())
            {
                foreach (KeyValuePair<string, bool> mine in this.Options)
                {
                    theirs.MoveNext();
                    if (theirs.Current.Value && !mine.Value)
                    {
                        result.ConfigParamters.Add(new ScriptConfigParamter { ParamterName = mine.Key, ExpectedParameterVale = mine.Value, ActualParameterVale = theirs.Current.Value });
                    }
                }
            }
            // The base differences (Enabled) follow the options, as in the other parameter sets.
            ScriptConfigDiffResult baseResult = base.GetDiff(other);
            if (baseResult != null && baseResult.ConfigParamters != null)
            {
                foreach (ScriptConfigParamter p in baseResult.ConfigParamters)
                {
                    result.ConfigParamters.Add(p);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Scheduled task collection parameters: the hashes and signature checks of each task's files.
    /// </summary>
    public class TaskParameters : ServiceParameters
    {
    }
}
