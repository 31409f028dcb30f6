/*
 * Holds the switches and the shortest-string setting for a driver audit script, and lets two such
 * parameter sets be compared, merged and diffed. Each property setter raises changing and changed
 * notifications only when the value really changes, so listeners hear only of real edits.
 * FixScript merges another instance by turning on here any flag that the other has on, then runs
 * the base merge. GetDiff reports the flags that the other instance has on but this one lacks,
 * followed by whatever the base class reports. The string indexer validates ShortestMatchedString
 * for data binding, records any error in ParameterValidationError and then revalidates the script.
 */
using System;
using System.ComponentModel;

namespace BelbeVia.Data
{
    /// <summary>
    /// Driver Script Parameters
    /// </summary>
    public class DriverParameters : AuditScriptParameters, IDataErrorInfo
    {
        #region Fields (10)

        // default values
        private bool enumerateImports = true;
        private bool enumerateExports = true;
        private bool getStrings;
        /// <summary>
        /// Stored as object, with a boxed int 8 as the default, so it can hold whatever a bound
        /// editor supplies; the indexer checks whether it parses as an integer.
        /// </summary>
        private object shortestMatchedString = 8;
        private bool preserveTimes = true;
        private bool md5 = true;
        private bool sha1 = true;
        private bool sha256 = true;
        private bool verifyDigitalSignatures = true;
        /// <summary>
        /// GetStrings and RawMode start off, and every other flag starts on.
        /// </summary>
        private bool rawMode;
        #endregion Fields

        /// <summary>
        /// The hash comes from the base alone; none of the ten settings compared in Equals feed
        /// into it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns false for null or for any object that isn't a DriverParameters. Otherwise it
        /// compares all ten settings pairwise through AreParametersEqual, stops at the first
        /// mismatch, and only then defers to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            DriverParameters that = obj as DriverParameters;
            if (that == null)
            {
                return false;
            }

            return
                AreParametersEqual(this.EnumerateImports, that.EnumerateImports) &&
                AreParametersEqual(this.EnumerateExports, that.EnumerateExports) &&
                AreParametersEqual(this.GetStrings, that.GetStrings) &&
                AreParametersEqual(this.ShortestMatchedString, that.ShortestMatchedString) &&
                AreParametersEqual(this.PreserveTimes, that.PreserveTimes) &&
                AreParametersEqual(this.MD5, that.MD5) &&
                AreParametersEqual(this.SHA1, that.SHA1) &&
                AreParametersEqual(this.SHA256, that.SHA256) &&
                AreParametersEqual(this.VerifyDigitalSignatures, that.VerifyDigitalSignatures) &&
                AreParametersEqual(this.RawMode, that.RawMode) &&
                base.Equals(obj);
        }

        /// <summary>
        /// Merges another parameter set into this one. A null argument or one of another type
        /// leaves this instance untouched and also skips the base merge.
        /// </summary>
        public override void FixScript(AuditScriptParameters that)
        {
            if (that == null)
            {
                return;
            }

            DriverParameters other = that as DriverParameters;
            if (other == null)
            {
                return;
            }
            // Each flag is copied only when the other side has it on, so a flag can be switched on
            // here but never off. If MD5 is false here and true in other, it becomes true; if it
            // is true here and false in other, it stays true. ShortestMatchedString is left as it
            // is.
            if (other.EnumerateImports)
            {
                this.EnumerateImports = other.EnumerateImports;
            }
            if (other.EnumerateExports)
            {
                this.EnumerateExports = other.EnumerateExports;
            }
            if (other.GetStrings)
            {
                this.GetStrings = other.GetStrings;
            }
            if (other.PreserveTimes)
            {
                this.PreserveTimes = other.PreserveTimes;
            }
            if (other.MD5)
            {
                this.MD5 = other.MD5;
            }
            if (other.SHA1)
            {
                this.SHA1 = other.SHA1;
            }
            if (other.SHA256)
            {
                this.SHA256 = other.SHA256;
            }
            if (other.VerifyDigitalSignatures)
            {
                this.VerifyDigitalSignatures = other.VerifyDigitalSignatures;
            }
            if (other.RawMode)
            {
                this.RawMode = other.RawMode;
            }

            // The base merge runs last, after this class's nine flags are settled.
            base.FixScript(that);
        }

        /// <summary>
        /// Returns null, not an empty result, when the argument is null or isn't a
        /// DriverParameters. Otherwise it returns a result whose list holds one entry per differing
        /// flag.
        /// </summary>
        public override ScriptConfigDiffResult GetDiff(AuditScriptParameters that)
        {
            if (that == null)
            {
                return null;
            }
            DriverParameters other = that as DriverParameters;
            if (other == null)
            {
                return null;
            }

            ScriptConfigDiffResult result = new ScriptConfigDiffResult();
            var p = new ScriptConfigParamters();
            ScriptConfigParamter sct;

            // The condition holds only when other is true and this is false, so each entry below
            // has ExpectedParameterVale false (this side) and ActualParameterVale true (other
            // side). A flag that is on here but off in other is not reported, and
            // ShortestMatchedString is never compared.
            if (other.EnumerateImports && this.EnumerateImports != other.EnumerateImports)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "enumerate imports";
                sct.ExpectedParameterVale = this.EnumerateImports;
                sct.ActualParameterVale = other.EnumerateImports;
                p.Add(sct);
            }
            if (other.EnumerateExports && this.EnumerateExports != other.EnumerateExports)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "enumerate exports";
                sct.ExpectedParameterVale = this.EnumerateExports;
                sct.ActualParameterVale = other.EnumerateExports;
                p.Add(sct);
            }
            if (other.GetStrings && this.GetStrings != other.GetStrings)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "strings";
                sct.ExpectedParameterVale = this.GetStrings;
                sct.ActualParameterVale = other.GetStrings;
                p.Add(sct);
            }
            if (other.PreserveTimes && this.PreserveTimes != other.PreserveTimes)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "Preserve Times";
                sct.ExpectedParameterVale = this.PreserveTimes;
                sct.ActualParameterVale = other.PreserveTimes;
                p.Add(sct);
            }
            if (other.MD5 && this.MD5 != other.MD5)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "MD5";
                sct.ExpectedParameterVale = this.MD5;
                sct.ActualParameterVale = other.MD5;
                p.Add(sct);
            }
            if (other.SHA1 && this.SHA1 != other.SHA1)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "SHA1";
                sct.ExpectedParameterVale = this.SHA1;
                sct.ActualParameterVale = other.SHA1;
                p.Add(sct);
            }
            if (other.SHA256 && this.SHA256 != other.SHA256)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "SHA256";
                sct.ExpectedParameterVale = this.SHA256;
                sct.ActualParameterVale = other.SHA256;
                p.Add(sct);
            }
            if (other.VerifyDigitalSignatures && this.VerifyDigitalSignatures != other.VerifyDigitalSignatures)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "Verify Digital Signatures";
                sct.ExpectedParameterVale = this.VerifyDigitalSignatures;
                sct.ActualParameterVale = other.VerifyDigitalSignatures;
                p.Add(sct);
            }
            if (other.RawMode && this.RawMode != other.RawMode)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "raw mode";
                sct.ExpectedParameterVale = this.RawMode;
                sct.ActualParameterVale = other.RawMode;
                p.Add(sct);
            }

            // Base differences are appended after this class's entries, so the list keeps driver
            // flags first and base entries after them; a null or empty base result adds nothing.
            var baseResult = base.GetDiff(other);
            if (baseResult != null && baseResult.ConfigParamters != null && baseResult.ConfigParamters.Count > 0)
            {
                foreach (var item in baseResult.ConfigParamters)
                {
                    p.Add(item);
                }
            }

            // The result is returned even when no entry was added, in which case it holds an empty
            // list.
            result.ConfigParamters = p;
            return result;
        }

        #region Properties (12)

        /// <summary>
        /// Every setter below follows the same order: compare, raise changing, assign, raise
        /// changed. Assigning the current value raises nothing.
        /// </summary>
        public bool EnumerateImports
        {
            get { return this.enumerateImports; }
            set
            {
                if (value != this.enumerateImports)
                {
                    this.OnPropertyChanging("EnumerateImports");
                    this.enumerateImports = value;
                    this.OnPropertyChanged("EnumerateImports");
                }
            }
        }

        public bool EnumerateExports
        {
            get { return this.enumerateExports; }
            set
            {
                if (value != this.enumerateExports)
                {
                    this.OnPropertyChanging("EnumerateExports");
                    this.enumerateExports = value;
                    this.OnPropertyChanged("EnumerateExports");
                }
            }
        }

        public bool GetStrings
        {
            get { return this.getStrings; }
            set
            {
                if (value != this.getStrings)
                {
                    this.OnPropertyChanging("GetStrings");
                    this.getStrings = value;
                    this.OnPropertyChanged("GetStrings");
                }
            }
        }

        public object ShortestMatchedString
        {
            get { return this.shortestMatchedString; }
            set
            {
                // On this object-typed property, != compares references. Assigning a freshly boxed
                // 8 when the field holds a different boxed 8 counts as a change and raises both
                // notifications, while reassigning the same reference does not.
                if (value != this.shortestMatchedString)
                {
                    this.OnPropertyChanging("ShortestMatchedString");
                    this.shortestMatchedString = value;
                    this.OnPropertyChanged("ShortestMatchedString");
                }
            }
        }

        public bool PreserveTimes
        {
            get { return this.preserveTimes; }
            set
            {
                if (value != this.preserveTimes)
                {
                    this.OnPropertyChanging("PreserveTimes");
                    this.preserveTimes = value;
                    this.OnPropertyChanged("PreserveTimes");
                }
            }
        }

        public bool MD5
        {
            get { return this.md5; }
            set
            {
                if (value != this.md5)
                {
                    this.OnPropertyChanging("MD5");
                    this.md5 = value;
                    this.OnPropertyChanged("MD5");
                }
            }
        }

        public bool SHA1
        {
            get { return this.sha1; }
            set
            {
                if (value != this.sha1)
                {
                    this.OnPropertyChanging("SHA1");
                    this.sha1 = value;
                    this.OnPropertyChanged("SHA1");
                }
            }
        }

        public bool SHA256
        {
            get { return this.sha256; }
            set
            {
                if (value != this.sha256)
                {
                    this.OnPropertyChanging("SHA256");
                    this.sha256 = value;
                    this.OnPropertyChanged("SHA256");
                }
            }
        }

        public bool VerifyDigitalSignatures
        {
            get { return this.verifyDigitalSignatures; }
            set
            {
                if (value != this.verifyDigitalSignatures)
                {
                    this.OnPropertyChanging("VerifyDigitalSignatures");
                    this.verifyDigitalSignatures = value;
                    this.OnPropertyChanged("VerifyDigitalSignatures");
                }
            }
        }

        public bool RawMode
        {
            get { return this.rawMode; }
            set
            {
                if (value != this.rawMode)
                {
                    this.OnPropertyChanging("RawMode");
                    this.rawMode = value;
                    this.OnPropertyChanged("RawMode");
                }
            }
        }

        /// <summary>
        /// The object-level error is always empty; errors come only per property through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Called with a property name and returns that property's error message. It returns an
        /// empty string when the property is valid or has no rule.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                // Any earlier error for this column is dropped first, so a value that has become
                // valid leaves no stale entry behind.
                ParameterValidationError.Remove(columnName);
                switch (columnName)
                {
                    case "ShortestMatchedString":
                        // Parsing is tried only when the value is non-null, has non-empty text,
                        // and is not a bare object whose ToString yields the type name
                        // System.Object. In those skipped cases the property counts as valid. The
                        // text returned by TryParseObjectAsInt becomes the error message.
                        if (this.ShortestMatchedString != null &&
                            !string.IsNullOrEmpty(this.ShortestMatchedString.ToString()) &&
                            !this.ShortestMatchedString.ToString().Equals("System.Object"))
                        {
                            result = this.TryParseObjectAsInt(this.ShortestMatchedString);
                        }
                        break;
                    // Every other column has no rule and yields an empty string.
                    default:
                        break;
                }
                // Only a non-empty message is recorded, keyed by the column name.
                if (string.IsNullOrEmpty(result) == false)
                {
                    ParameterValidationError.Add(columnName, result);
                }

                // 执行脚本验证
                Script.ValidateScript();
                // The message is returned after the whole-script check has run, which happens on
                // every lookup, including columns without a rule.
                return result;
            }
        }
        #endregion Properties
    }
}
