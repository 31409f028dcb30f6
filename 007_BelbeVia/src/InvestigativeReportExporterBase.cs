/*
 * Serves as the shared base for report exporters: a lazily built static registry maps each
 * concrete exporter type to one instance, so callers look an exporter up by its type instead of
 * constructing it. Subclasses implement only the three-argument export, and the two-argument
 * overload forwards to it with overwrite set to false. Property change notifications go through
 * protected helpers that subclasses call around their own setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelbeVia.Data;

namespace BelbeVia
{
    public abstract class InvestigativeReportExporterBase: IInvestigativeReportExporter, INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Backing store for the registry; it stays null until InvestigativeReportExporters is
        /// first read.
        /// </summary>
        private static Dictionary<Type, IInvestigativeReportExporter> investigativeReportExporters;
        public static Dictionary<Type, IInvestigativeReportExporter> InvestigativeReportExporters
        {
            get
            {
                // Built on first access, so every later read returns the same dictionary and the
                // same exporter instances.
                if (investigativeReportExporters == null)
                {
                    investigativeReportExporters = InitializeInvestigativeReportExporters();
                }
                return investigativeReportExporters;
            }
        }

        /// <summary>
        /// Registers exactly two exporters, each keyed by its own type; a second registration under
        /// the same type would make Add throw.
        /// </summary>
        private static Dictionary<Type, IInvestigativeReportExporter> InitializeInvestigativeReportExporters()
        {
            Dictionary<Type, IInvestigativeReportExporter> expMethods = new Dictionary<Type, IInvestigativeReportExporter>();
            expMethods.Add(typeof(WordInvestigativeReportExporter), new WordInvestigativeReportExporter());
            expMethods.Add(typeof(XmlInvestigativeReportExporter), new XmlInvestigativeReportExporter());
            return expMethods;
        }

        public abstract void ExportMalwareRatingIndexReport(MalwareRatingIndexReport report, string location, bool overwrite);

        /// <summary>
        /// Forwards with overwrite false, so an existing file at the location is not meant to be
        /// replaced through this overload.
        /// </summary>
        public void ExportMalwareRatingIndexReport(MalwareRatingIndexReport report, string location)
        {
            ExportMalwareRatingIndexReport(report, location, false);
        }

        #region INotifyPropertyChanging Members
        private PropertyChangingEventHandler propertyChanging;
        public event PropertyChangingEventHandler PropertyChanging
        {
            add { propertyChanging += value; }
            remove { propertyChanging -= value; }
        }

        protected virtual void OnPropertyChanging(string property)
        {
            // Copied to a local so a handler removed on another thread between the null check and
            // the call cannot cause a null reference.
            PropertyChangingEventHandler handler = propertyChanging;
            if (handler == null)
                return;

            handler(this, new PropertyChangingEventArgs(property));
        }
        #endregion
        #region INotifyPropertyChanged Members
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = propertyChanged;
            if (handler == null)
                return;

            handler(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
