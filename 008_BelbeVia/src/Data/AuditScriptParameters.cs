using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BelbeVia.Data
{
    /// <summary>
    /// Settings for one audit script. Each setter acts only when the value differs, and then raises
    /// PropertyChanging, stores the value and raises PropertyChanged, in that order.
    /// </summary>
    public class AuditScriptParameters : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private IScriptAdapter script;
        /// <summary>
        /// This is static, so one setting governs every instance and subclass. It is false unless
        /// set.
        /// </summary>
        protected static bool CompareDisabledParameters;
        private bool preventHibernation;
        #region ctor

        /// <summary>
        /// Added for serialization support
        /// </summary>
        public AuditScriptParameters()
        {
        }

        #endregion

        private Dictionary<string, string> parameterValidationError = new Dictionary<string, string>();

        public Dictionary<string, string> ParameterValidationError
        {
            get { return parameterValidationError; }
            set
            {// make sure it is up to date

                // This is a reference comparison. Assigning another dictionary with the same
                // entries still notifies, while editing the current one in place raises nothing.
                if (value != parameterValidationError)
                {
                    this.OnPropertyChanging("ParameterValidationError");
                    parameterValidationError = value; this.OnPropertyChanged("ParameterValidationError");
                }
            }
        }
        public IScriptAdapter Script
        {
            get { return script; }
            set
            {
                {// make sure it is up to date

                    if (value != script)
                    {
                        this.OnPropertyChanging("Script");
                        // The field is assigned before OnPropertyChanged, so the newly set adapter
                        // gets OnModified and the replaced one does not.
                        script = value; this.OnPropertyChanged("Script");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// This compares two script parameters
        /// </summary>
        /// <param name="obj">The object to compare against this instance</param>
        /// <returns>
        /// True if these two script parameters
        /// objects metadata equal the comparing type, false otherwise
        /// </returns>
        public override bool Equals(object obj)
        {
            AuditScriptParameters that =
                obj as AuditScriptParameters;

            if (that == null) 
                return false;

            //Required if we don't emulate disbled modules            
            if (!this.Enabled && !that.Enabled  && AuditScriptParameters.CompareDisabledParameters)
                return true;

            // Only Enabled takes part in equality. PreventHibernation, Script and the validation
            // errors are not compared.
            return this.Enabled == that.Enabled;
        }


        /// <summary>
        /// Fixes a scipt to be exactly as another script
        /// (used when we find a script with 1 of it's params wrong)
        /// </summary>
        /// <param name="that">
        /// thing that we want the other object to look like
        /// (this will not change) this is the golden copy
        /// </param>
        public virtual void FixScript(AuditScriptParameters that)
        {
            if (that == null) return;
            // Only an enabled golden copy is copied across. A disabled one leaves this instance as
            // it is.
            if (that.Enabled) { Enabled = that.Enabled; }
        }


        /// <summary>
        /// This compares two script parameters and outputs a summary of the difference between them.
        /// </summary>
        /// <param name="that">The object to compare against this instance</param>
        /// <returns>A class containing the differences between 2 parameters</returns>
        public virtual ScriptConfigDiffResult GetDiff(AuditScriptParameters that)
        {
            // A null argument gives null, while no difference gives a result with an empty
            // parameter list.
            if (that == null) return null;
            ScriptConfigDiffResult retVal = new ScriptConfigDiffResult();
            retVal.ConfigParamters = new ScriptConfigParamters();
            ScriptConfigParamter configParameter;
            // A difference is reported only when that is enabled and this is not. The reverse case
            // gives an empty list.
            if (that.Enabled && (this.Enabled != that.Enabled))
            {
                configParameter = new ScriptConfigParamter();
                configParameter.ParamterName = "Enabled";
                configParameter.ExpectedParameterVale = this.Enabled;
                configParameter.ActualParameterVale = that.Enabled;
                retVal.ConfigParamters.Add(configParameter);
            }
            return retVal;
        }

        /// <summary>
        /// New instances start enabled, while PreventHibernation starts false.
        /// </summary>
        private bool enabled = true;
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value != enabled)
                {
                    this.OnPropertyChanging("Enabled");
                    enabled = value; this.OnPropertyChanged("Enabled");

                }
            }
        }
        public bool PreventHibernation
        {
            get { return preventHibernation; }
            set { if (value != preventHibernation) 
                {
                    this.OnPropertyChanging("PreventHibernation");
                    preventHibernation = value; this.OnPropertyChanged("PreventHibernation");
   
                } }
        }



        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property) // notifies when a propery changed
        {
            // The script adapter is told of the change before any PropertyChanged handler runs.
            // This happens for every property, including Script itself.
            if (Script != null) Script.OnModified();
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }


        /// <summary>
        /// Compare 2 objects together for equality checks
        /// </summary>
        /// <param name="thisParam">Object 1 that we're comparing</param>
        /// <param name="thatParam">Object 2 that we're comparing</param>
        /// <returns>Whether the 2 objects passed are equal or not</returns>
        public bool AreParametersEqual(Object thisParam, Object thatParam)
        {
            bool result = false;
            if (thisParam != null)
            {
                result = thisParam.Equals(thatParam);
            }
            else if (thatParam == null)
            {
                result = true;
            }
            else if (thatParam != null)
            {
                // A null thisParam matches a plain System.Object instance, whose ToString is its
                // type name. The reverse order goes through thisParam.Equals, so the result can
                // depend on argument order.
                if (thatParam.ToString().Equals("System.Object"))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Check if we can parse an object as an Int
        /// </summary>
        /// <param name="value">The object casted as a string which we want to be a number</param>
        /// <returns>a bool based on whether we could parse it as an int or not</returns>
        public bool CanParseObjectAsInt(object value)
        {
            try
            {
                int test;
                // Null input throws on ToString and ends as false. "42" passes, while "4.2" and
                // "3000000000" fail, the last by overflow.
                if (!int.TryParse(value.ToString(), out test))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if we can parse an object as a boolean
        /// </summary>
        /// <param name="value">The object casted as a string which we want to be a boolean</param>
        /// <returns>a bool based on whether we could parse it as a boolean or not</returns>
        public bool CanParseObjectAsBoolean(object value)
        {
            try
            {
                bool test;
                int numberBool;
                // 0 and 1 count as booleans and are checked before the text form such as "True" or
                // "false". "2" fails both checks.
                if (int.TryParse(value.ToString(), out numberBool))
                {
                    if (numberBool == 0 || numberBool == 1)
                    {
                        return true;
                    }
                }
                if (!bool.TryParse(value.ToString(), out test))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Parses an object as a boolean
        /// </summary>
        /// <param name="value">The object casted as a string which we want to be a boolean</param>
        /// <returns>the parsed boolean value, false if it could not be parsed</returns>
        public bool ParseObjectAsBoolean(object value)
        {
            // A boxed bool is returned as it is. A null value throws here, since nothing catches
            // it.
            if (object.ReferenceEquals(value.GetType(), typeof(bool)))
                return (bool)value;
            bool test;
            int numberBool;
            // An integer other than 0 or 1, such as "2", skips the bool parse and yields false.
            if (int.TryParse(value.ToString(), out numberBool))
            {
                if (numberBool == 0 || numberBool == 1)
                {
                    return (numberBool == 1);
                }
            }
            else if (bool.TryParse(value.ToString(), out test))
            {
                return test;
            }
            return false;
        }

        /// <summary>
        /// Check if we can parse an object as an Int
        /// </summary>
        /// <param name="value">The object casted as a string which we want to be a number</param>
        /// <returns>an error message, empty if it could be parsed as an int</returns>
        public string TryParseObjectAsInt(object value)
        {
            string result = string.Empty;
            try
            {
                int test;
                // An empty string means the value parsed. Null input yields the exception message
                // instead.
                if (!int.TryParse(value.ToString(), out test))
                {
                    result = string.Format("Value '{0}' is not a valid number", value);
                }                
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }

        public string TryParseObjectAsBoolean(object value)
        {
            string result = string.Empty;
            try
            {
                bool test;
                // Unlike CanParseObjectAsBoolean, "0" and "1" are rejected here, and only the text
                // form passes.
                if (!bool.TryParse(value.ToString(), out test))
                {
                    result = string.Format("Value '{0}' is not a valid boolean parameter", value);
                }                
            }
            catch (Exception e)
            {
                result = e.Message;     
            }
            return result;
        }

        /// <summary>
        /// Check if we can parse an object as an Int
        /// </summary>
        /// <param name="value">The int which we want to be a number</param>
        /// <returns>an error message, empty if it could be parsed as an int</returns>
        public string TryParseInt(int value)
        {
            string result = string.Empty;
            try
            {
                int test;
                // The value is formatted and parsed under the same current culture, so an int
                // round-trips and the result stays empty.
                if (!int.TryParse(value.ToString(), out test))
                {
                    result = string.Format("Value '{0}' is not a valid number", value);
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Check if we can parse an object as a Long
        /// </summary>
        /// <param name="value">The Long which we want to be a number</param>
        /// <returns>an error message, empty if it could be parsed as a Long</returns>
        public string TryParseLong(long value)
        {
            string result = string.Empty;
            try
            {
                long test;
                if (!long.TryParse(value.ToString(), out test))
                {
                    result = string.Format("Value '{0}' is not a valid number", value);
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }
            return result;
        }
    }
}
