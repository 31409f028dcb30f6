/*
 * Gathers validation messages. Validate hooks an IValidatable's ValidationError event, runs its
 * Validate, then unhooks it. Each error raised in between is appended to Messages and its Cancel
 * flag is set.
 */
using System;
using System.Collections.Generic;
using Quarizo;
using System.Collections;

namespace Quarizo
{
    public class Validator
    {
        IList messages;

        public IList Messages
        {
            get { return messages; }
        }

        public Validator()
        {
            messages = new List<string>();
        }

        /// <summary>
        /// A supplied list is used directly, so messages land in the caller's collection; null
        /// falls back to a new list.
        /// </summary>
        public Validator(IList list)
        {
            if (list == null) messages = new List<string>();
            else
                messages = list;
        }

        public void Validate(IValidatable v)
        {
            // Validation is skipped once any message is recorded, so calls after the first failure
            // add nothing.
            if (Messages == null || Messages.Count < 1)
            {
                v.ValidationError += new EventHandler<ValidateEventArgs>(IValidatable_ValidationError);
                v.Validate();
                v.ValidationError -= new EventHandler<ValidateEventArgs>(IValidatable_ValidationError);
            }
        }

        public void IValidatable_ValidationWarning(object sender, ValidateEventArgs e)
        {
            if (Messages != null)
            {
                Messages.Add(e.Message);
                e.Cancel = true;
            }
        }

        public void IValidatable_ValidationError(object sender, ValidateEventArgs e)
        {
            if (Messages != null)
            {
                Messages.Add(e.Message);
                e.Cancel = true;
            }
        }
    }
}
