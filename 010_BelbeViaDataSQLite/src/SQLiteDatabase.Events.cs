using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Data.SQLite;
using System.IO;

namespace BelbeVia.Data.SQLite {
    public partial class SQLiteDatabase {

        #region AgentEvent

        private void InitializeInsertAgentEventItemCommand() {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "AgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };

            cmd.CommandText = strat.MakeInsertCommandText("ID, EventTimestamp, EventType, PID, ProcessName, ItemSummaryID");
            strat.addParams(cmd);
            strat.Init(null);

            this.CommandLookup.Add("InsertAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertAgentEventItemStrat", strat);
        }

        public long InsertAgentEventItem(DateTime? eventtimestamp = null, string eventtype = null, Int64? pid = null, String process = null, Int64? summaryID = null) {

            // Auto-assign ItemID
            var itemid = CurrentAgentEventItemID += 1;

            InsertAgentEventItemCommand.Parameters["@id"].Value = itemid;
            InsertAgentEventItemCommand.Parameters["@eventtimestamp"].Value = eventtimestamp;
            InsertAgentEventItemCommand.Parameters["@eventtype"].Value = eventtype;
            InsertAgentEventItemCommand.Parameters["@pid"].Value = pid;
            InsertAgentEventItemCommand.Parameters["@processname"].Value = process;
            InsertAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryID;

            InsertAgentEventItemCommand.ExecuteNonQuery();

            // Return ItemID
            return itemid;
        }

        public long InsertUnknownAgentEventItem(SQLiteDatabase.ItemSummary summary, DateTime? eventtimestamp = null, string eventtype = null) {

            // Auto-assign ItemID
            var itemid = CurrentUnknownAgentEventItemID += 1;

            var summaryid = InsertItemSummary(itemid, summary);
            
            // Call AgentEvent
            InsertAgentEventItem(eventtimestamp, eventtype, null, null, summaryid);

            // Generate Timeline if possible
            if (eventtimestamp != null)
                InsertTimelineItem(eventtimestamp, "OtherAgentEvent/Generated", summaryid);

            // Return ID
            return itemid;
        }
        #endregion

        #region FileWriteAgentEvent

        private SQLiteCommand InsertFileWriteAgentEventItemCommand { get { if (!this.CommandLookup.ContainsKey("InsertFileWriteAgentEventItemCommand")) { InitializeInsertFileWriteAgentEventItemCommand(); } return this.CommandLookup["InsertFileWriteAgentEventItemCommand"]; } } 

        private void InitializeInsertFileWriteAgentEventItemCommand()
        {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "FileWriteAgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };
            
            cmd.CommandText = strat.MakeInsertCommandText("ID, FullPath, FilePath, FileName, FileExt, Drive, Device, Size, SizeAsDisplayed, MD5, IsMD5InWhitelist, WritesCount, WritesCountAsDisplayed, BytesWritten, BytesWrittenAsDisplayed, DataOffset, DataOffsetAsDisplayed, Data, TextData, IsClosed, AgentEventID, ItemSummaryID");
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertFileWriteAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertFileWriteAgentEventItemStrat", strat);
        }

        public long InsertFileWriteAgentEventItem(SQLiteDatabase.ItemSummary summary, DateTime? eventtimestamp = null, string eventtype = null, Int64? pid = null, String process = null, string fullpath = null, string filepath = null, string filename = null, string fileext = null, string drive = null, string device = null, Int64? size = null, string sizedisplay = null, string md5 = null, Int64? writes = null, string writesdisplay = null, Int64? written = null, string writtendisplay = null, UInt64? offset = null, string offsetdisplay = null, string data = null, string textdata = null, bool? isclosed = null) {
            
            var itemid = CurrentFileWriteAgentEventItemID += 1;

            var summaryid = InsertItemSummary(itemid, summary);

            // Call AgentEvent
            var ae_itemid = InsertAgentEventItem(eventtimestamp, eventtype, pid, process, summaryid);

            InsertFileWriteAgentEventItemCommand.Parameters["@id"].Value = itemid;
            InsertFileWriteAgentEventItemCommand.Parameters["@fullpath"].Value = fullpath;
            InsertFileWriteAgentEventItemCommand.Parameters["@filepath"].Value = filepath;
            InsertFileWriteAgentEventItemCommand.Parameters["@filename"].Value = filename;
            InsertFileWriteAgentEventItemCommand.Parameters["@fileext"].Value = fileext;
            InsertFileWriteAgentEventItemCommand.Parameters["@drive"].Value = drive;
            InsertFileWriteAgentEventItemCommand.Parameters["@device"].Value = device;
            InsertFileWriteAgentEventItemCommand.Parameters["@size"].Value = size;
            InsertFileWriteAgentEventItemCommand.Parameters["@sizeasdisplayed"].Value = sizedisplay;
            InsertFileWriteAgentEventItemCommand.Parameters["@md5"].Value = md5;
            InsertFileWriteAgentEventItemCommand.Parameters["@ismd5inwhitelist"].Value = false;
            InsertFileWriteAgentEventItemCommand.Parameters["@writescount"].Value = writes;
            InsertFileWriteAgentEventItemCommand.Parameters["@writescountasdisplayed"].Value = writesdisplay;
            InsertFileWriteAgentEventItemCommand.Parameters["@byteswritten"].Value = written;
            InsertFileWriteAgentEventItemCommand.Parameters["@byteswrittenasdisplayed"].Value = writtendisplay;
            InsertFileWriteAgentEventItemCommand.Parameters["@dataoffset"].Value = offset == null ? (long?)null : (long)(offset.GetValueOrDefault());
            InsertFileWriteAgentEventItemCommand.Parameters["@dataoffsetasdisplayed"].Value = offsetdisplay;
            InsertFileWriteAgentEventItemCommand.Parameters["@data"].Value = data;
            InsertFileWriteAgentEventItemCommand.Parameters["@textdata"].Value = textdata;
            InsertFileWriteAgentEventItemCommand.Parameters["@isclosed"].Value = isclosed;

            InsertFileWriteAgentEventItemCommand.Parameters["@agenteventid"].Value = ae_itemid;
            InsertFileWriteAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryid;

            InsertFileWriteAgentEventItemCommand.ExecuteNonQuery();

            // Generate Timeline if possible
            if (eventtimestamp != null)
                InsertTimelineItem(eventtimestamp, "FileWriteAgentEvent/Generated", summaryid);

            // return file item ID auto assigned
            return itemid;
        }
        #endregion

        #region RegKeyAgentEvent

        private SQLiteCommand InsertRegKeyAgentEventItemCommand { get { if (!this.CommandLookup.ContainsKey("InsertRegKeyAgentEventItemCommand")) { InitializeInsertRegKeyAgentEventItemCommand(); } return this.CommandLookup["InsertRegKeyAgentEventItemCommand"]; } }

        private void InitializeInsertRegKeyAgentEventItemCommand()
        {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "RegistryKeyAgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };
            
            cmd.CommandText = strat.MakeInsertCommandText("ID, Hive, Path, OriginalPath, RegistryKey, NotificationType, ValueName, ValueType, Data, TextData, AgentEventID, ItemSummaryID");
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertRegKeyAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertRegKeyAgentEventItemStrat", strat);
        }

        public long InsertRegKeyAgentEventItem(SQLiteDatabase.ItemSummary summary, DateTime? eventtimestamp = null, string eventtype = null, Int64? pid = null, String process = null, string hive = null, string path = null, string originalpath = null, string key = null, string notifytype = null, string valuename = null, string valuetype = null, string data = null, string text = null) {
            
            var itemid = CurrentRegKeyAgentEventItemID += 1;

            var summaryid = InsertItemSummary(itemid, summary);

            // Call AgentEvent
            var ae_itemid = InsertAgentEventItem(eventtimestamp, eventtype, pid, process, summaryid);

            InsertRegKeyAgentEventItemCommand.Parameters["@id"].Value = itemid;
            InsertRegKeyAgentEventItemCommand.Parameters["@hive"].Value = hive;
            InsertRegKeyAgentEventItemCommand.Parameters["@path"].Value = path;
            InsertRegKeyAgentEventItemCommand.Parameters["@originalpath"].Value = originalpath;
            InsertRegKeyAgentEventItemCommand.Parameters["@registrykey"].Value = key;
            InsertRegKeyAgentEventItemCommand.Parameters["@notificationtype"].Value = notifytype;
            InsertRegKeyAgentEventItemCommand.Parameters["@valuename"].Value = valuename;
            InsertRegKeyAgentEventItemCommand.Parameters["@valuetype"].Value = valuetype;
            InsertRegKeyAgentEventItemCommand.Parameters["@data"].Value = data;
            InsertRegKeyAgentEventItemCommand.Parameters["@textdata"].Value = text;

            InsertRegKeyAgentEventItemCommand.Parameters["@agenteventid"].Value = ae_itemid;
            InsertRegKeyAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryid;

            InsertRegKeyAgentEventItemCommand.ExecuteNonQuery();

            // Generate Timeline if possible
            if (eventtimestamp != null)
                InsertTimelineItem(eventtimestamp, "RegKeyAgentEvent/Generated", summaryid);

            // Return ID of Registry Key Event Item
            return itemid;
        }
        #endregion

        #region DNSLookupAgentEvent

        private SQLiteCommand InsertDNSLookupAgentEventItemCommand { get { if (!this.CommandLookup.ContainsKey("InsertDNSLookupAgentEventItemCommand")) { InitializeInsertDNSLookupAgentEventItemCommand(); } return this.CommandLookup["InsertDNSLookupAgentEventItemCommand"]; } }

        private void InitializeInsertDNSLookupAgentEventItemCommand()
        {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "DNSLookupAgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };
            
            cmd.CommandText = strat.MakeInsertCommandText("ID, Hostname, AgentEventId, ItemSummaryID");
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertDNSLookupAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertDNSLookupAgentEventItemStrat", strat);
        }

        public long InsertDNSLookupAgentEventItem(SQLiteDatabase.ItemSummary summary, DateTime? eventtimestamp = null, string eventtype = null, Int64? pid = null, String process = null, string host = null) {
            // Auto-assign ItemID
            var itemid = CurrentDNSLookupAgentEventItemID += 1;

            var summaryid = InsertItemSummary(itemid, summary);

            // Call AgentEvent
            var ae_itemid = InsertAgentEventItem(eventtimestamp, eventtype, pid, process, summaryid);

            InsertDNSLookupAgentEventItemCommand.Parameters["@id"].Value = itemid;
            InsertDNSLookupAgentEventItemCommand.Parameters["@hostname"].Value = host;
             
            InsertDNSLookupAgentEventItemCommand.Parameters["@agenteventid"].Value = ae_itemid;
            InsertDNSLookupAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryid;

            InsertDNSLookupAgentEventItemCommand.ExecuteNonQuery();

            // Generate Timeline if possible
            if (eventtimestamp != null)
                InsertTimelineItem(eventtimestamp, "DNSLookupAgentEvent/Generated", summaryid);

            // Return ID of DNS Lookup Event Item
            return itemid;
        }
        #endregion

        #region AddressNotificationAgentEvent

        private SQLiteCommand InsertAddressNotificationAgentEventItemCommand { get { if (!this.CommandLookup.ContainsKey("InsertAddressNotificationAgentEventItemCommand")) { InitializeInsertAddressNotificationAgentEventItemCommand(); } return this.CommandLookup["InsertAddressNotificationAgentEventItemCommand"]; } }

        private void InitializeInsertAddressNotificationAgentEventItemCommand()
        {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "AddressNotificationAgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };
            
            cmd.CommandText = strat.MakeInsertCommandText("ID, Address, AgentEventId, ItemSummaryID ");
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertAddressNotificationAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertAddressNotificationAgentEventItemStrat", strat);
        }

        public long InsertAddressNotificationAgentEventItem(SQLiteDatabase.ItemSummary summary, DateTime? eventtimestamp = null, string eventtype = null, Int64? pid = null, String process = null, string address = null) {
            // Auto-assign ItemID
            var itemid = CurrentAddressNotificationAgentEventItemID += 1;

            var summaryid = InsertItemSummary(itemid, summary);

            // Call AgentEvent
            var ae_itemid = InsertAgentEventItem(eventtimestamp, eventtype, pid, process, summaryid);

            InsertAddressNotificationAgentEventItemCommand.Parameters["@id"].Value = itemid;
            InsertAddressNotificationAgentEventItemCommand.Parameters["@address"].Value = address;
             
            InsertAddressNotificationAgentEventItemCommand.Parameters["@agenteventid"].Value = ae_itemid;
            InsertAddressNotificationAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryid;

            InsertAddressNotificationAgentEventItemCommand.ExecuteNonQuery();

            // Generate Timeline if possible
            if (eventtimestamp != null)
                InsertTimelineItem(eventtimestamp, "AddressNotificationAgentEvent/Generated", summaryid);

            // Return ID of Address Notification Event Item
            return itemid;
        }
        #endregion

        #region ImageLoadAgentEvent

        private SQLiteCommand InsertImageLoadAgentEventItemCommand { get { if (!this.CommandLookup.ContainsKey("InsertImageLoadAgentEventItemCommand")) { InitializeInsertImageLoadAgentEventItemCommand(); } return this.CommandLookup["InsertImageLoadAgentEventItemCommand"]; } }

        private void InitializeInsertImageLoadAgentEventItemCommand()
        {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "ImageLoadAgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };
            
            cmd.CommandText = strat.MakeInsertCommandText("ID, FullPath, FilePath, FileName, FileExt, Username, ImageType, AgentEventID, ItemSummaryID, ParentPID");
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertImageLoadAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertImageLoadAgentEventItemStrat", strat);
        }

        public long InsertImageLoadAgentEventItem(SQLiteDatabase.ItemSummary summary, DateTime? eventtimestamp = null, string eventtype = null, Int64? pid = null, string process = null, string fullpath = null, string filepath = null, string filename = null, string fileext = null, string user = null, string imageType = null, Int64? parentPid = null) {
            // Auto-assign ItemID
            var itemid = CurrentImageLoadAgentEventItemID += 1;

            var summaryid = InsertItemSummary(itemid, summary);

            // Call AgentEvent
            var ae_itemid = InsertAgentEventItem(eventtimestamp, eventtype, pid, process, summaryid);

            InsertImageLoadAgentEventItemCommand.Parameters["@id"].Value = itemid;
            InsertImageLoadAgentEventItemCommand.Parameters["@fullpath"].Value = fullpath;
            InsertImageLoadAgentEventItemCommand.Parameters["@filepath"].Value = filepath;
            InsertImageLoadAgentEventItemCommand.Parameters["@filename"].Value = filename;
            InsertImageLoadAgentEventItemCommand.Parameters["@fileext"].Value = fileext;
            InsertImageLoadAgentEventItemCommand.Parameters["@username"].Value = user;
            InsertImageLoadAgentEventItemCommand.Parameters["@imagetype"].Value = imageType;

            InsertImageLoadAgentEventItemCommand.Parameters["@agenteventid"].Value = ae_itemid;
            InsertImageLoadAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryid;
            InsertImageLoadAgentEventItemCommand.Parameters["@parentpid"].Value = parentPid;

            InsertImageLoadAgentEventItemCommand.ExecuteNonQuery();

            // Generate Timeline if possible
            if (eventtimestamp != null)
                if (imageType == "DLL")
                    InsertTimelineItem(eventtimestamp, "ImageLoadAgentEvent/DLL/Generated", summaryid);
                else if (imageType == "Process")
                    InsertTimelineItem(eventtimestamp, "ImageLoadAgentEvent/Process/Generated", summaryid);
                else
                    InsertTimelineItem(eventtimestamp, "ImageLoadAgentEvent/Other/Generated", summaryid);

            // Return ID of Image Load Event Item
            return itemid;
        }
        #endregion

        #region NetworkAgentEvent

        private SQLiteCommand InsertNetworkAgentEventItemCommand { get { if (!this.CommandLookup.ContainsKey("InsertNetworkAgentEventItemCommand")) { InitializeInsertNetworkAgentEventItemCommand(); } return this.CommandLookup["InsertNetworkAgentEventItemCommand"]; } }

        private void InitializeInsertNetworkAgentEventItemCommand()
        {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "NetworkAgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };
            
            cmd.CommandText = strat.MakeInsertCommandText("ID, LocalAddress, LocalPort, RemoteAddress, RemotePort, Protocol, AgentEventID, ItemSummaryID");
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertNetworkAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertNetworkAgentEventItemStrat", strat);
        }

        public long InsertNetworkAgentEventItem(SQLiteDatabase.ItemSummary summary, DateTime? eventtimestamp = null, string eventtype = null, Int64? pid = null, string process = null, string localIP = null, Int64? localPort = null, string remoteIP = null, Int64? remotePort = null, string protocol = null) {

            // Auto-assign ItemID
            var itemid = CurrentNetworkAgentEventItemID += 1;

            var summaryid = InsertItemSummary(itemid, summary);

            // Call AgentEvent
            var ae_itemid = InsertAgentEventItem(eventtimestamp, eventtype, pid, process, summaryid);

            InsertNetworkAgentEventItemCommand.Parameters["@id"].Value = itemid;
            InsertNetworkAgentEventItemCommand.Parameters["@localaddress"].Value = localIP;
            InsertNetworkAgentEventItemCommand.Parameters["@localport"].Value = localPort;
            InsertNetworkAgentEventItemCommand.Parameters["@remoteaddress"].Value = remoteIP;
            InsertNetworkAgentEventItemCommand.Parameters["@remoteport"].Value = remotePort;
            InsertNetworkAgentEventItemCommand.Parameters["@protocol"].Value = protocol;

            InsertNetworkAgentEventItemCommand.Parameters["@agenteventid"].Value = ae_itemid;
            InsertNetworkAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryid;

            InsertNetworkAgentEventItemCommand.ExecuteNonQuery();

            // Generate Timeline if possible
            if (eventtimestamp != null)
                InsertTimelineItem(eventtimestamp, "NetworkAgentEvent/Generated", summaryid);

            // Return ID of Network Event Item
            return itemid;
        }
        #endregion

        #region ProcessAgentEvent

        private SQLiteCommand InsertProcessAgentEventItemCommand { get { if (!this.CommandLookup.ContainsKey("InsertProcessAgentEventItemCommand")) { InitializeInsertProcessAgentEventItemCommand(); } return this.CommandLookup["InsertProcessAgentEventItemCommand"]; } }

        private void InitializeInsertProcessAgentEventItemCommand()
        {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "ProcessAgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };
            
            cmd.CommandText = strat.MakeInsertCommandText("ID, FullPath, ParentPID, ParentProcessName, ParentFullPath, Username, NotificationType, StartTime, MD5, AgentEventID, ItemSummaryID");
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertProcessAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertProcessAgentEventItemStrat", strat);
        }

        public long InsertProcessAgentEventItem(SQLiteDatabase.ItemSummary summary, DateTime? eventtimestamp = null, string eventtype = null, Int64? pid = null, string process = null, string processPath = null, Int64? parentPid = null, string parentProcess = null, string parentProcessPath = null, string user = null, string notifyType = null, DateTime? startTime = null, string md5 = null) {
            // Auto-assign ItemID
            var itemid = CurrentProcessAgentEventItemID += 1;

            var summaryid = InsertItemSummary(itemid, summary);

            // Call AgentEvent
            var ae_itemid = InsertAgentEventItem(eventtimestamp, eventtype, pid, process, summaryid);

            InsertProcessAgentEventItemCommand.Parameters["@id"].Value = itemid;
            InsertProcessAgentEventItemCommand.Parameters["@fullpath"].Value = processPath;
            InsertProcessAgentEventItemCommand.Parameters["@parentpid"].Value = parentPid;
            InsertProcessAgentEventItemCommand.Parameters["@parentprocessname"].Value = parentProcess;
            InsertProcessAgentEventItemCommand.Parameters["@parentfullpath"].Value = parentProcessPath;
            InsertProcessAgentEventItemCommand.Parameters["@username"].Value = user;
            InsertProcessAgentEventItemCommand.Parameters["@notificationtype"].Value = notifyType;

            InsertProcessAgentEventItemCommand.Parameters["@agenteventid"].Value = ae_itemid;
            InsertProcessAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryid;
            
            InsertProcessAgentEventItemCommand.Parameters["@starttime"].Value = startTime;
            InsertProcessAgentEventItemCommand.Parameters["@md5"].Value = md5;

            InsertProcessAgentEventItemCommand.ExecuteNonQuery();

            // Generate Timeline if possible
            if (eventtimestamp != null)
                if (notifyType == "start")
                    InsertTimelineItem(eventtimestamp, "ProcessAgentEvent/Start/Generated", summaryid);
                else if (notifyType == "end") {
					InsertTimelineItem(eventtimestamp, "ProcessAgentEvent/End/Generated", summaryid);
				}
                else if (notifyType == "running") {
					InsertTimelineItem(eventtimestamp, "ProcessAgentEvent/Running/Generated", summaryid);
				} else {
					log.Error("Unknown ProcessAgentEvent type!");
				}

            // Return ID of Process Event Item
            return itemid;
        }
        #endregion
        
        #region UrlMonitorAgentEvent

        private SQLiteCommand InsertUrlMonitorAgentEventItemCommand { get { if (!this.CommandLookup.ContainsKey("InsertUrlMonitorAgentEventItemCommand")) { InitializeInsertUrlMonitorAgentEventItemCommand(); } return this.CommandLookup["InsertUrlMonitorAgentEventItemCommand"]; } }

        private void InitializeInsertUrlMonitorAgentEventItemCommand()
        {
            if (Connection == null)
                return;
            var cmd = Connection.CreateCommand();

            var strat = new sqlMergeStrat() {
                TargetTable = "UrlMonitorAgentEvents",
                MergeComparisons = new List<EqualityMergeRule>() {}
            };
            
            cmd.CommandText = strat.MakeInsertCommandText("ID, Hostname, RequestUrl, UrlMethod, UserAgent, HttpHeader, RemoteIpAddress, RemotePort, LocalPort, FullPath, Username, AgentEventID, ItemSummaryID");
            strat.addParams(cmd);
            strat.Init(null);

            CommandLookup.Add("InsertUrlMonitorAgentEventItemCommand", cmd);
            this.StrategyLookup.Add("InsertUrlMonitorAgentEventItemStrat", strat);
        }
        #endregion
    }
}
