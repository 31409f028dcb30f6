/*
 * Holds one summary of indicator hits: a host, an indicator path, a timestamp and a hit count,
 * each raising change notifications. Timestamp and count arrive as strings, and setting either
 * string parses it into the typed DateTime or Count property inside the change hook, before
 * listeners hear of the string change. XML serialization skips ID and both strings, so only
 * Hostname, IocPath, DateTime and Count are written. Equality and hashing use the four string
 * fields, so two summaries built from the same raw strings compare equal whatever their ID.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json.Linq;
using log4net.Repository.Hierarchy;
using log4net;

namespace BelbeVia
{
    public class IOCHitSummary : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public IOCHitSummary()
        {
        }

        #region ID

        private long? id = null;
        [XmlIgnore()]
        public Nullable<long> ID
        {
            get { return id; }
            set
            {
                // Assigning the current value, including null to null, raises no events.
                if (!Nullable<long>.Equals(value, id))
                {
                    OnPropertyChanging("ID");
                    id = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        public override bool Equals(object obj)
        {
            IOCHitSummary info = obj as IOCHitSummary;
            if (info == null)
                return false;
            // ID, DateTime and Count are left out; the last two are derived from the compared
            // strings whenever those parse.
            return Hostname == info.Hostname &&
                   iocPath == info.iocPath &&
                   datestring == info.datestring &&
                   countString == info.countString;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-31 accumulation wrap on overflow instead of throwing;
            // nulls hash as empty strings, matching Equals.
            unchecked
            {
                return (((hostname ?? "").GetHashCode() * 31 + (iocPath ?? "").GetHashCode()) * 31 +
                        (datestring ?? "").GetHashCode()) * 31 + (countString ?? "").GetHashCode();
            }
        }

        #endregion

        public override string ToString()
        {
            // The doubled backslash in this ordinary literal prints one backslash between Hostname
            // and DateString.
            return String.Format("{0} produced {1} hits on {2}\\{3}", this.IocPath, this.CountString, this.Hostname, this.DateString);
        }

        string hostname;
        [XmlElement()]
        public string Hostname
        {
            get { return hostname; }
            set {
                if (value != hostname)
                {
                    OnPropertyChanging("Hostname");
                    hostname = value;
                    OnPropertyChanged("Hostname");
                }
            }
        }

        string iocPath;
        [XmlElement()]
        public string IocPath
        {
            get { return iocPath; }
            set { if (iocPath != value)
            {
                    OnPropertyChanging("IocPath");
                    iocPath = value;
                    OnPropertyChanged("IocPath");
            }
            }
        }

        string datestring;
        [XmlIgnore()]
        public string DateString
        {
            get { return datestring; }
            set { if (datestring != value)
            {
                    OnPropertyChanging("DateString");
                    datestring = value;
                    OnPropertyChanged("DateString");
            }
            }
        }

        /// <summary>
        /// Runs from OnPropertyChanged after each DateString change; the text must be exactly
        /// fourteen digits in yyyyMMddHHmmss form.
        /// </summary>
        protected virtual void OnDateStringChanged() {
            DateTime parsed;
            // AssumeUniversal alone reads the digits as UTC and returns the value converted to
            // local time; a null provider uses the current culture.
            bool parse_success = DateTime.TryParseExact(this.DateString, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.AssumeUniversal, out parsed);
            // On failure, including null or a wrong length, DateTime keeps its previous value and
            // no DateTime events fire.
            if (parse_success)
            {
                this.DateTime = parsed;
            }
        }

        DateTime dateTime;
        [XmlElement()]
        public DateTime DateTime
        {
            get { return dateTime; }
            set
            {
                if (value != dateTime)
                {
                    OnPropertyChanging("DateTime");
                    dateTime = value;
                    OnPropertyChanged("DateTime");
                }
            }
        }

        private string countString;
        [XmlIgnore()]
        public string CountString
        {
            get { return countString; }
            set
            {
                if (value != countString)
                {
                    OnPropertyChanging("CountString");
                    countString = value;
                    OnPropertyChanged("CountString");
                }
            }
        }

        /// <summary>
        /// For CountString "42", Count becomes 42 and raises its own Changing and Changed events
        /// before the CountString Changed event is raised.
        /// </summary>
        protected virtual void OnCountStringChanged()
        {
            int parsed;
            bool success = Int32.TryParse(this.CountString, out parsed);
            // Null, non-numeric or out-of-range text leaves Count unchanged.
            if (success)
            {
                this.Count = parsed;
            }
        }

        private int count;
        [XmlElement()]
        public int Count
        {
            get { return count; }
            set {
                if (value != count)
                {
                    OnPropertyChanging("Count");
                    count = value;
                    OnPropertyChanged("Count");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string property)
        {
            // Copying the delegate first keeps an unsubscribe between the null check and the call
            // from causing a null invocation.
            var changing = PropertyChanging;
            if (changing == null)
                return;
            changing(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property)
        {
            // Derived updates run before PropertyChanged fires for the string property, so Count
            // or DateTime events nest inside that change.
            switch (property) {
                case "CountString":
                    OnCountStringChanged();
                    break;
                case "DateString":
                    OnDateStringChanged();
                    break;
            }
            var changed = PropertyChanged;
            if (changed == null)
                return;
            changed(this, new PropertyChangedEventArgs(property));
        }

    }
}
