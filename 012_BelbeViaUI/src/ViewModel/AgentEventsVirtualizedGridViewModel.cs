/*
 * Backs a grid of agent events with a caption, a description and the time range of the events for
 * the current AuditType. The constructor registers the agent event boundaries analysis as a
 * dependency. InitializeBoundaries maps AuditType to an EventType key, reads the first matching
 * AgentEventsMetadata row and sets FirstEvent and LastEvent from it. The boundaries are reloaded
 * when the audit type changes and when analysis dependencies are refreshed. Cache invalidation
 * notices only schedule a deferred cache clear when their audit type is one of the agent-event
 * types in AuditTypeLookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelbeVia.Data;
using Xceed.Wpf.DataGrid;

namespace BelbeVia.UI.ViewModel
{
    public class AgentEventsVirtualizedGridViewModel : WhitelistCachedVirtualizedGridViewModel
    {
        /// <summary>
        /// Default captions. No code in this class assigns EventName or EventDescription, so these
        /// stay unless they are set from outside.
        /// </summary>
        private string eventName = "Unknown Events";
        private string eventDescription = "These are unknown, see details for more information.";
        /// <summary>
        /// Both stay null until InitializeBoundaries finds a metadata row, and they become null
        /// again if that row's column is DBNull.
        /// </summary>
        private DateTime? firstEvent;
        private DateTime? lastEvent;

        public string EventName
        {
            get { return eventName; }
            set
            {
                // The equality check means that assigning the current value raises no change
                // notifications.
                if (value != eventName)
                {
                    OnPropertyChanging("EventName");
                    eventName = value;
                    OnPropertyChanged("EventName");
                }
            }
        }
        public string EventDescription
        {
            get { return eventDescription; }
            set
            {
                if (value != eventDescription)
                {
                    OnPropertyChanging("EventDescription");
                    eventDescription = value;
                    OnPropertyChanged("EventDescription");
                }
            }
        }

        public DateTime? FirstEvent
        {
            get { return firstEvent; }
            set
            {
                if (value != firstEvent)
                {
                    OnPropertyChanging("FirstEvent");
                    firstEvent = value;
                    OnPropertyChanged("FirstEvent");
                }
            }
        }

        public DateTime? LastEvent
        {
            get { return lastEvent; }
            set
            {
                if (value != lastEvent)
                {
                    OnPropertyChanging("LastEvent");
                    lastEvent = value;
                    OnPropertyChanged("LastEvent");
                }
            }
        }

        public AgentEventsVirtualizedGridViewModel() : base()
        {
            // The boundaries need the agent event boundaries analysis; InitializeBoundaries does nothing
            // until AnalysisCompleted is true.
            AnalysisDependencies.Add(AnalysisType.AgentEventBoundaries);
            // Runs after the Add so that the check includes the dependency just registered.
            CheckAnalysisDependencies();            
        }

        private List<AuditType> auditTypeLookup;
        public List<AuditType> AuditTypeLookup
        {
            get
            {
                // Built on first read and then kept, so the list is never null after the getter
                // returns.
                if (auditTypeLookup == null)
                    auditTypeLookup = InitializeAuditTypeLookup();
                return auditTypeLookup;
            }

        }

        private List<AuditType> InitializeAuditTypeLookup()
        {
            // Ten agent-event types. The switch in InitializeBoundaries has a case for each of
            // them.
            return new List<AuditType>()
            {
                AuditType.UnknownAgentEvents,
                AuditType.ImageLoadAgentEvents,
                AuditType.DNSLookupAgentEvents,
                AuditType.NetworkAgentEvents,
                AuditType.FileWriteAgentEvents,
                AuditType.RegistryKeyAgentEvents,
                AuditType.AddressNotificationAgentEvents,
                AuditType.ProcessAgentEvents,
                AuditType.ExploitAlertsAgentEvents,
                AuditType.UrlMonitorAgentEvents
            };
        }

        /// <summary>
        /// The base handler is not called. This override only raises DeferredCacheClearRequested,
        /// and only for invalidations whose AuditType is in AuditTypeLookup, so notices about other
        /// audit types leave this grid's cache alone.
        /// </summary>
        protected override void CacheManager_CacheInvalidated(object sender, CacheInvalidatedEventArgs args)
        {
            // Invalidate the cache on these specific events
            if (AuditTypeLookup != null && AuditTypeLookup.Contains(args.AuditType))
                DeferredCacheClearRequested = true;
        }

        public virtual void InitializeBoundaries()
        {
            // Don't do anything without a valid database or analysis that has completed
            if (Database == null || !Database.IsOpen || AuditType == AuditType.Unknown || !AnalysisCompleted)
                return;

            string sqlQry = @"SELECT * FROM AgentEventsMetadata WHERE EventType = @type";
            // Types with no case below fall back to "unknownEvent", the same key as UnknownAgentEvents.
            // These keys must match the EventType values stored in AgentEventsMetadata.
            string lookup = "unknownEvent";
            switch (AuditType)
            {
                case AuditType.FileWriteAgentEvents:
                    lookup = "fileWriteEvent";
                    break;
                case AuditType.DNSLookupAgentEvents:
                    lookup = "dnsLookupEvent";
                    break;
                case AuditType.NetworkAgentEvents:
                    lookup = "ipv4NetworkEvent";
                    break;
                case AuditType.AddressNotificationAgentEvents:
                    lookup = "addressNotificationEvent";
                    break;
                case AuditType.ImageLoadAgentEvents:
                    lookup = "imageLoadEvent";
                    break;
                case AuditType.RegistryKeyAgentEvents:
                    lookup = "regKeyEvent";
                    break;
                case AuditType.ProcessAgentEvents:
                    lookup = "processEvent";
                    break;
                case AuditType.UrlMonitorAgentEvents:
                    lookup = "urlMonitorEvent";
                    break;
                case AuditType.UnknownAgentEvents:
                    lookup = "unknownEvent";
                    break;
                case AuditType.ExploitAlertsAgentEvents:
                    lookup = "ExploitAlert/Generated";
                    break;

            }

            // Only the first row is read. Example: AuditType NetworkAgentEvents maps to
            // "ipv4NetworkEvent", and that row's EarliestEvent and LatestEvent become FirstEvent
            // and LastEvent.
            System.Data.DataRow row = Database.ExecuteQueryFirstRowOnly(sqlQry, new QueryParameter("@type", lookup));

            // With no row, FirstEvent and LastEvent keep whatever they held before, including
            // values left from a previous audit type.
            if (row == null)
                return;

            // The as DateTime? conversion yields null for DBNull, or for any value that is not a
            // DateTime, instead of throwing.
            FirstEvent = row["EarliestEvent"] as DateTime?;
            LastEvent = row["LatestEvent"] as DateTime?;
        }

        protected override void OnAuditTypeChanged()
        {
            // Base handling runs first, then the boundaries are reloaded for the new AuditType.
            base.OnAuditTypeChanged();
            InitializeBoundaries();
        }

        public override void RefreshAnalysisDependencies()
        {
            // Replaces the base behaviour without calling it, so refreshing dependencies only
            // reloads the boundaries.
            InitializeBoundaries();
        }


    }
}
