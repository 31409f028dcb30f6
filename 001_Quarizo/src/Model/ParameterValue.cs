/*
 * One named parameter value with an optional definition. Value falls back to the definition's
 * default when no value is stored. Setting a value goes through ParamValue, which raises
 * ParamValueChanging and ValueChanging before storing and ValueChanged and ParamValueChanged
 * after. Only the name attribute and the value element reach XML. Equality compares the effective
 * values, the names and the repeating flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read an object-typed value that holds a string
    /// array.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(string[]))]
    public class ParameterValue
    {
        string paramDefName;
        object paramValue;
        object value;

        /// <summary>
        /// Indicates that the current ParameterValue is the first of
        /// several that share the same name (i.e. a list of parameter)
        /// </summary>
        [XmlIgnore]
        public bool IsFirstOfRepeating { get; set; }

        /// <summary>
        /// The definition of this parameter
        /// </summary>
        [XmlIgnore]
        public ParameterDefinition Definition { get; set; }

        [XmlIgnore]
        public bool IsDeprecated
        {
            get
            {
                // Without a definition, a value is never deprecated. Only the exact status string
                // "deprecated" counts.
                if (Definition == null)
                    return false;
                return Definition.Status == "deprecated";
            }
        }

        [XmlIgnore]
        public bool IsHidden
        {
            get
            {
                // As with IsDeprecated, a missing definition means not hidden, and only the exact
                // context "hidden" counts.
                if (Definition == null)
                    return false;

                // for now, only consider "Hidden" context settings 
                // as hidden, i.e. screen and apollo use the Advanced
                // context for things we want to be visible but with 
                // a less "prominent" place
                return Definition.Context == "hidden";
            }
        }


        [XmlAttribute("name")]
        public string ParamDefName
        {
            get
            {
                return paramDefName;
            }
            set
            {
                paramDefName = value;
            }
        }

        [XmlElement("value")]
        public object ParamValue
        {
            get
            {
                return paramValue;
            }
            set
            {
                // The Changing handlers run while the old value is still stored. All four events
                // fire even when the new value equals the old one.
                OnParamValueChanging();
                OnValueChanging();

                paramValue = value;

                OnValueChanged();
                OnParamValueChanged();
            }
        }

        public event EventHandler ParamValueChanged;
        protected virtual void OnParamValueChanged()
        {
            if (ParamValueChanged != null)
                ParamValueChanged(this, EventArgs.Empty);
        }

        public event EventHandler ParamValueChanging;
        protected virtual void OnParamValueChanging()
        {
            if (ParamValueChanging != null)
                ParamValueChanging(this, EventArgs.Empty);
        }

        [XmlIgnore]
        public object Value
        {
            get
            {
                // if no value, we use the default
                if (ParamValue == null && Definition != null && Definition.DefaultValue != null)
                    return Definition.DefaultValue;
                else
                    return ParamValue;
            }
            set
            {
                // The value is routed through ParamValue so the change events fire. Assigning null
                // makes Value report the default again.
                ParamValue = value;
            }
        }

        public event EventHandler ValueChanged;
        protected virtual void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        public event EventHandler ValueChanging;
        protected virtual void OnValueChanging()
        {
            if (ValueChanging != null)
                ValueChanging(this, EventArgs.Empty);
        }

        public ParameterValue() 
        {
            IsFirstOfRepeating = true;
        }

        public ParameterValue(string paramdefName, object value)
        {
            this.paramDefName = paramdefName;
            // Both constructors write the fields directly, so no change events are raised, and
            // both mark the value as first of its group.
            this.paramValue = value;
            IsFirstOfRepeating = true;
        }

        #region Overrides

        public override bool Equals(object obj)
        {
            ParameterValue hasValueToTest = obj as ParameterValue;
            if (hasValueToTest == null)
                return false;

            bool valuesEqual = false;
            // Strings are excluded because a string is itself an IEnumerable of characters and
            // would otherwise go down the sequence path.
            if (this.Value is IEnumerable && !(this.Value is string))
            {
                // as of right now, let's consider lists to be equal if they have the same items,
                // regardless of whether they are in the same order
                valuesEqual = CollectionUtils.EnumerationsEqual(
                    this.Value as System.Collections.IEnumerable, hasValueToTest.Value as IEnumerable);
            }
            else
            {
                valuesEqual = object.Equals(this.Value, hasValueToTest.Value);
            }
            bool defNamesEqual = object.Equals(this.paramDefName, hasValueToTest.paramDefName);
            // The repeating flag is part of equality, so two values with the same name and content
            // differ if only one is marked as the first of its group.
            bool firstInListEqual = this.IsFirstOfRepeating == hasValueToTest.IsFirstOfRepeating;
            return valuesEqual && defNamesEqual && firstInListEqual;
        }

        public override int GetHashCode()
        {
            return (value == null)
                ? 0
                : value.GetHashCode();
        }

        #endregion
    }
}
