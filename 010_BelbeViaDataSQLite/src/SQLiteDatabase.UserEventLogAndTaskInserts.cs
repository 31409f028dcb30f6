/*
 * Writes several kinds of host records (URL-monitor events, user accounts, event log entries and
 * their messages, scheduled tasks, task triggers and task actions) into SQLite tables. It also
 * adds timeline rows for the timestamps those records carry. Each kind has a parameterized insert
 * command that is built on first use and cached in CommandLookup, with a sqlMergeStrat stored
 * beside it in StrategyLookup. Users, event logs and tasks are written through
 * InsertWithBloomFilter, which is given equality rules on chosen columns and the InsertItemSummary
 * method. The other kinds bind their own ID and execute the command directly. Each kind keeps its
 * own Current…ID counter, which is advanced by one before the row is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Data.Common;

using log4net;
using log4net.Appender;
using log4net.Layout;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
    {
        #region Item Insertion Functions
        #region UrlMonitorAgent
        /// <summary>
        /// Writes one URL-monitor event as three linked rows: an item summary, a generic agent
        /// event, and the URL-specific row that stores the IDs of the other two. No merge strategy
        /// is involved, so every call adds new rows.
        /// </summary>
        public long InsertUrlMonitorAgentEventItem(ItemSummary summary, DateTime? eventtimestamp = null, String eventtype = null, long? pid = null, String process = null, String processPath = null, String hostname = null, String requestUrl = null, String urlMethod = null, String userAgent = null, String httpHeader = null,
            String remoteIpAddress = null, long? remotePort = null, long? localPort = null, String user = null)
        {
            // Advances the counter and uses the new value as this row's ID. For example, a counter
            // of 7 gives id 8, and 8 is also the ID handed to InsertItemSummary.
            long id = CurrentUrlMonitorAgentEventItemID = CurrentUrlMonitorAgentEventItemID + 1;
            // The summary and the agent event must be written first, because their returned IDs
            // are bound as foreign keys further down.
            long summaryid = InsertItemSummary(id, summary);
            long eventid = InsertAgentEventItem(eventtimestamp, eventtype, pid, process, summaryid);
            InsertUrlMonitorAgentEventItemCommand.Parameters["@id"].Value = id;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@hostname"].Value = hostname;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@requesturl"].Value = requestUrl;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@urlmethod"].Value = urlMethod;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@useragent"].Value = userAgent;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@httpheader"].Value = httpHeader;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@remoteipaddress"].Value = remoteIpAddress;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@remoteport"].Value = remotePort;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@localport"].Value = localPort;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@fullpath"].Value = processPath;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@username"].Value = user;
            // Stores the agent-event and summary IDs produced above, which ties the three rows
            // together.
            InsertUrlMonitorAgentEventItemCommand.Parameters["@agenteventid"].Value = eventid;
            InsertUrlMonitorAgentEventItemCommand.Parameters["@itemsummaryid"].Value = summaryid;
            InsertUrlMonitorAgentEventItemCommand.ExecuteNonQuery();
            // A timeline row is added only when a timestamp was given. It is linked through the
            // summary ID, not the event ID.
            if (eventtimestamp != null)
            {
                InsertTimelineItem(eventtimestamp, "UrlMonitorAgentEvent/Generated", summaryid);
            }
            return id;
        }
        #endregion
        #region User
        /// <summary>
        /// Builds the user insert command on first access and then returns the cached instance. A
        /// Connection must exist at that point, because the initializer adds nothing to
        /// CommandLookup without one.
        /// </summary>
        private SQLiteCommand InsertUserItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertUserItemCommand")) { InitializeInsertUserItemCommand(); }
                return CommandLookup["InsertUserItemCommand"];
            }
        }
        /// <summary>
        /// Creates the user insert command and its merge strategy, then stores them under two
        /// separate keys. The insert method later looks up the strategy by the
        /// "InsertUserItemStrat" key.
        /// </summary>
        private void InitializeInsertUserItemCommand()
        {
            // With no connection, neither the command nor the strategy is cached, and the lookup
            // in the getter then finds no entry.
            if (Connection == null) { return; }
            SQLiteCommand insert = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "Users";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            // The column list sets both the insert text and the parameters that addParams creates.
            // Every "@name" bound in InsertUserItem must therefore match one of these columns in
            // lower case.
            String insertTextfields = "ID, Description, Disabled, FullName, GroupNames, HomeDirectory, LastLogin, LockedOut, PasswordRequired, ScriptPath, SID, SIDType, Username, UserPasswordAge, ItemSummaryID";
            insert.CommandText = strat.MakeInsertCommandText(insertTextfields);
            strat.addParams(insert);
            // The equality rules on FullName, Description and Username are added after the command
            // text and parameters are built, and before Init runs.
            strat.MergeComparisons.Add(new EqualityMergeRule("FullName", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("Description", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("Username", false));
            strat.Init(null);
            CommandLookup.Add("InsertUserItemCommand", insert);
            StrategyLookup.Add("InsertUserItemStrat", strat);
        }
        /// <summary>
        /// Stages one user row and hands it to the merge strategy, which receives the next
        /// candidate ID, the command, the InsertItemSummary method and the summary. Its result
        /// becomes both the user counter and the return value.
        /// </summary>
        public long InsertUserItem(ItemSummary summary = null, String description = null, bool? disabled = null, String fullName = null, string groupnames = null, String homeDirectory = null, DateTime? lastLogin = null, bool? lockedOut = null, bool? passwordRequired = null,
            String scriptPath = null, String sid = null, String sidType = null, String username = null, TimeSpan? userPasswordAge = null)
        {
            // The incremented counter is only a candidate ID. For example, 41 becomes 42 and is
            // passed to the strategy, and whatever the strategy returns then replaces the counter.
            CurrentUserID = CurrentUserID + 1;
            // The summary ID starts at 0 and is bound as a placeholder. The value used for the
            // timeline comes back through the out parameter.
            long summaryid = 0;
            // Reading InsertUserItemCommand here runs the initializer on first use. That is why
            // StrategyLookup already holds "InsertUserItemStrat" when it is indexed in the call
            // below; that lookup is evaluated before the command argument.
            InsertUserItemCommand.Parameters["@description"].Value = description;
            InsertUserItemCommand.Parameters["@disabled"].Value = disabled;
            InsertUserItemCommand.Parameters["@fullname"].Value = fullName;
            InsertUserItemCommand.Parameters["@groupnames"].Value = groupnames;
            InsertUserItemCommand.Parameters["@homedirectory"].Value = homeDirectory;
            InsertUserItemCommand.Parameters["@lastlogin"].Value = lastLogin;
            InsertUserItemCommand.Parameters["@lockedout"].Value = lockedOut;
            InsertUserItemCommand.Parameters["@passwordrequired"].Value = passwordRequired;
            InsertUserItemCommand.Parameters["@scriptpath"].Value = scriptPath;
            InsertUserItemCommand.Parameters["@sid"].Value = sid;
            InsertUserItemCommand.Parameters["@sidtype"].Value = sidType;
            InsertUserItemCommand.Parameters["@username"].Value = username;
            InsertUserItemCommand.Parameters["@userpasswordage"].Value = userPasswordAge;
            InsertUserItemCommand.Parameters["@itemsummaryid"].Value = summaryid;
            // @id is never bound in this method; the candidate ID goes to the strategy instead.
            // The summary ID it reports through out is what the timeline row uses.
            CurrentUserID = StrategyLookup["InsertUserItemStrat"].InsertWithBloomFilter(CurrentUserID, InsertUserItemCommand, this.InsertItemSummary, 
                summary, out summaryid, this);
            // A last-login time produces one "User/LastLogin" timeline entry, linked to the
            // summary ID that the strategy reported.
            if (lastLogin != null)
            {
                InsertTimelineItem(lastLogin, "User/LastLogin", summaryid);
            }
            // The method returns the strategy's result, not necessarily the value the counter held
            // after the increment.
            return CurrentUserID;
        }
        #endregion
        #region EventLogs
        /// <summary>
        /// Builds the event log insert command on first access and caches it. Like the other
        /// command properties, it needs an open Connection the first time it is read.
        /// </summary>
        private SQLiteCommand InsertEventLogCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertEventLogCommand")) { InitializeInsertEventLogCommand(); }
                return CommandLookup["InsertEventLogCommand"];
            }
        }
        /// <summary>
        /// Prepares the EventLogs insert with equality rules on EID, Message, Username and GenTime.
        /// The command is cached under "InsertEventLogCommand" and the strategy under
        /// "InsertEventLogStrat".
        /// </summary>
        private void InitializeInsertEventLogCommand()
        {
            if (Connection == null) { return; }
            SQLiteCommand insert = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "EventLogs";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            String insertTextfields = "ID, Blob, Category, CategoryNumber, CorrelationActivityID, CorrelationRelatedActivityID, EID, ExecutionPID, ExecutionThreadID, GenTime, EventLogIndex, SystemLog, Machine, Message, Reserved, EventLogSource, EventLogType, Username, WriteTime, ItemSummaryID";
            insert.CommandText = strat.MakeInsertCommandText(insertTextfields);
            strat.addParams(insert);
            strat.MergeComparisons.Add(new EqualityMergeRule("EID", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("Message", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("Username", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("GenTime", false));
            strat.Init(null);
            CommandLookup.Add("InsertEventLogCommand", insert);
            StrategyLookup.Add("InsertEventLogStrat", strat);
        }
        /// <summary>
        /// Stores one event log entry through the merge strategy, in the same way as
        /// InsertUserItem. It then adds up to two timeline rows, both linked to the same summary
        /// ID.
        /// </summary>
        public long InsertEventLog(ItemSummary summary, byte[] blob = null, String category = null, long? categorynum = null, String correlationactivityid = null, String correlationrelatedcctivityid = null, 
            long? eid = null, long? executionprocessid = null, String executionthreadid = null, DateTime? gentime = null, long? index = null, String log = null, String machine = null, 
            String message = null, long? reserved = null, String source = null, String type = null, String user = null, DateTime? writetime = null)
        {
            // Candidate ID for the strategy; the value the strategy returns overwrites it.
            CurrentEventLogID = CurrentEventLogID + 1;
            long summaryid = 0;
            InsertEventLogCommand.Parameters["@blob"].Value = blob;
            InsertEventLogCommand.Parameters["@category"].Value = category;
            InsertEventLogCommand.Parameters["@categorynumber"].Value = categorynum;
            InsertEventLogCommand.Parameters["@correlationactivityid"].Value = correlationactivityid;
            InsertEventLogCommand.Parameters["@correlationrelatedactivityid"].Value = correlationrelatedcctivityid;
            InsertEventLogCommand.Parameters["@eid"].Value = eid;
            InsertEventLogCommand.Parameters["@executionpid"].Value = executionprocessid;
            InsertEventLogCommand.Parameters["@executionthreadid"].Value = executionthreadid;
            InsertEventLogCommand.Parameters["@gentime"].Value = gentime;
            InsertEventLogCommand.Parameters["@eventlogindex"].Value = index;
            InsertEventLogCommand.Parameters["@systemlog"].Value = log;
            InsertEventLogCommand.Parameters["@machine"].Value = machine;
            InsertEventLogCommand.Parameters["@message"].Value = message;
            InsertEventLogCommand.Parameters["@reserved"].Value = reserved;
            InsertEventLogCommand.Parameters["@eventlogsource"].Value = source;
            InsertEventLogCommand.Parameters["@eventlogtype"].Value = type;
            InsertEventLogCommand.Parameters["@username"].Value = user;
            InsertEventLogCommand.Parameters["@writetime"].Value = writetime;
            // A placeholder of 0 is bound for the summary ID. The value the strategy reports comes
            // back through summaryid.
            InsertEventLogCommand.Parameters["@itemsummaryid"].Value = summaryid;
            // The strategy key must match the one used in InsertEventLogCommand's initializer. The
            // parameter lines above have already forced that initializer to run.
            CurrentEventLogID = StrategyLookup["InsertEventLogStrat"].InsertWithBloomFilter(CurrentEventLogID, InsertEventLogCommand, this.InsertItemSummary,
                summary, out summaryid, this);
            // Generation time and write time are recorded independently. An entry that has both
            // gets two timeline rows with different labels.
            if (gentime != null)
            {
                InsertTimelineItem(gentime, "EventLog/GenTime", summaryid);
            }
            if (writetime != null)
            {
                InsertTimelineItem(writetime, "EventLog/WriteTime", summaryid);
            }
            return CurrentEventLogID;
        }
        #endregion

        #region EventLogMessage
        /// <summary>
        /// Builds the event log message insert command on first access and caches it under
        /// "InsertEventLogMessageCommand".
        /// </summary>
        private SQLiteCommand InsertEventLogMessageCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertEventLogMessageCommand")) { InitializeInsertEventLogMessageCommand(); }
                return CommandLookup["InsertEventLogMessageCommand"];
            }
        }
        /// <summary>
        /// A strategy is created and stored for event log messages, but no merge rules are added to
        /// it.
        /// </summary>
        private void InitializeInsertEventLogMessageCommand()
        {
            if (Connection == null) { return; }
            SQLiteCommand insert = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "EventLogMessages";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            // The column list has three columns, so the insert binds exactly @id, @message and
            // @eventlogid.
            String insertTextfields = " ID, Message, EventLogID ";
            insert.CommandText = strat.MakeInsertCommandText(insertTextfields);
            strat.addParams(insert);
            strat.Init(null);
            CommandLookup.Add("InsertEventLogMessageCommand", insert);
            StrategyLookup.Add("InsertEventLogMessageStrat", strat);
        }
        /// <summary>
        /// Writes one message row directly with the next counter value as its ID. No summary, merge
        /// step or timeline entry is involved, and the row is linked to its log entry only through
        /// the eventid given.
        /// </summary>
        public long InsertEventLogMessage(String message = null, long? eventid = null)
        {
            // The incremented counter is both the stored ID and the return value. For example, a
            // counter of 3 stores and returns 4.
            long id = CurrentEventLogMessageID = CurrentEventLogMessageID + 1;
            InsertEventLogMessageCommand.Parameters["@id"].Value = id; ;
            InsertEventLogMessageCommand.Parameters["@message"].Value = message;
            InsertEventLogMessageCommand.Parameters["@eventlogid"].Value = eventid;
            InsertEventLogMessageCommand.ExecuteNonQuery();
            return id;
        }
        #endregion

        #region Tasks
        /// <summary>
        /// Builds the task insert command on first access and caches it. The cache key
        /// "InsertTasksCommand" differs from the initializer's name but matches the key the
        /// initializer uses.
        /// </summary>
        private SQLiteCommand InsertTasksCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertTasksCommand")) { InitializeInsertTaskCommand(); }
                return CommandLookup["InsertTasksCommand"];
            }
        }
        /// <summary>
        /// Prepares the Tasks insert and its strategy for seven equality columns: Name,
        /// ApplicationName, VirtualPath, TaskParameters, Creator, CreationDate and
        /// MostRecentRunTime.
        /// </summary>
        private void InitializeInsertTaskCommand()
        {
            if (Connection == null) { return; }
            SQLiteCommand insert = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "Tasks";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            // The column list is split over two string pieces. The second piece must keep its
            // leading column name, because the joined text is parsed as a single list.
            String insertTextfields = " ID, AccountLogonType, AccountName, AccountRunLevel, ApplicationName, TaskComment, Creator, Flags, MD5, SHA1, SHA256, IsMD5InWhitelist, Name, TaskParameters, TaskPriority, TaskStatus, " + 
            "VirtualPath, WorkingDirectory, MostRecentRunTime, CreationDate, NextRunTime, MaxRunTime, ExitCode, WorkItemData, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, ItemSummaryID  " ;
            insert.CommandText = strat.MakeInsertCommandText(insertTextfields);
            strat.addParams(insert);
            strat.MergeComparisons.Add(new EqualityMergeRule("Name", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("ApplicationName", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("VirtualPath", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("TaskParameters", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("Creator", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("CreationDate", false));
            strat.MergeComparisons.Add(new EqualityMergeRule("MostRecentRunTime", false));
            strat.Init(null);
            CommandLookup.Add("InsertTasksCommand", insert);
            StrategyLookup.Add("InsertTasksStrat", strat);
        }
        /// <summary>
        /// Stores one scheduled task through the merge strategy, in the same way as users and event
        /// logs. It then adds a timeline row for each of the three task times that was given.
        /// </summary>
        public long InsertTask(ItemSummary summary, String accountlogontype = null, String accountname = null, String accountrunlevel = null, String applicationname = null, String comment = null, String creator = null, String flags = null, String md5sum = null, String sha1sum = null, String sha256sum = null, 
          String name = null, String parameters = null, String priority = null, String status = null, String virtualpath = null, String workingdirectory = null, DateTime? mostrecentruntime = null, 
            DateTime? creationdate = null, DateTime? nextruntime = null, TimeSpan? maxruntime = null, long? exitcode = null, byte[] workitemdata = null, bool? signatureexists = null, bool? signatureverified = null, 
            String signaturedescription = null, String certificateissuer = null, String certificatesubject = null)
        {
            CurrentTasksID = CurrentTasksID + 1;
            long summaryid = 0;
            InsertTasksCommand.Parameters["@accountlogontype"].Value = accountlogontype;
            InsertTasksCommand.Parameters["@accountname"].Value = accountname;
            InsertTasksCommand.Parameters["@accountrunlevel"].Value = accountrunlevel;
            InsertTasksCommand.Parameters["@applicationname"].Value = applicationname;
            InsertTasksCommand.Parameters["@taskcomment"].Value = comment;
            InsertTasksCommand.Parameters["@creator"].Value = creator;
            InsertTasksCommand.Parameters["@flags"].Value = flags;
            InsertTasksCommand.Parameters["@md5"].Value = md5sum;
            InsertTasksCommand.Parameters["@sha1"].Value = sha1sum;
            InsertTasksCommand.Parameters["@sha256"].Value = sha256sum;
            // The whitelist flag is always written as false here, whatever hashes are passed in.
            InsertTasksCommand.Parameters["@ismd5inwhitelist"].Value = false;
            InsertTasksCommand.Parameters["@name"].Value = name;
            InsertTasksCommand.Parameters["@taskparameters"].Value = parameters;
            InsertTasksCommand.Parameters["@taskpriority"].Value = priority;
            InsertTasksCommand.Parameters["@taskstatus"].Value = status;
            InsertTasksCommand.Parameters["@virtualpath"].Value = virtualpath;
            InsertTasksCommand.Parameters["@workingdirectory"].Value = workingdirectory;
            InsertTasksCommand.Parameters["@mostrecentruntime"].Value = mostrecentruntime;
            InsertTasksCommand.Parameters["@creationdate"].Value = creationdate;
            InsertTasksCommand.Parameters["@nextruntime"].Value = nextruntime;
            InsertTasksCommand.Parameters["@maxruntime"].Value = maxruntime;
            InsertTasksCommand.Parameters["@exitcode"].Value = exitcode;
            InsertTasksCommand.Parameters["@workitemdata"].Value = workitemdata;
            InsertTasksCommand.Parameters["@signatureexists"].Value = signatureexists;
            InsertTasksCommand.Parameters["@signatureverified"].Value = signatureverified;
            InsertTasksCommand.Parameters["@signaturedescription"].Value = signaturedescription;
            InsertTasksCommand.Parameters["@certificateissuer"].Value = certificateissuer;
            InsertTasksCommand.Parameters["@certificatesubject"].Value = certificatesubject;
            InsertTasksCommand.Parameters["@itemsummaryid"].Value = summaryid;
            // The strategy's result becomes the task counter and the return value, and summaryid
            // receives the summary used for the timeline rows below.
            CurrentTasksID = StrategyLookup["InsertTasksStrat"].InsertWithBloomFilter(CurrentTasksID, InsertTasksCommand, this.InsertItemSummary,
                summary, out summaryid, this);
            // The three task times each get their own labeled timeline row, all linked to the same
            // summary ID.
            if (mostrecentruntime != null)
            {
                InsertTimelineItem(mostrecentruntime, "Task/MostRecentRunTime", summaryid);
            }
            if (creationdate != null)
            {
                InsertTimelineItem(creationdate, "Task/CreationDate", summaryid);
            }
            if (nextruntime != null)
            {
                InsertTimelineItem(nextruntime, "Task/NextRunTime", summaryid);
            }
            return CurrentTasksID;
        }
        #endregion
        #region Task Triggers
        /// <summary>
        /// Builds the task trigger insert command on first access and caches it under
        /// "InsertTaskTriggersCommand".
        /// </summary>
        private SQLiteCommand InsertTaskTriggersCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertTaskTriggersCommand")) { InitializeInsertTaskTriggerCommand(); }
                return CommandLookup["InsertTaskTriggersCommand"];
            }
        }
        /// <summary>
        /// Prepares the TaskTriggers insert with no merge rules. The strategy is stored, but
        /// InsertTaskTrigger executes the command directly.
        /// </summary>
        private void InitializeInsertTaskTriggerCommand()
        {
            if (Connection == null) { return; }
            SQLiteCommand insert = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "TaskTriggers";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            String insertTextfields = " ID, TaskBegin, TaskEnd, TaskEnabled, Frequency, MaxRunTime, SessionChangeType, Subscription, Username, ValueQueries, TaskDelay, TaskID ";
            insert.CommandText = strat.MakeInsertCommandText(insertTextfields);
            strat.addParams(insert);
            strat.Init(null);
            CommandLookup.Add("InsertTaskTriggersCommand", insert);
            StrategyLookup.Add("InsertTaskTriggersStrat", strat);
        }
        /// <summary>
        /// Writes one trigger row directly with the next trigger counter value as its ID. The row
        /// is linked to its task through taskid, and begin and end times are added to the timeline.
        /// </summary>
        public long InsertTaskTrigger(DateTime? begin=null, DateTime? end=null, bool? enabled = null, String frequency = null, TimeSpan? maxruntime = null, String sessionchangetype = null, String subscription = null, String username = null, 
            String valuequeries = null, TimeSpan? delay = null, long? taskid = null)
        {
            long id = CurrentTaskTriggersID = CurrentTaskTriggersID + 1;
            // Triggers get no summary of their own. The timeline rows use whatever value
            // CurrentItemSummaryID holds at call time, so the insert that ran just before this one
            // decides which summary they are attached to.
            long summaryid = CurrentItemSummaryID;
            InsertTaskTriggersCommand.Parameters["@id"].Value = id ;
            InsertTaskTriggersCommand.Parameters["@taskbegin"].Value = begin;
            InsertTaskTriggersCommand.Parameters["@taskend"].Value = end;
            InsertTaskTriggersCommand.Parameters["@taskenabled"].Value = enabled;
            InsertTaskTriggersCommand.Parameters["@frequency"].Value = frequency;
            InsertTaskTriggersCommand.Parameters["@maxruntime"].Value = maxruntime;
            InsertTaskTriggersCommand.Parameters["@sessionchangetype"].Value = sessionchangetype;
            InsertTaskTriggersCommand.Parameters["@subscription"].Value = subscription;
            InsertTaskTriggersCommand.Parameters["@username"].Value = username;
            InsertTaskTriggersCommand.Parameters["@valuequeries"].Value = valuequeries;
            InsertTaskTriggersCommand.Parameters["@taskdelay"].Value = delay;
            // taskid may be null. The trigger is then stored without a task link, but its timeline
            // rows still use the current summary ID.
            InsertTaskTriggersCommand.Parameters["@taskid"].Value = taskid;
            InsertTaskTriggersCommand.ExecuteNonQuery();
            // Begin and end are recorded separately, so a trigger with both gets two timeline rows
            // under one summary ID.
            if (begin != null)
            {
                InsertTimelineItem(begin, "Task/Trigger/Begin", summaryid);
            }
            if (end != null)
            {
                InsertTimelineItem(end, "Task/Trigger/End", summaryid);
            }
            return id;
        }
        #endregion
        #region Task Actions
        /// <summary>
        /// Builds the task action insert command on first access and caches it under
        /// "InsertTaskActionsCommand".
        /// </summary>
        private SQLiteCommand InsertTaskActionsCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertTaskActionsCommand")) { InitializeInsertTaskActionCommand(); }
                return CommandLookup["InsertTaskActionsCommand"];
            }
        }
        /// <summary>
        /// Prepares the TaskActions insert and stores a strategy without merge rules. As with the
        /// other initializers, nothing is cached when there is no Connection.
        /// </summary>
        private void InitializeInsertTaskActionCommand()
        {
            if (Connection == null) { return; }
            SQLiteCommand insert = Connection.CreateCommand();
            sqlMergeStrat strat = new sqlMergeStrat();
            strat.TargetTable = "TaskActions";
            strat.MergeComparisons = new List<EqualityMergeRule>();
            // Any code that binds this command must use these column names in lower case with an
            // "@" prefix, including taskid to link an action to its task.
            String insertTextfields = " ID, ActionType, COMClassID, COMData, EmailAttachments, EmailBCC, EmailBody, EmailCC, EmailFrom, EmailReplyTo, EmailServer, EmailSubject, EmailTo, ExecArguments, MD5, SHA1, SHA256, IsMD5InWhitelist, ExecProgramPath, ExecWorkingDirectory, ShowMessageBody, ShowMessageTitle, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, TaskID";
            insert.CommandText = strat.MakeInsertCommandText(insertTextfields);
            strat.addParams(insert);
            strat.Init(null);
            CommandLookup.Add("InsertTaskActionsCommand", insert);
            StrategyLookup.Add("InsertTaskActionsStrat", strat);
        }
        #endregion
        #endregion
    }
}
