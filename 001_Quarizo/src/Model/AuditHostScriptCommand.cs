/*
 * Script command for auditing hosts. It declares host XML as its input and audit result XML as its
 * result, and it holds one Script. Validate requires the script to have at least one command, then
 * passes validator.Validate to Script.Apply<IValidatable> and reports each collected message
 * through ValidationError. Equality needs base equality and an equal script.
 */
using System;

using System.Xml.Serialization;

namespace Quarizo.Model
{
    [DataFormat(VendorScopedSubType = "script.audit", DefaultFileExtension="Batch.xml")]
    public class AuditHostScriptCommand : ScriptCommand, IValidatable
    {
        Script script;

        /// <summary>
        /// Each new command starts with the host input and audit result MIME types, and
        /// serialization can overwrite them.
        /// </summary>
        public AuditHostScriptCommand()
        {
            this.Input = new InputSpecification("application/vnd.quarizo.host+xml");
            this.Result = new ResultSpecification("application/vnd.quarizo.auditresult+xml");
        }

        [XmlElement("script")]
        public Script Script
        {
            get { return script; }
            set { script = value; }
        }

        /// <summary>
        /// object.Equals treats two null scripts as equal, so two commands without scripts compare
        /// equal when their base parts match.
        /// </summary>
        public override bool Equals(object obj)
        {
            AuditHostScriptCommand asToTest = obj as AuditHostScriptCommand;
            if (asToTest == null)
                return false;

            return
                base.Equals(obj)
                && object.Equals(this.script, asToTest.script);
        }

        public override int GetHashCode()
        {
            // When a script is set, the hash comes from the script. Otherwise it falls back to the
            // base hash.
            if (script != null)
                return script.GetHashCode();
            return base.GetHashCode();
        }

        #region IValidatable Members

        public event EventHandler<ValidateEventArgs> ValidationError;
        /// <summary>
        /// With no subscriber this returns true. Otherwise it returns false only when a handler
        /// sets Cancel on the event args.
        /// </summary>
        protected virtual bool OnValidationError(string format)
        {
            if (ValidationError == null)
                return true;

            ValidateEventArgs e = new ValidateEventArgs(format);
            ValidationError(this, e);
            return !e.Cancel;
        }

        public event EventHandler<ValidateEventArgs> ValidationWarning;
        protected virtual bool OnValidationWarning(string format)
        {
            if (ValidationWarning == null)
                return true;

            ValidateEventArgs e = new ValidateEventArgs(format);
            ValidationWarning(this, e);
            return !e.Cancel;
        }

        public void Validate()
        {
            // A missing script, a null command list and an empty list all raise the same error and
            // return before the validator runs.
            if (Script == null || Script.CommandList == null || Script.CommandList.Count < 1)
            {
                OnValidationError("Audit Hosts must contain at least one module.");
                return;
            }

            Validator validator = new Validator();
            Script.Apply<IValidatable>(validator.Validate);
            foreach (string message in validator.Messages)
                OnValidationError(message);
        }

        #endregion
    }
}
