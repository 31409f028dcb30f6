/*
 * Holds the settings and results of one session audit as bindable properties. Every setter ignores
 * an equal value. Otherwise it raises PropertyChanging, stores the value, then raises
 * PropertyChanged. Assigning Issues recomputes HasIssues from the issue levels before the Issues
 * change is announced, so listeners to HasIssues are notified first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ComponentModel;
using ElleRia;
using log4net;

namespace BelbeVia.Data.AuditData
{
    /// <summary>
    /// Implements both change-notification interfaces so bindings can react before and after a
    /// value is replaced. Each IdentifiableName attribute pairs a property with a readable name
    /// string.
    /// </summary>
    public class SessionAuditModule : IModuleInformation, INotifyPropertyChanging, INotifyPropertyChanged
    {
        private string generator;
        [IdentifiableName("Generator")]
        public string Generator
        {
            get { return generator; }
            set
            {
                // An equal value returns without raising either event. Strings compare by
                // contents, so reassigning an identical text is silent.
                if (value != generator)
                {
                    OnPropertyChanging("Generator");
                    generator = value;
                    OnPropertyChanged("Generator");
                }
            }
        }

        /// <summary>
        /// Starts at 0 until a count is assigned, and the setter applies no range check.
        /// </summary>
        private long auditItemsCount = 0;
        [IdentifiableName("Audit Items Count")]
        public long AuditItemsCount
        {
            get { return auditItemsCount; }
            set
            {
                if (value != auditItemsCount)
                {
                    OnPropertyChanging("AuditItemsCount");
                    auditItemsCount = value;
                    OnPropertyChanged("AuditItemsCount");
                }
            }
        }

        private string auditFileLocation;
        [IdentifiableName("Audit File Location")]
        public string AuditFileLocation
        {
            get { return auditFileLocation; }
            set
            {
                if (value != auditFileLocation)
                {
                    OnPropertyChanging("AuditFileLocation");
                    auditFileLocation = value;
                    OnPropertyChanged("AuditFileLocation");
                }
            }
        }

        private string issuesFileLocation;
        [IdentifiableName("Audit Issues Report File Location")]
        public string IssuesFileLocation
        {
            get { return issuesFileLocation; }
            set
            {
                if (value != issuesFileLocation)
                {
                    OnPropertyChanging("IssuesFileLocation");
                    issuesFileLocation = value;
                    OnPropertyChanged("IssuesFileLocation");
                }
            }
        }

        private bool suppressAudit = false;
        [IdentifiableName("Suppress Audit")]
        public bool SuppressAudit
        {
            get { return suppressAudit; }
            set
            {
                if (value != suppressAudit)
                {
                    OnPropertyChanging("SuppressAudit");
                    suppressAudit = value;
                    OnPropertyChanged("SuppressAudit");
                }
            }
        }

        /// <summary>
        /// This is a derived flag that OnIssuesChanged rewrites whenever Issues changes. Its public
        /// setter also allows direct writes, but the next Issues assignment overwrites them.
        /// </summary>
        private bool hasIssues;
        [IdentifiableName("Has Fatal Or Error Level Audit Issues")]
        public bool HasIssues
        {
            get { return hasIssues; }
            set
            {
                if (value != hasIssues)
                {
                    OnPropertyChanging("HasIssues");
                    hasIssues = value;
                    OnPropertyChanged("HasIssues");
                }
            }
        }

        private AuditIssues issues;
        [IdentifiableName("Audit Issues")]
        public AuditIssues Issues
        {
            get { return issues; }
            set
            {
                // Only assigning a different value reaches OnIssuesChanged. Adding or removing
                // items inside the current Issues object bypasses this setter, so HasIssues is not
                // recomputed then.
                if (value != issues)
                {
                    OnPropertyChanging("Issues");
                    issues = value;
                    OnPropertyChanged("Issues");
                }
            }
        }

        /// <summary>
        /// Sets HasIssues true when any issue is at Fatal or Error level. For example, two Fatal
        /// and no Error items give 2 + 0 &gt; 0, which is true, and an empty list gives false. A
        /// null Issues clears the flag before any query runs.
        /// </summary>
        protected virtual void OnIssuesChanged()
        {
            if (Issues == null)
            {
                HasIssues = false;
                return;
            }
            // Each Where query is enumerated once by its Count call, so the issues are walked
            // twice.
            IEnumerable<AuditIssue> fatalIssues = Issues.Where(fatalIssue => fatalIssue.Level == AuditIssueLevel.Fatal);
            IEnumerable<AuditIssue> errorIssues = Issues.Where(errorIssue => errorIssue.Level == AuditIssueLevel.Error);
            HasIssues = fatalIssues.Count() + errorIssues.Count() > 0;
        }

        private SessionAuditModuleParameters configuration;
        [IdentifiableName("Configuration")]
        public SessionAuditModuleParameters Configuration
        {
            get { return configuration; }
            set
            {
                if (value != configuration)
                {
                    OnPropertyChanging("Configuration");
                    configuration = value;
                    OnPropertyChanged("Configuration");
                }
            }
        }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging == null)
                return;

            PropertyChanging(this, new PropertyChangingEventArgs(property));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Side effects run before listeners hear of the property. For Issues, the HasIssues events
        /// fire nested between the Changing and Changed events of Issues.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Issues": OnIssuesChanged(); break;
            }

            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
