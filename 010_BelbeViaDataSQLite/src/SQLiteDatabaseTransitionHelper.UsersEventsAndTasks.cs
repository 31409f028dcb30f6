/*
 * Migrates users, event logs and scheduled tasks from an older SQLite schema into new tables whose
 * rows each link to a shared ItemSummaries row. Each public method follows the same order: create
 * the new table, add one summary per source item joined with its untimelined tags, copy the items
 * with the ID of their summary, move their time relations into TimelineItems, then drop the old
 * table. Events and tasks then copy their child tables as well. All work goes through
 * this.Database.ExecuteNonQuery, and the methods expect ItemSummaries, TimelineItems, TagRelations
 * and TimeRelations to exist already.
 */
using System;
using System.Xml.Xsl;
using BelbeVia.Core;

namespace BelbeVia.Data.SQLite
{
	public partial class SQLiteDatabaseTransitionHelper
	{
		/// <summary>
		/// The steps must run in this order, because each insert reads rows that the one before it
		/// wrote, and the source table is dropped only at the end.
		/// </summary>
		public void TransitionUsers()
		{
			// ItemSummaryID is nullable and set to NULL when its summary is deleted, so a user row
			// outlives its summary.
			this.Database.ExecuteNonQuery( @"CREATE TABLE Users
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						Description TEXT NULL, 
						Disabled BOOLEAN NULL, 
						FullName TEXT NULL, 
						GroupNames TEXT NULL, 
						HomeDirectory TEXT NULL, 
						LastLogin TIMESTAMP NULL, 
						LockedOut BOOLEAN NULL, 
						PasswordRequired BOOLEAN NULL, 
						ScriptPath TEXT  NULL, 
						SID TEXT NULL, 
						SIDType TEXT NULL, 
						Username TEXT NULL, 
						UserPasswordAge TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);" );

			// This writes one summary row per user and per matching tag. The LEFT OUTER JOIN keeps
			// untagged users with NULL Tag and Comment, while a user with two tags whose
			// TimelineId is NULL gets two summaries. Tags tied to a timeline entry are left out.
			// Summary1 to Summary5 and UniqueUsername hold the username, groups, disabled,
			// password-required and locked-out flags, and the full name.
			this.Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5, UniqueUsername)
					SELECT 
					user.ID, @auditType, user.RowId, tag.Tag, tag.Comment, user.Username, user.GroupNames, user.Disabled, user.PasswordRequired, user.LockedOut, user.FullName 
					FROM UserAccounts user
					LEFT OUTER JOIN TagRelations tag ON user.ID = tag.UserId
					AND tag.TimelineId IS NULL;",
				new QueryParameter( "@auditType", AuditType.Users.ToString() ) );

			// This runs after the summaries exist, since it reads their IDs. The AuditType filter
			// stops the join from matching summaries of other item kinds that share the same
			// ItemID. Because the filter sits in WHERE, only users with such a summary are copied.
			// GROUP BY with MIN(sum.ID) gives one row per user: a user with summaries 7 and 9
			// links to 7.
			this.Database.ExecuteNonQuery( @"INSERT INTO Users
					(ID, Description, Disabled, FullName, GroupNames, HomeDirectory, LastLogin, LockedOut, PasswordRequired, ScriptPath, SID, SIDType, Username, UserPasswordAge, ItemSummaryID)
					SELECT
					user.ID, user.Description, user.Disabled, user.FullName, user.GroupNames, user.HomeDirectory, user.LastLogin, user.LockedOut, user.PasswordRequired, user.ScriptPath, user.SID, user.SIDType, user.Username, user.UserPasswordAge, MIN(sum.ID)
					FROM UserAccounts user 
					LEFT OUTER JOIN ItemSummaries sum ON user.ID = sum.ItemID
					WHERE sum.AuditType = @auditType
					GROUP BY user.ID;",
				new QueryParameter( "@auditType", AuditType.Users.ToString() ) );

			// Each TimeRelations row of a user becomes one TimelineItems row per matching Users
			// summary, so with the two summaries above, one time relation produces two timeline
			// items. RelatedColumn becomes the event type and RelatedValue the timestamp.
			this.Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.UserId = sum.ItemID 
					WHERE sum.AuditType = @auditType;",
				new QueryParameter( "@auditType", AuditType.Users.ToString() ) );

			// UserAccounts is dropped last because all three inserts above read from it.
			this.Database.ExecuteNonQuery( "DROP TABLE UserAccounts;" );
		}

		/// <summary>
		/// Event logs follow the users pattern, then move EventLogStrings into the new
		/// EventLogMessages table.
		/// </summary>
		public void TransitionEvents()
		{
			this.Database.ExecuteNonQuery( @"CREATE TABLE EventLogs
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Blob BLOB NULL,
						Category TEXT NULL,
						CategoryNumber INTEGER NULL,
						CorrelationActivityID TEXT NULL,
						CorrelationRelatedActivityID TEXT NULL,
						EID INTEGER NULL,
						ExecutionPID INTEGER NULL,
						ExecutionThreadID TEXT NULL,
						GenTime TIMESTAMP NULL,
						EventLogIndex INTEGER NULL,
						SystemLog TEXT NULL,
						Machine TEXT NULL,
						Message TEXT NULL,
						Reserved INTEGER NULL,
						EventLogSource TEXT NULL,
						EventLogType TEXT NULL,
						Username TEXT NULL,
						WriteTime TIMESTAMP NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);" );

			// This uses the same tag join as for users, keyed on EventsId. The message, type, log,
			// source, user and process ID become the summary fields.
			this.Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, UniqueUsername, UniquePID1)
					SELECT 
					log.ID, @auditType, log.RowId, tag.Tag, tag.Comment, log.Message, log.Type, log.Log, log.Source, log.User, log.ExecutionProcessId 
					FROM EventLogItems log
					LEFT OUTER JOIN TagRelations tag ON log.ID = tag.EventsId 
					AND tag.TimelineId IS NULL;",
				new QueryParameter( "@auditType", AuditType.EventLogs.ToString() ) );

			// GROUP BY log.ID leaves one row per event log. Here sum.ID is a bare column, so
			// SQLite takes it from one of the event's EventLogs summaries in the group. Events
			// without such a summary fail the WHERE and are not copied.
			this.Database.ExecuteNonQuery( @"INSERT INTO EventLogs( ID, Blob, Category, CategoryNumber, CorrelationActivityID, CorrelationRelatedActivityID, EID, ExecutionPID, ExecutionThreadID, GenTime, EventLogIndex, SystemLog, Machine, Message, Reserved, EventLogSource, EventLogType, Username, WriteTime, ItemSummaryID)
					SELECT 
					DISTINCT(log.ID), log.Blob, log.Category, log.CategoryNum, log.CorrelationActivityID, log.CorrelationRelatedActivityID, log.EID, log.ExecutionProcessId, log.ExecutionThreadId, log.GenTime, log.EventLogIndex, log.Log, log.Machine, log.Message, log.Reserved, log.Source, log.Type, log.User, log.WriteTime, sum.ID
					FROM EventLogItems log
					LEFT OUTER JOIN ItemSummaries sum ON log.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY log.ID;",
				new QueryParameter( "@auditType", AuditType.EventLogs.ToString() ) );

			// Time relations join through EventsId and are limited to EventLogs summaries.
			this.Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.EventsId = sum.ItemID 
					WHERE sum.AuditType = @auditType;",
				new QueryParameter( "@auditType", AuditType.EventLogs.ToString() ) );

			// EventLogItems is dropped only after the summary, copy and timeline steps have read
			// from it.
			this.Database.ExecuteNonQuery( "DROP TABLE EventLogItems;" );


			// This table is created after EventLogs because its EventLogID references that table.
			this.Database.ExecuteNonQuery( @"CREATE TABLE EventLogMessages
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Message TEXT NOT NULL,	
						EventLogID INTEGER NULL,
						FOREIGN KEY(EventLogID) REFERENCES EventLogs(ID) ON DELETE SET NULL	
					);" );

			// Each string row is copied with its own ID, and its EventLogMessageId becomes the
			// owning event log ID.
			this.Database.ExecuteNonQuery( @"INSERT INTO EventLogMessages 
					(ID, Message, EventLogID)
					SELECT DISTINCT(msg.ID), msg.StringValue, msg.EventLogMessageId
					FROM EventLogStrings msg;" );
		}

		/// <summary>
		/// Tasks follow the same pattern, then rebuild triggers and actions. The actions step reads
		/// the new Tasks table, so the order of these blocks matters.
		/// </summary>
		public void TransitionTasks()
		{
			this.Database.ExecuteNonQuery( @"CREATE TABLE Tasks
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						AccountLogonType TEXT NULL,
						AccountName TEXT NULL,
						AccountRunLevel TEXT NULL,           
						ApplicationName TEXT NULL,
						TaskComment TEXT NULL,          
						Creator TEXT NULL,
						Flags TEXT NULL,
						MD5 TEXT NULL,
						SHA1 TEXT NULL,
						SHA256 TEXT NULL,
						IsMD5InWhitelist BOOLEAN NULL,
						Name TEXT NULL,              
						TaskParameters TEXT NULL,
						TaskPriority TEXT NULL,
						TaskStatus TEXT NULL,
						VirtualPath TEXT NULL,
						WorkingDirectory TEXT NULL,   
						MostRecentRunTime TIMESTAMP NULL,
						CreationDate TIMESTAMP NULL,
						NextRunTime TIMESTAMP NULL,
						MaxRunTime TEXT NULL,
						ExitCode INTEGER NULL,  
						WorkItemData BLOB NULL,	
						SignatureExists BOOLEAN NULL,
						SignatureVerified BOOLEAN NULL,
						SignatureDescription TEXT NULL,
						CertificateIssuer TEXT NULL,
						CertificateSubject TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL	
					);" );

			// Task summaries hold the name, status, MD5 and creator, and no UniqueUsername is set.
			this.Database.ExecuteNonQuery( @"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4)
					SELECT 
					task.ID, @auditType, task.RowId, tag.Tag, tag.Comment, task.Name, task.Status, task.Md5Sum, task.Creator
					FROM TaskItems task
					LEFT OUTER JOIN TagRelations tag ON task.ID = tag.TaskId 
					AND tag.TimelineId IS NULL;",
				new QueryParameter( "@auditType", AuditType.Tasks.ToString() ) );

			// Each task is copied once with the ID of one of its Tasks summaries. Tasks without
			// one are not copied, because the WHERE on sum.AuditType rejects the NULLs the outer
			// join gives them.
			this.Database.ExecuteNonQuery( @"INSERT INTO Tasks( ID, AccountLogonType, AccountName, AccountRunLevel, ApplicationName, TaskComment, Creator, Flags, MD5, SHA1, SHA256, IsMD5InWhitelist, Name, TaskParameters, TaskPriority, TaskStatus, VirtualPath, WorkingDirectory, MostRecentRunTime, CreationDate, NextRunTime, MaxRunTime, ExitCode, WorkItemData, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, ItemSummaryID )
					SELECT 
					DISTINCT(task.ID), task.AccountLogonType, task.AccountName, task.AccountRunLevel, task.ApplicationName, task.Comment, task.Creator, task.Flags, task.Md5Sum, task.Sha1Sum, task.Sha256Sum, task.IsMD5InWhitelist, task.Name, task.Parameters, task.Priority, task.Status, task.VirtualPath, task.WorkingDirectory, task.MostRecentRunTime, task.CreationDate, task.NextRunTime, task.MaxRunTime, task.ExitCode, task.WorkItemData, task.SignatureExists, task.SignatureVerified, task.SignatureDescription, task.CertificateIssuer, task.CertificateSubject, sum.ID 
					FROM TaskItems task
					LEFT OUTER JOIN ItemSummaries sum ON task.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY task.ID;",
				new QueryParameter( "@auditType", AuditType.Tasks.ToString() ) );

			// Time relations join through TaskId and are limited to Tasks summaries.
			this.Database.ExecuteNonQuery( @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.TaskId = sum.ItemID 
					WHERE sum.AuditType = @auditType;",
				new QueryParameter( "@auditType", AuditType.Tasks.ToString() ) );

			this.Database.ExecuteNonQuery( "DROP TABLE TaskItems;" );

			// Triggers are moved after the Tasks table exists, because TaskID references it.
			this.Database.ExecuteNonQuery( @"CREATE TABLE TaskTriggers
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						TaskBegin TIMESTAMP NULL,
						TaskEnd TIMESTAMP NULL,                      
						TaskEnabled BOOLEAN NULL,
						Frequency TEXT NULL,
						MaxRunTime TEXT NULL,
						SessionChangeType TEXT NULL,
						Subscription TEXT NULL,
						Username TEXT NULL,
						ValueQueries TEXT NULL,
						TaskDelay TEXT NULL,
						TaskID INTEGER NULL,
						FOREIGN KEY(TaskID) REFERENCES Tasks(ID) ON DELETE SET NULL	
					);" );

			// The old trigger IDs and TaskID values are kept, and Begin, End, Enabled and Delay
			// are renamed with a Task prefix.
			this.Database.ExecuteNonQuery( @"INSERT INTO TaskTriggers
					( ID, TaskBegin, TaskEnd, TaskEnabled, Frequency, MaxRunTime, SessionChangeType, Subscription, Username, ValueQueries, TaskDelay, TaskID)
					SELECT 
					DISTINCT(trigger.ID), trigger.Begin, trigger.End, trigger.Enabled, trigger.Frequency, trigger.MaxRunTime, trigger.SessionChangeType, trigger.Subscription, trigger.Username, trigger.ValueQueries, trigger.Delay, trigger.TaskID
					FROM Triggers trigger;" );

			this.Database.ExecuteNonQuery( "DROP TABLE Triggers;" );

			// A temporary name is needed because the source table is also called TaskActions. The
			// new layout adds signature and certificate columns.
			this.Database.ExecuteNonQuery( @"CREATE TABLE TaskActions_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						ActionType TEXT NULL,
						COMClassID TEXT NULL,
						COMData TEXT NULL,
						EmailAttachments TEXT NULL,
						EmailBCC TEXT NULL,
						EmailBody TEXT NULL,
						EmailCC TEXT NULL,
						EmailFrom TEXT NULL,
						EmailReplyTo TEXT NULL,
						EmailServer TEXT NULL,
						EmailSubject TEXT NULL,
						EmailTo TEXT NULL,
						ExecArguments TEXT NULL,
						MD5 TEXT NULL,
						SHA1 TEXT NULL,
						SHA256 TEXT NULL,
						IsMD5InWhitelist BOOLEAN NULL,
						ExecProgramPath TEXT NULL,
						ExecWorkingDirectory TEXT NULL,
						ShowMessageBody TEXT NULL,
						ShowMessageTitle TEXT NULL,	
						SignatureExists BOOLEAN NULL,
						SignatureVerified BOOLEAN NULL,
						SignatureDescription TEXT NULL,
						CertificateIssuer TEXT NULL,
						CertificateSubject TEXT NULL,
						TaskID INTEGER NULL,
						FOREIGN KEY(TaskID) REFERENCES Tasks(ID) ON DELETE SET NULL	
					);" );

			// This must run after Tasks is filled, because the signature and certificate fields
			// come from the action's task. An action whose TaskID matches no copied task gets NULL
			// in those five columns.
			this.Database.ExecuteNonQuery( @"INSERT INTO TaskActions_Temp
					( ID, ActionType, COMClassID, COMData, EmailAttachments, EmailBCC, EmailBody, EmailCC, EmailFrom, EmailReplyTo, EmailServer, EmailSubject, EmailTo, ExecArguments, MD5, SHA1, SHA256, IsMD5InWhitelist, ExecProgramPath, ExecWorkingDirectory, ShowMessageBody, ShowMessageTitle, SignatureExists, SignatureVerified, SignatureDescription, CertificateIssuer, CertificateSubject, TaskID)
					SELECT 
					DISTINCT(action.ID), action.ActionType, action.COMClassID, action.COMData, action.EmailAttachments, action.EmailBCC, action.EmailBody, action.EmailCC, action.EmailFrom, action.EmailReplyTo, action.EmailServer, action.EmailSubject, action.EmailTo, action.ExecArguments, action.ExecProgramMD5sum, action.ExecProgramSha1sum, action.ExecProgramSha256sum, action.IsMD5InWhitelist, action.ExecProgramPath, action.ExecWorkingDirectory, action.ShowMessageBody, action.ShowMessageTitle, task.SignatureExists, task.SignatureVerified, task.SignatureDescription, task.CertificateIssuer, task.CertificateSubject, action.TaskID
					FROM TaskActions action
					LEFT OUTER JOIN Tasks task ON action.TaskID = task.ID;" );

			// The old table is dropped before the rename so the name TaskActions is free.
			this.Database.ExecuteNonQuery( "DROP TABLE TaskActions;" );
			// SQLite matches table names regardless of case, so TaskActions_TEMP names the table
			// created as TaskActions_Temp.
			this.Database.ExecuteNonQuery( "ALTER TABLE TaskActions_TEMP RENAME TO TaskActions;" );
		}
	}
}
