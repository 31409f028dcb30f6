/*
 * Holds five on/off switches for a kernel hook detection audit script and supports comparing,
 * merging and diffing two such sets. Every switch starts on, and the setters raise changing and
 * changed notifications only on a real change. FixScript turns on here any switch that the other
 * set has on and then runs the base merge. GetDiff lists the switches that are on in the other set
 * but off here, followed by the base class's differences.
 */
using System;

namespace BelbeVia.Data
{
    /// <summary>
    /// Unlike DriverParameters, it does not implement IDataErrorInfo, so it offers no per-property
    /// validation messages.
    /// </summary>
    public class KernelHookDetectionParameters : AuditScriptParameters
    {
        /// <summary>
        /// All five defaults are true, so a fresh instance has every check enabled, and merging
        /// another fresh instance into it changes none of these switches.
        /// </summary>
        private bool idt = true;
        private bool ssdtIndex = true;
        private bool ssdtInline = true;
        private bool drivers = true;
        private bool verifyDigitalSignatures = true;

        /// <summary>
        /// The hash comes from the base alone; the five switches don't contribute to it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Returns false for null or for a different type. Otherwise all five switches must match
        /// through AreParametersEqual before the base comparison is consulted.
        /// </summary>
        public override bool Equals(object obj)
        {
            KernelHookDetectionParameters that = obj as KernelHookDetectionParameters;
            if (that == null)
            {
                return false;
            }

            return
                AreParametersEqual(this.Idt, that.Idt) &&
                AreParametersEqual(this.SsdtIndex, that.SsdtIndex) &&
                AreParametersEqual(this.SsdtInline, that.SsdtInline) &&
                AreParametersEqual(this.Drivers, that.Drivers) &&
                AreParametersEqual(this.VerifyDigitalSignatures, that.VerifyDigitalSignatures) &&
                base.Equals(obj);
        }

        /// <summary>
        /// Null or mismatched arguments return early and skip the base merge as well.
        /// </summary>
        public override void FixScript(AuditScriptParameters that)
        {
            if (that == null)
            {
                return;
            }

            KernelHookDetectionParameters other = that as KernelHookDetectionParameters;
            if (other == null)
            {
                return;
            }
            // A switch is copied only when it is on in other, so switches are only ever turned on.
            // If Idt is false here and true in other, it becomes true; if it is true here and
            // false in other, it stays true.
            if (other.Idt)
            {
                this.Idt = other.Idt;
            }
            if (other.SsdtIndex)
            {
                this.SsdtIndex = other.SsdtIndex;
            }
            if (other.SsdtInline)
            {
                this.SsdtInline = other.SsdtInline;
            }
            if (other.Drivers)
            {
                this.Drivers = other.Drivers;
            }
            if (other.VerifyDigitalSignatures)
            {
                this.VerifyDigitalSignatures = other.VerifyDigitalSignatures;
            }

            // The base merge runs after the five switches are settled.
            base.FixScript(that);
        }

        /// <summary>
        /// Returns null for null or mismatched arguments. Otherwise it always returns a result,
        /// whose list may be empty.
        /// </summary>
        public override ScriptConfigDiffResult GetDiff(AuditScriptParameters that)
        {
            if (that == null)
            {
                return null;
            }
            KernelHookDetectionParameters other = that as KernelHookDetectionParameters;
            if (other == null)
            {
                return null;
            }

            ScriptConfigDiffResult result = new ScriptConfigDiffResult();
            var p = new ScriptConfigParamters();
            ScriptConfigParamter sct;

            // Entries arise only where other is true and this is false. For example, SsdtInline
            // off here and on in other gives an entry named ssdt_inline with expected false and
            // actual true. The reverse case is not reported.
            if (other.Idt && this.Idt != other.Idt)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "idt";
                sct.ExpectedParameterVale = this.Idt;
                sct.ActualParameterVale = other.Idt;
                p.Add(sct);
            }
            if (other.SsdtIndex && this.SsdtIndex != other.SsdtIndex)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "ssdt_index";
                sct.ExpectedParameterVale = this.SsdtIndex;
                sct.ActualParameterVale = other.SsdtIndex;
                p.Add(sct);
            }
            if (other.SsdtInline && this.SsdtInline != other.SsdtInline)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "ssdt_inline";
                sct.ExpectedParameterVale = this.SsdtInline;
                sct.ActualParameterVale = other.SsdtInline;
                p.Add(sct);
            }
            if (other.Drivers && this.Drivers != other.Drivers)
            {
                sct = new ScriptConfigParamter();
                sct.ParamterName = "drivers";
                sct.ExpectedParameterVale = this.Drivers;
                sct.ActualParameterVale = other.Drivers;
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

            // Base differences are appended after the five switch entries; a null or empty base
            // result adds nothing.
            var baseResult = base.GetDiff(other);
            if (baseResult != null && baseResult.ConfigParamters != null && baseResult.ConfigParamters.Count > 0)
            {
                foreach (var item in baseResult.ConfigParamters)
                {
                    p.Add(item);
                }
            }

            // The combined list is attached even when empty, so callers get an empty list rather
            // than null when nothing differs.
            result.ConfigParamters = p;
            return result;
        }

        #region Properties (5)

        /// <summary>
        /// The setters share one pattern: no notification when the value is unchanged, otherwise
        /// raise changing, assign, then raise changed.
        /// </summary>
        public bool Idt
        {
            get { return this.idt; }
            set
            {
                if (value != this.idt)
                {
                    this.OnPropertyChanging("Idt");
                    this.idt = value;
                    this.OnPropertyChanged("Idt");
                }
            }
        }

        public bool SsdtIndex
        {
            get { return this.ssdtIndex; }
            set
            {
                if (value != this.ssdtIndex)
                {
                    this.OnPropertyChanging("SsdtIndex");
                    this.ssdtIndex = value;
                    this.OnPropertyChanged("SsdtIndex");
                }
            }
        }

        public bool SsdtInline
        {
            get { return this.ssdtInline; }
            set
            {
                if (value != this.ssdtInline)
                {
                    this.OnPropertyChanging("SsdtInline");
                    this.ssdtInline = value;
                    this.OnPropertyChanged("SsdtInline");
                }
            }
        }

        public bool Drivers
        {
            get { return this.drivers; }
            set
            {
                if (value != this.drivers)
                {
                    this.OnPropertyChanging("Drivers");
                    this.drivers = value;
                    this.OnPropertyChanged("Drivers");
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
        #endregion Properties
    }
}
