/*
 * Holds two untyped event-log settings for an audit script and plugs them into the base class's
 * comparison, repair and diff steps. Equals compares both settings together with the base state.
 * FixScript and GetDiff only check that the other object is the same kind and then rely on the
 * base class alone. Each setter raises change notifications around the write.
 */
using System;
using log4net;

namespace BelbeVia.Data
{
    public class EventlogParameters : AuditScriptParameters
    {
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A null argument or an object of any other type makes the cast yield null, so the
            // comparison is false rather than throwing.
            EventlogParameters expected = obj as EventlogParameters;
            if (expected == null)
                return false;

            // The && chain stops at the first mismatch, so base.Equals runs only when both local
            // settings agree.
            return AreParametersEqual(this.Eventlog, expected.Eventlog) &&
                AreParametersEqual(this.Eventlogfullpath, expected.Eventlogfullpath) &&
                base.Equals(obj);
        }

        public override void FixScript(AuditScriptParameters that)
        {
            if (that == null)
                return;

            EventlogParameters expected = that as EventlogParameters;
            if (expected == null)
                return;

            // No setting of this class is copied here. After the null and type checks, the whole
            // repair is left to the base class.
            base.FixScript(that);
        }

        public override ScriptConfigDiffResult GetDiff(AuditScriptParameters that)
        {
            if (that == null)
                return null;

            EventlogParameters expected = that as EventlogParameters;
            if (expected == null)
                return null;

            // A fresh result is built so that a non-null list comes back even when the base diff
            // is null or empty. Neither local setting is diffed; only the base entries are copied
            // in, in their original order.
            ScriptConfigDiffResult result = new ScriptConfigDiffResult();
            result.ConfigParamters = new ScriptConfigParamters();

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

        private object eventlog;
        public object Eventlog
        {
            get
            {
                return this.eventlog;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.eventlog)
                {
                    // Because the field is typed object, the check above compares references. A
                    // newly boxed value equal to the old one therefore still counts as a change
                    // and raises both notifications.
                    this.OnPropertyChanging("Eventlog");
                    this.eventlog = value;
                    this.OnPropertyChanged("Eventlog");
                }
            }
        }

        private object eventlogfullpath;
        public object Eventlogfullpath
        {
            get
            {
                return this.eventlogfullpath;
            }
            set
            {
                // Only Update when there's a change
                if (value != this.eventlogfullpath)
                {
                    this.OnPropertyChanging("Eventlogfullpath");
                    this.eventlogfullpath = value;
                    this.OnPropertyChanged("Eventlogfullpath");
                }
            }
        }

        #endregion
    }

}
