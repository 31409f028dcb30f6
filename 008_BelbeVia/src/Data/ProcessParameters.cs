/*
 * Holds the settings for a process audit step: a mode, a PID and process name, a set of on/off
 * collection options and a few untyped values. Equals compares all of these together with the base
 * state. FixScript merges in the options that are switched on in another object of this type, and
 * GetDiff reports options that are on there but off here, followed by the base class's
 * differences. Each setter raises change notifications only when the value differs. The
 * IDataErrorInfo indexer checks Pid and ShortestMatchedString, records errors in
 * ParameterValidationError and then calls Script.ValidateScript.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using log4net;

namespace BelbeVia.Data
{
    /// <summary>
    /// Implements IDataErrorInfo so bindings can ask for errors one property at a time through the
    /// indexer at the end of the class.
    /// </summary>
    public class ProcessParameters : AuditScriptParameters, IDataErrorInfo
    {
        /// <summary>
        /// Returns the base hash unchanged. None of the settings compared in Equals feed into it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type makes the cast yield null, so the
            // method returns false instead of throwing.
            ProcessParameters expected = obj as ProcessParameters;
            if (expected == null)
                return false;

            // Every listed setting must match, including Mode, Pid, ProcessName, ContentRegex and
            // ShortestMatchedString. The && chain stops at the first mismatch, so base.Equals runs
            // only when all local settings agree.
            return AreParametersEqual(this.Mode, expected.Mode) &&
                AreParametersEqual(this.Pid, expected.Pid) &&
                AreParametersEqual(this.ProcessName, expected.ProcessName) &&
                AreParametersEqual(this.Handles, expected.Handles) &&
                AreParametersEqual(this.Sections, expected.Sections) &&
                AreParametersEqual(this.Ports, expected.Ports) &&
                AreParametersEqual(this.EnumerateImports, expected.EnumerateImports) &&
                AreParametersEqual(this.EnumerateExports, expected.EnumerateExports) &&
                AreParametersEqual(this.ContentRegex, expected.ContentRegex) &&
                AreParametersEqual(this.PreserveTimes, expected.PreserveTimes) &&
                AreParametersEqual(this.MemD5, expected.MemD5) &&
                AreParametersEqual(this.MD5, expected.MD5) &&
                AreParametersEqual(this.SHA1, expected.SHA1) &&
                AreParametersEqual(this.SHA256, expected.SHA256) &&
                AreParametersEqual(this.VerifyDigitalSignatures, expected.VerifyDigitalSignatures) &&
                AreParametersEqual(this.RawMode, expected.RawMode) &&
                AreParametersEqual(this.DetectInjectedDll, expected.DetectInjectedDll) &&
                AreParametersEqual(this.GetStrings, expected.GetStrings) &&
                AreParametersEqual(this.ShortestMatchedString, expected.ShortestMatchedString) &&
                base.Equals(obj);
        }

        /// <summary>
        /// Merges in the other object's switched-on flags. Each boolean that is true there is set
        /// true here, while a flag that is false there leaves this value as it was. Flags can
        /// therefore be turned on by this method but never off. Example: this.Ports false and
        /// other.Ports true gives Ports true, but this.Ports true and other.Ports false keeps true.
        /// Mode, Pid, ProcessName, ContentRegex and ShortestMatchedString are not copied.
        /// </summary>
        public override void FixScript(AuditScriptParameters that)
        {
            if (that == null)
                return;

            ProcessParameters expected = that as ProcessParameters;
            if (expected == null)
                return;

            // Assigning through the property rather than the field means notifications fire only
            // when the value actually flips from false to true.
            if (expected.Handles)
                this.Handles = expected.Handles;

            if (expected.Sections)
                this.Sections = expected.Sections;

            if (expected.Ports)
                this.Ports = expected.Ports;

            if (expected.EnumerateImports)
                this.EnumerateImports = expected.EnumerateImports;

            if (expected.EnumerateExports)
                this.EnumerateExports = expected.EnumerateExports;

            if (expected.PreserveTimes)
                this.PreserveTimes = expected.PreserveTimes;

            if (expected.MemD5)
                this.MemD5 = expected.MemD5;

            if (expected.MD5)
                this.MD5 = expected.MD5;

            if (expected.SHA1)
                this.SHA1 = expected.SHA1;

            if (expected.SHA256)
                this.SHA256 = expected.SHA256;

            if (expected.VerifyDigitalSignatures)
                this.VerifyDigitalSignatures = expected.VerifyDigitalSignatures;

            if (expected.RawMode)
                this.RawMode = expected.RawMode;

            if (expected.DetectInjectedDll)
                this.DetectInjectedDll = expected.DetectInjectedDll;

            if (expected.GetStrings)
                this.GetStrings = expected.GetStrings;

            // The base repair runs last, after all local flags have been merged.
            base.FixScript(that);
        }

        /// <summary>
        /// Returns null when the other object is null or of another type. Otherwise it always
        /// returns a result, whose list is empty when nothing differs.
        /// </summary>
        public override ScriptConfigDiffResult GetDiff(AuditScriptParameters that)
        {
            if (that == null)
                return null;

            ProcessParameters expected = that as ProcessParameters;
            if (expected == null)
                return null;

            // The list is created up front so that the Add calls below and the base entries
            // appended at the end always have a collection to go into.
            ScriptConfigDiffResult result = new ScriptConfigDiffResult();
            result.ConfigParamters = new ScriptConfigParamters();

            // Only one direction is reported: a flag that is true in the other object and false
            // here. A flag that is on here but off there gives no entry. For a reported flag,
            // ExpectedParameterVale holds this object's value (false) and ActualParameterVale
            // holds the other object's value (true).
            if (expected.Handles && this.Handles != expected.Handles)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                // ParamterName holds a display label that differs from the property name in
                // spelling and case. For example, DetectInjectedDll is listed as "detect injected
                // dlls" and GetStrings as "strings".
                param.ParamterName = "handles";
                param.ExpectedParameterVale = this.Handles;
                param.ActualParameterVale = expected.Handles;

                result.ConfigParamters.Add(param);
            }

            if (expected.Sections && this.Sections != expected.Sections)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "sections";
                param.ExpectedParameterVale = this.Sections;
                param.ActualParameterVale = expected.Sections;

                result.ConfigParamters.Add(param);
            }

            if (expected.Ports && this.Ports != expected.Ports)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "ports";
                param.ExpectedParameterVale = this.Ports;
                param.ActualParameterVale = expected.Ports;

                result.ConfigParamters.Add(param);
            }

            if (expected.EnumerateImports && this.EnumerateImports != expected.EnumerateImports)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "enumerate imports";
                param.ExpectedParameterVale = this.EnumerateImports;
                param.ActualParameterVale = expected.EnumerateImports;

                result.ConfigParamters.Add(param);
            }

            if (expected.EnumerateExports && this.EnumerateExports != expected.EnumerateExports)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "enumerate exports";
                param.ExpectedParameterVale = this.EnumerateExports;
                param.ActualParameterVale = expected.EnumerateExports;

                result.ConfigParamters.Add(param);
            }

            // The same one-direction rule applies to each remaining flag, in the same order as the
            // properties are declared.
            if (expected.PreserveTimes && this.PreserveTimes != expected.PreserveTimes)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "Preserve Times";
                param.ExpectedParameterVale = this.PreserveTimes;
                param.ActualParameterVale = expected.PreserveTimes;

                result.ConfigParamters.Add(param);
            }

            if (expected.MemD5 && this.MemD5 != expected.MemD5)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "MemD5";
                param.ExpectedParameterVale = this.MemD5;
                param.ActualParameterVale = expected.MemD5;

                result.ConfigParamters.Add(param);
            }

            if (expected.MD5 && this.MD5 != expected.MD5)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "MD5";
                param.ExpectedParameterVale = this.MD5;
                param.ActualParameterVale = expected.MD5;

                result.ConfigParamters.Add(param);
            }

            if (expected.SHA1 && this.SHA1 != expected.SHA1)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "SHA1";
                param.ExpectedParameterVale = this.SHA1;
                param.ActualParameterVale = expected.SHA1;

                result.ConfigParamters.Add(param);
            }

            if (expected.SHA256 && this.SHA256 != expected.SHA256)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "SHA256";
                param.ExpectedParameterVale = this.SHA256;
                param.ActualParameterVale = expected.SHA256;

                result.ConfigParamters.Add(param);
            }

            if (expected.VerifyDigitalSignatures && this.VerifyDigitalSignatures != expected.VerifyDigitalSignatures)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "Verify Digital Signatures";
                param.ExpectedParameterVale = this.VerifyDigitalSignatures;
                param.ActualParameterVale = expected.VerifyDigitalSignatures;

                result.ConfigParamters.Add(param);
            }

            if (expected.RawMode && this.RawMode != expected.RawMode)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "raw mode";
                param.ExpectedParameterVale = this.RawMode;
                param.ActualParameterVale = expected.RawMode;

                result.ConfigParamters.Add(param);
            }

            if (expected.DetectInjectedDll && this.DetectInjectedDll != expected.DetectInjectedDll)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "detect injected dlls";
                param.ExpectedParameterVale = this.DetectInjectedDll;
                param.ActualParameterVale = expected.DetectInjectedDll;

                result.ConfigParamters.Add(param);
            }

            if (expected.GetStrings && this.GetStrings != expected.GetStrings)
            {
                ScriptConfigParamter param = new ScriptConfigParamter();
                param.ParamterName = "strings";
                param.ExpectedParameterVale = this.GetStrings;
                param.ActualParameterVale = expected.GetStrings;

                result.ConfigParamters.Add(param);
            }

            // The base diff is taken against the same object, and its entries are appended after
            // this class's, so the local entries always come first. A null or empty base result
            // adds nothing. Mode, Pid, ProcessName, ContentRegex and ShortestMatchedString are not
            // compared by this method.
            ScriptConfigDiffResult baseResult = base.GetDiff(expected);

            if (baseResult != null && baseResult.ConfigParamters != null && baseResult.ConfigParamters.Count > 0)
            {
                foreach (ScriptConfigParamter p in baseResult.ConfigParamters)
                {
                    result.ConfigParamters.Add(p);
                }
            }

            return result;
        }

        #region Properties and Members

        /// <summary>
        /// The values are explicit, 0 to 3, so anything that stores or casts the mode as an int
        /// sees exactly these numbers.
        /// </summary>
        public enum ProcessMode : int
        {
            API = 0,
            Memory = 1,
            Handles = 2,
            All = 3
        }

        /// <summary>
        /// Type of Process Module being run.
        /// </summary>
        private ProcessMode mode = ProcessMode.Memory;
        /// <summary>
        /// Defaults to Memory through the field initializer above. It takes part in Equals but not
        /// in FixScript or GetDiff.
        /// </summary>
        public ProcessMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.mode)
                {
                    this.OnPropertyChanging("Mode");
                    this.mode = value;
                    this.OnPropertyChanged("Mode");
                }
            }
        }

        /// <summary>
        /// PID
        /// </summary>
        private object pid;
        /// <summary>
        /// Held as object, so a value of any type can be stored. The indexer validates it by its
        /// string form rather than by its type. Because the setter compares object references, a
        /// newly boxed value equal to the old one still raises both notifications.
        /// </summary>
        public object Pid
        {
            get
            {
                return this.pid;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.pid)
                {
                    this.OnPropertyChanging("Pid");
                    this.pid = value;
                    this.OnPropertyChanged("Pid");
                }
            }
        }

        private string processName;
        /// <summary>
        /// For strings, != compares contents, so assigning an equal string raises no notification.
        /// </summary>
        public string ProcessName
        {
            get
            {
                return this.processName;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    this.processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// Every boolean setting except RawMode and GetStrings starts true. Those two have no
        /// initializer and so start false.
        /// </summary>
        private bool handles = true;
        public bool Handles
        {
            get
            {
                return handles;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.handles)
                {
                    this.OnPropertyChanging("Handles");
                    this.handles = value;
                    this.OnPropertyChanged("Handles");
                }
            }
        }

        private bool sections = true;
        public bool Sections
        {
            get
            {
                return sections;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.sections)
                {
                    this.OnPropertyChanging("Sections");
                    this.sections = value;
                    this.OnPropertyChanged("Sections");
                }
            }
        }

        private bool ports = true;
        public bool Ports
        {
            get
            {
                return ports;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.ports)
                {
                    this.OnPropertyChanging("Ports");
                    this.ports = value;
                    this.OnPropertyChanged("Ports");
                }
            }
        }

        private bool enumerateImports = true;
        public bool EnumerateImports
        {
            get
            {
                return enumerateImports;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.enumerateImports)
                {
                    this.OnPropertyChanging("EnumerateImports");
                    this.enumerateImports = value;
                    this.OnPropertyChanged("EnumerateImports");
                }
            }
        }

        private bool enumerateExports = true;
        public bool EnumerateExports
        {
            get
            {
                return enumerateExports;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.enumerateExports)
                {
                    this.OnPropertyChanging("EnumerateExports");
                    this.enumerateExports = value;
                    this.OnPropertyChanged("EnumerateExports");
                }
            }
        }

        /// <summary>
        /// Untyped like Pid, but the indexer does not check it. It is used only in Equals.
        /// </summary>
        private object contentRegex;
        public object ContentRegex
        {
            get
            {
                return this.contentRegex;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.contentRegex)
                {
                    this.OnPropertyChanging("ContentRegex");
                    this.contentRegex = value;
                    this.OnPropertyChanged("ContentRegex");
                }
            }
        }

        private bool preserveTimes = true;
        public bool PreserveTimes
        {
            get
            {
                return preserveTimes;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.preserveTimes)
                {
                    this.OnPropertyChanging("PreserveTimes");
                    this.preserveTimes = value;
                    this.OnPropertyChanged("PreserveTimes");
                }
            }
        }

        /// <summary>
        /// Kept separate from MD5, with its own field, its own Equals check and its own diff entry
        /// labelled "MemD5".
        /// </summary>
        private bool memD5 = true;
        public bool MemD5
        {
            get
            {
                return memD5;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.memD5)
                {
                    this.OnPropertyChanging("MemD5");
                    this.memD5 = value;
                    this.OnPropertyChanged("MemD5");
                }
            }
        }

        private bool md5 = true;
        public bool MD5
        {
            get
            {
                return md5;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.md5)
                {
                    this.OnPropertyChanging("MD5");
                    this.md5 = value;
                    this.OnPropertyChanged("MD5");
                }
            }
        }

        private bool sha1 = true;
        public bool SHA1
        {
            get
            {
                return sha1;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.sha1)
                {
                    this.OnPropertyChanging("SHA1");
                    this.sha1 = value;
                    this.OnPropertyChanged("SHA1");
                }
            }
        }

        private bool sha256 = true;
        public bool SHA256
        {
            get
            {
                return sha256;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.sha256)
                {
                    this.OnPropertyChanging("SHA256");
                    this.sha256 = value;
                    this.OnPropertyChanged("SHA256");
                }
            }
        }

        private bool verifyDigitalSignatures = true;
        public bool VerifyDigitalSignatures
        {
            get
            {
                return verifyDigitalSignatures;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.verifyDigitalSignatures)
                {
                    this.OnPropertyChanging("VerifyDigitalSignatures");
                    this.verifyDigitalSignatures = value;
                    this.OnPropertyChanged("VerifyDigitalSignatures");
                }
            }
        }

        /// <summary>
        /// No initializer, so this flag starts false, unlike most flags here. It is still merged
        /// and diffed like the others.
        /// </summary>
        private bool rawMode;
        public bool RawMode
        {
            get
            {
                return rawMode;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.rawMode)
                {
                    this.OnPropertyChanging("RawMode");
                    this.rawMode = value;
                    this.OnPropertyChanged("RawMode");
                }
            }
        }

        private bool detectInjectedDll = true;
        public bool DetectInjectedDll
        {
            get
            {
                return detectInjectedDll;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.detectInjectedDll)
                {
                    this.OnPropertyChanging("DetectInjectedDll");
                    this.detectInjectedDll = value;
                    this.OnPropertyChanged("DetectInjectedDll");
                }
            }
        }

        /// <summary>
        /// Also starts false by default. It is diffed under the label "strings".
        /// </summary>
        private bool getStrings;
        public bool GetStrings
        {
            get
            {
                return getStrings;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.getStrings)
                {
                    this.OnPropertyChanging("GetStrings");
                    this.getStrings = value;
                    this.OnPropertyChanged("GetStrings");
                }
            }
        }

        /// <summary>
        /// Starts as the boxed int 8, but because it is typed object any value can be assigned
        /// later. The indexer passes non-empty values to TryParseObjectAsInt. As with Pid, the
        /// setter compares references, so a new boxed 8 counts as a change.
        /// </summary>
        private object shortestMatchedString = 8;
        public object ShortestMatchedString
        {
            get
            {
                return this.shortestMatchedString;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.shortestMatchedString)
                {
                    this.OnPropertyChanging("ShortestMatchedString");
                    this.shortestMatchedString = value;
                    this.OnPropertyChanged("ShortestMatchedString");
                }
            }
        }

        /// <summary>
        /// Always empty, so no object-level error is ever reported. All error text comes from the
        /// per-property indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Reading this indexer has side effects. On every read, whatever the column, it refreshes
        /// that column's entry in ParameterValidationError and calls Script.ValidateScript. It
        /// returns the error text, and an empty string means no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                String s = String.Empty;
                // Removing any earlier entry first lets a property that was invalid and is now
                // valid lose its old message, so only the current result is kept.
                this.ParameterValidationError.Remove(columnName);

                switch (columnName)
                {
                    case "Pid":
                        // The check is skipped for null, for an empty string form, and for a plain
                        // object whose ToString gives "System.Object"; in those cases s stays
                        // empty. Example: Pid "abc" has a non-empty string form, so it goes to
                        // TryParseObjectAsInt, and whatever text that returns becomes the error.
                        if (this.Pid != null && !String.IsNullOrEmpty(this.Pid.ToString()) && !this.Pid.ToString().Equals("System.Object"))
                            s = TryParseObjectAsInt(this.Pid);
                        break;

                    case "ShortestMatchedString":
                        // Uses the same skip rules as Pid, so the default boxed 8, whose string
                        // form is "8", is passed on for checking.
                        if (this.ShortestMatchedString != null && !String.IsNullOrEmpty(this.ShortestMatchedString.ToString()) && !this.ShortestMatchedString.ToString().Equals("System.Object"))
                            s = TryParseObjectAsInt(this.ShortestMatchedString);
                        break;

                    // Any other column, including ProcessName and ContentRegex, produces an empty
                    // result and therefore no stored error.
                    default:
                        break;
                }

                // Only a non-empty message is stored, so a valid column ends the call with no
                // entry at all.
                if (!String.IsNullOrEmpty(s))
                    this.ParameterValidationError.Add(columnName, s);

                // This runs after the error collection has been updated, so the script-level check
                // sees this column's new state.
                this.Script.ValidateScript();

                return s;
            }
        }

        #endregion
    }

}
