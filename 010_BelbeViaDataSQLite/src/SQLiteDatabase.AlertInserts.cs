/*
 * Writes one alert and its related rows into SQLite through parameterized commands that are built
 * on first use and cached by name in CommandLookup. InsertAlertItem is the entry point. It stores
 * the main row, then sends XPL alerts to the detection tables and every other type to the
 * indicator tables, then stores the alert's condition and threats. Most row ids come from
 * per-table counters on the class that each insert pre-increments. The exceptions are a
 * caller-supplied alert id, a condition's own Id, and a threat's Id. Conditions and threats are
 * checked against in-memory lists of ids already written, so repeated alerts share those rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;

using BelbeVia.Data;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabase : IDatabaseInterface, INotifyPropertyChanging, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Returns the alert id that every child row is keyed with. The default id of -1 allocates
        /// the next value from CurrentAlertItemID; any other value, including 0, is used as given.
        /// agentEventID and summaryId are stored only for XPL alerts and are ignored for other
        /// types.
        /// </summary>
        public long InsertAlertItem(Alert alert, long id = -1, long agentEventID = 0, long summaryId = 0)
        {
            // Pre-increment leaves the counter holding the last id handed out: with
            // CurrentAlertItemID at 41, this alert gets 42 and the counter ends at 42.
            if (id == -1)
            { 
                id = ++CurrentAlertItemID; 
            }
           
                // The command object is cached and shared across calls, so each parameter is
                // overwritten here on every call. A parameter added to the statement must also be
                // set here, or it keeps the previous alert's value.
                InsertAlertItemCommand.Parameters["@id"].Value = id;
                InsertAlertItemCommand.Parameters["@rawid"].Value = alert.RawId;
                InsertAlertItemCommand.Parameters["@agentid"].Value = alert.AgentId;
                InsertAlertItemCommand.Parameters["@conditionid"].Value = alert.ConditionId;
                InsertAlertItemCommand.Parameters["@threatid"].Value = alert.ThreatId;
                InsertAlertItemCommand.Parameters["@marker"].Value = alert.Marker;
                InsertAlertItemCommand.Parameters["@matchhash"].Value = alert.MatchHash;
                InsertAlertItemCommand.Parameters["@eventat"].Value = alert.EventAt;
                InsertAlertItemCommand.Parameters["@matchedat"].Value = alert.MatchedAt;
                InsertAlertItemCommand.Parameters["@reportedat"].Value = alert.ReportedAt;
                InsertAlertItemCommand.Parameters["@deleted"].Value = alert.Deleted;
                // The enum is stored as its member name, not its numeric value, so renaming an
                // AlertType member changes the text written to the table.
                InsertAlertItemCommand.Parameters["@type"].Value = alert.Type.ToString();
                // The main row is written before the type-specific row, condition and threats, and
                // all of them reuse the same id to point back to it.
                InsertAlertItemCommand.ExecuteNonQuery();

                // Only XPL takes the detection path, and only that path uses agentEventID and
                // summaryId. Every other type, including any added later, is stored as an
                // indicator alert.
                switch (alert.Type)
                {
                    case AlertType.XPL:
                        InsertExdAlertItem(id, alert, agentEventID, summaryId);
                        break;
                    default:
                        InsertIocAlertItem(id, alert);
                        break;
                }

                // A null Condition writes neither a condition row nor an alert-condition relation
                // row for this alert.
                if (alert.Condition != null)
                {
                    InsertAlertConditionItem(alert.Condition, id);
                }

                // These calls write Threats rows only, with no row linking a threat to this alert.
                // InsertThreatItem skips any threat Id already written by an earlier call.
                if (alert.Threats != null && alert.Threats.Count > 0)
                {
                    foreach (AlertThreat threat in alert.Threats)
                    {
                        InsertThreatItem(threat);
                    }
                }

                // The id returned is the supplied or newly allocated one, even when no child rows
                // were written.
                return id;
         }

        /// <summary>
        /// Built on the first read and then reused from CommandLookup on every later call; each
        /// command getter in the class follows this pattern.
        /// </summary>
        private SQLiteCommand InsertIocAlertItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertIocAlertItemCommand"))
                {
                    InitializeInsertIocAlertItemCommand();
                }
                return CommandLookup["InsertIocAlertItemCommand"];
            }
        }

        /// <summary>
        /// Creates the statement with named parameters and no values; the insert method fills in
        /// the values before each run.
        /// </summary>
        private void InitializeInsertIocAlertItemCommand()
        {
            // With no Connection, nothing is created or added to CommandLookup under this key.
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = @"INSERT INTO IOCAlerts( ID, AlertEventType, IndicatorId, MatchTimestamp, ConditionId, EventId, IsEventAvailable) VALUES ( @id, @eventtype, @indicatorid, @matchtimestamp, @conditionid, @eventid, @iseventavailable);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@eventtype"));
            command.Parameters.Add(new SQLiteParameter("@indicatorid"));
            command.Parameters.Add(new SQLiteParameter("@matchtimestamp"));
            command.Parameters.Add(new SQLiteParameter("@conditionid"));
            command.Parameters.Add(new SQLiteParameter("@eventid"));
            command.Parameters.Add(new SQLiteParameter("@iseventavailable"));

            CommandLookup.Add("InsertIocAlertItemCommand", command);
        }

        /// <summary>
        /// Writes the IOCAlerts row from entries in alert.Keys, then one IOCData row for each entry
        /// in alert.Values. Missing keys are stored as empty strings, except match_timestamp, which
        /// is passed as null. The id passed in must be the one already used for the main alert row.
        /// </summary>
        private long InsertIocAlertItem(long id, Alert alert)
        {
          
                // The starting value is only a placeholder: each TryGetValue overwrites it, and
                // each read is guarded by that call's result.
                string value = "";
                InsertIocAlertItemCommand.Parameters["@id"].Value = id;
                // event_type and indicator_id are copied as text; a missing entry is stored as an
                // empty string.
                InsertIocAlertItemCommand.Parameters["@eventtype"].Value = alert.Keys.TryGetValue("event_type", out value) ? value : "";
                InsertIocAlertItemCommand.Parameters["@indicatorid"].Value = alert.Keys.TryGetValue("indicator_id", out value) ? value : "";
                DateTime? dtValue = null;
                // Only a present key is parsed. DateTime.Parse reads the text with the current
                // culture and throws FormatException when it cannot parse it, which stops this
                // insert after the main alert row has already been written.
                if (alert.Keys.TryGetValue("match_timestamp", out value))
                {
                    dtValue = DateTime.Parse(value);
                }
                InsertIocAlertItemCommand.Parameters["@matchtimestamp"].Value = dtValue;
                InsertIocAlertItemCommand.Parameters["@conditionid"].Value = alert.Keys.TryGetValue("condition_id", out value) ? value : "";
                // event_id is held in srcID because it is both stored in the row and used for the
                // lookup below.
                string srcID = alert.Keys.TryGetValue("event_id", out value) ? value : String.Empty;
                InsertIocAlertItemCommand.Parameters["@eventid"].Value = srcID;
                bool isEventAvailable = false;
                // An absent or empty event_id skips the lookup, so the flag stays false.
                if(!string.IsNullOrEmpty(srcID))
                {
                    // Counts ItemSummaries rows whose RowGUID equals the event id. Single quotes
                    // are doubled so the text stays one SQL literal; for example, an id a'b is
                    // sent as 'a''b'. Summaries inserted after this alert are not counted, so they
                    // must be written first for the flag to be true.
                    long count = (long)ExecuteScalar("SELECT COUNT(*) FROM ItemSummaries WHERE RowGUID = '" + srcID.Replace("'", "''") + "'");
                    if(count > 0)
                    {
                        isEventAvailable = true;
                        // The Alert object is changed only when a match is found; otherwise its
                        // IsEventAvailable is left as it was.
                        alert.IsEventAvailable = true;
                    }
                }
                // Records only whether the lookup above found a match at the moment of this
                // insert.
                InsertIocAlertItemCommand.Parameters["@iseventavailable"].Value = isEventAvailable;
                InsertIocAlertItemCommand.ExecuteNonQuery();

                // Each Values entry becomes its own IOCData row keyed to this alert id; a null
                // Values writes no data rows.
                if(alert.Values != null)
                {
                    foreach (KeyValuePair<String, String> data in alert.Values)
                    {
                        InsertIocDataItem(id, data);
                    }
                }
                
                return id;
        } 

        /// <summary>
        /// Shared by every IOCData insert across all alerts, and built once like the other cached
        /// commands.
        /// </summary>
        private SQLiteCommand InsertIocDataItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertIocDataItemCommand"))
                {
                    InitializeInsertIocDataItemCommand();
                }
                return CommandLookup["InsertIocDataItemCommand"];
            }
        }

        private void InitializeInsertIocDataItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = @"INSERT INTO IOCData( ID, AlertId, DataKey, DataValue) VALUES ( @id, @alertid, @datakey, @datavalue);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@alertid"));
            command.Parameters.Add(new SQLiteParameter("@datakey"));
            command.Parameters.Add(new SQLiteParameter("@datavalue"));

            CommandLookup.Add("InsertIocDataItemCommand", command);
        }

        /// <summary>
        /// Returns the new row id as text; InsertIocAlertItem does not use the returned value.
        /// </summary>
        private string InsertIocDataItem(long alertId, KeyValuePair<String, String> data)
        {
            
                // IOCData ids come from their own counter, separate from the alert id. For
                // example, two entries on alert 42 with the counter at 10 get ids 11 and 12, both
                // with AlertId 42.
                long newId = ++CurrentIocDataItemID;
                InsertIocDataItemCommand.Parameters["@id"].Value = newId;
                InsertIocDataItemCommand.Parameters["@alertid"].Value = alertId;
                InsertIocDataItemCommand.Parameters["@datakey"].Value = data.Key;
                InsertIocDataItemCommand.Parameters["@datavalue"].Value = data.Value;
                InsertIocDataItemCommand.ExecuteNonQuery();

                return newId.ToString();
          }

        private SQLiteCommand InsertExdAlertItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertExdAlertItemCommand"))
                {
                    InitializeInsertExdAlertItemCommand();
                }
                return CommandLookup["InsertExdAlertItemCommand"];
            }
        }

        private void InitializeInsertExdAlertItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            // The AgentEventID and ItemSummaryId columns receive the plain long values passed into
            // InsertAlertItem, with no lookup against other tables.
            command.CommandText = @"INSERT INTO EXDAlertAgentEvents( ID, EarliestDetectionTime, ParentProcessId, AgentEventID, ItemSummaryId) VALUES ( @id, @earliestdetectiontime, @parentprocessid, @agenteventid, @summaryid);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@earliestdetectiontime"));
            command.Parameters.Add(new SQLiteParameter("@parentprocessid"));
            command.Parameters.Add(new SQLiteParameter("@agenteventid"));
            command.Parameters.Add(new SQLiteParameter("@summaryid"));

            CommandLookup.Add("InsertExdAlertItemCommand", command);
        }

        /// <summary>
        /// Writes the EXDAlertAgentEvents row under the main alert id, then one EXDAnalysisDetails
        /// row for each analysis entry.
        /// </summary>
        private string InsertExdAlertItem(long id, Alert alert, long agentEventID, long summaryId)
        {
            
                InsertExdAlertItemCommand.Parameters["@id"].Value = id;
                InsertExdAlertItemCommand.Parameters["@earliestdetectiontime"].Value = alert.EarliestDetectionTime;
                InsertExdAlertItemCommand.Parameters["@parentprocessid"].Value = alert.ParentProcessId;
                // These come straight from InsertAlertItem's arguments, so their default of 0 is
                // stored when the caller passes none.
                InsertExdAlertItemCommand.Parameters["@agenteventid"].Value = agentEventID;
                InsertExdAlertItemCommand.Parameters["@summaryid"].Value = summaryId;
                InsertExdAlertItemCommand.ExecuteNonQuery();

                // A null Analysis list writes no detail rows; the event row above is still
                // written.
                if (alert.Analysis != null)
                {
                    foreach (AlertAnalysisDetails item in alert.Analysis)
                    {
                        InsertExdDetailsItem(item, id);
                    }
                }

                // Returns the alert's RawId rather than a generated id; InsertAlertItem ignores
                // this value.
                return alert.RawId;
        }

        private SQLiteCommand InsertExdAnalysisItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertExdAnalysisItemCommand"))
                {
                    InitializeInsertExdAnalysisItemCommand();
                }
                return CommandLookup["InsertExdAnalysisItemCommand"];
            }
        }

        private void InitializeInsertExdAnalysisItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = @"INSERT INTO EXDAnalysisDetails( ID, AlertId, DetailType, DetailTime, Json) VALUES ( @id, @alertid, @detailtype, @detailtime, @json);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@alertid"));
            command.Parameters.Add(new SQLiteParameter("@detailtype"));
            command.Parameters.Add(new SQLiteParameter("@detailtime"));
            command.Parameters.Add(new SQLiteParameter("@json"));

            CommandLookup.Add("InsertExdAnalysisItemCommand", command);
        }

        /// <summary>
        /// Each detail row gets a new id from CurrentExdAnalysisItemID and points back to the alert
        /// through AlertId; Details goes into the Json column as given.
        /// </summary>
        private void InsertExdDetailsItem(AlertAnalysisDetails analysis, long alertId)
        {
           
                long newId = ++CurrentExdAnalysisItemID;
                InsertExdAnalysisItemCommand.Parameters["@id"].Value = newId;
                InsertExdAnalysisItemCommand.Parameters["@alertid"].Value = alertId;
                InsertExdAnalysisItemCommand.Parameters["@detailtype"].Value = analysis.Type;
                InsertExdAnalysisItemCommand.Parameters["@detailtime"].Value = analysis.Time;
                InsertExdAnalysisItemCommand.Parameters["@json"].Value = analysis.Details;
                InsertExdAnalysisItemCommand.ExecuteNonQuery();
           
        }

        private SQLiteCommand InsertAlertConditionItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertAlertConditionItemCommand"))
                {
                    InitializeInsertAlertConditionItemCommand();
                }
                return CommandLookup["InsertAlertConditionItemCommand"];
            }
        }

        private void InitializeInsertAlertConditionItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            // The ID column receives the string id chosen in InsertAlertConditionItem, which is
            // either the condition's own Id or a counter value turned into text.
            command.CommandText = @"INSERT INTO AlertConditions( ID, UUID, HashVersion, Enabled, EventType, ConditionTimeStamp, UpdatedBy) VALUES ( @id, @uuid, @hashversion, @enabled, @eventtype, @conditiontimestamp, @updatedby);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@uuid"));
            command.Parameters.Add(new SQLiteParameter("@hashversion"));
            command.Parameters.Add(new SQLiteParameter("@enabled"));
            command.Parameters.Add(new SQLiteParameter("@eventtype"));
            command.Parameters.Add(new SQLiteParameter("@conditiontimestamp"));
            command.Parameters.Add(new SQLiteParameter("@updatedby"));

            CommandLookup.Add("InsertAlertConditionItemCommand", command);
        }

        /// <summary>
        /// Writes a condition with its tests and threat links only the first time its id is seen,
        /// but always writes the alert-condition relation row, so many alerts can share one
        /// condition row. The in-memory InsertedConditionIds list, not the table, decides whether a
        /// condition is new.
        /// </summary>
        private void InsertAlertConditionItem(AlertCondition condition, long alertId)
        {           
                String newId;
                // A null or empty Id gets a generated one: with CurrentConditionItemID at 7, the
                // id becomes "8". Because the counter advances on each such call, a generated id
                // differs on every call, so conditions without an Id are not shared between
                // alerts.
                if (String.IsNullOrEmpty(condition.Id))
                {
                    newId = (++CurrentConditionItemID).ToString();
                }
                else
                {
                    newId = condition.Id;
                }

                // FindIndex scans the list from the start, so each check takes longer as more
                // distinct conditions are written.
                int index = InsertedConditionIds.FindIndex(item => (item == newId));
                if (index == -1)
                {
                    // The condition row is written before its tests and threat links, which all
                    // refer to newId.
                    InsertAlertConditionItemCommand.Parameters["@id"].Value = newId;
                    InsertAlertConditionItemCommand.Parameters["@uuid"].Value = condition.Uuid;
                    InsertAlertConditionItemCommand.Parameters["@hashversion"].Value = condition.HashVersion;
                    InsertAlertConditionItemCommand.Parameters["@enabled"].Value = condition.Enabled;
                    InsertAlertConditionItemCommand.Parameters["@eventtype"].Value = condition.EventType;
                    InsertAlertConditionItemCommand.Parameters["@conditiontimestamp"].Value = condition.TimeStamp;
                    InsertAlertConditionItemCommand.Parameters["@updatedby"].Value = condition.UpdatedBy;
                    InsertAlertConditionItemCommand.ExecuteNonQuery();

                    // add the condition tests
                    if (condition.Tests != null && condition.Tests.Count > 0)
                    {
                        foreach (AlertTest test in condition.Tests)
                        {
                            InsertAlertTestItem(test, newId);
                        }
                    }

                   // Only link rows are written for the condition's threats. Threats rows are
                   // written separately, from alert.Threats in InsertAlertItem.
                   if (condition.Threats != null)
                    {
                        foreach (AlertThreat threat in condition.Threats)
                        {
                            InsertConditionThreatRelationItem(newId, threat.Id, threat.Type);
                        }
                    }
                    // The id is recorded only after all of the condition's rows have been written,
                    // so if any of those inserts throws, the id stays unrecorded.
                    InsertedConditionIds.Add(newId);
                }

                // add the relation 
                InsertAlertConditionRelationItem(newId, alertId);
        }

        private SQLiteCommand InsertConditionThreatRelationItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertConditionThreatRelationItemCommand"))
                {
                    InitializeInsertConditionThreatRelationItemCommand();
                }
                return CommandLookup["InsertConditionThreatRelationItemCommand"];
            }
        }

        private void InitializeInsertConditionThreatRelationItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            // This table has no ID column, so no counter is used. A row is just the pair of ids
            // plus the threat type.
            command.CommandText = @"INSERT INTO ConditionThreatRelations(ConditionId, ThreatId, Type) VALUES (@conditionid, @threatid, @threattype );";
            command.Parameters.Add(new SQLiteParameter("@conditionid"));
            command.Parameters.Add(new SQLiteParameter("@threatid"));
            command.Parameters.Add(new SQLiteParameter("@threattype"));

            CommandLookup.Add("InsertConditionThreatRelationItemCommand", command);
        }

        /// <summary>
        /// Makes no duplicate check of its own; it is reached only for a condition id not yet in
        /// InsertedConditionIds.
        /// </summary>
        private void InsertConditionThreatRelationItem(string conditionId, string threatId, string threatType)
        {
            InsertConditionThreatRelationItemCommand.Parameters["@conditionid"].Value = conditionId;
            InsertConditionThreatRelationItemCommand.Parameters["@threatid"].Value = threatId;
            InsertConditionThreatRelationItemCommand.Parameters["@threattype"].Value = threatType;
            InsertConditionThreatRelationItemCommand.ExecuteNonQuery();
        }

        private SQLiteCommand InsertAlertConditionRelationItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertAlertConditionRelationItemCommand"))
                {
                    InitializeInsertAlertConditionRelationItemCommand();
                }
                return CommandLookup["InsertAlertConditionRelationItemCommand"];
            }
        }

        private void InitializeInsertAlertConditionRelationItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            // Like the threat links, this relation row has no ID column; it pairs a string
            // condition id with a long alert id.
            command.CommandText = @"INSERT INTO AlertConditionRelations(ConditionId, AlertId) VALUES (@conditionid, @alertid);";
            command.Parameters.Add(new SQLiteParameter("@conditionid"));
            command.Parameters.Add(new SQLiteParameter("@alertid"));

            CommandLookup.Add("InsertAlertConditionRelationItemCommand", command);
        }

        /// <summary>
        /// Called for every alert that has a condition, including repeats of a condition already
        /// written, so each alert gets its own link row.
        /// </summary>
        private void InsertAlertConditionRelationItem(string conditionId, Int64 alertId)
        {
            InsertAlertConditionRelationItemCommand.Parameters["@conditionid"].Value = conditionId;
            InsertAlertConditionRelationItemCommand.Parameters["@alertid"].Value = alertId;
            InsertAlertConditionRelationItemCommand.ExecuteNonQuery();
        }

        private SQLiteCommand InsertAlertTestItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertAlertTestItemCommand"))
                {
                    InitializeInsertAlertTestItemCommand();
                }
                return CommandLookup["InsertAlertTestItemCommand"];
            }
        }
        
        private void InitializeInsertAlertTestItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = @"INSERT INTO AlertTests( ID, ConditionId, Token, Operator, ConditionType, Value) VALUES ( @id, @conditionid, @token, @operator, @conditiontype, @value);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@conditionid"));
            command.Parameters.Add(new SQLiteParameter("@token"));
            command.Parameters.Add(new SQLiteParameter("@operator"));
            command.Parameters.Add(new SQLiteParameter("@conditiontype"));
            command.Parameters.Add(new SQLiteParameter("@value"));

            CommandLookup.Add("InsertAlertTestItemCommand", command);
        }

        /// <summary>
        /// Test ids come from CurrentTestItemID. conditionId is the string chosen in
        /// InsertAlertConditionItem.
        /// </summary>
        private void InsertAlertTestItem(AlertTest test, String conditionId)
        {
            
                // Tests are not checked for duplicates: each call writes a new row. The caller
                // runs it only for a condition id seen for the first time.
                long newId = ++CurrentTestItemID;
                InsertAlertTestItemCommand.Parameters["@id"].Value = newId;
                InsertAlertTestItemCommand.Parameters["@conditionid"].Value = conditionId;
                InsertAlertTestItemCommand.Parameters["@token"].Value = test.Token;
                InsertAlertTestItemCommand.Parameters["@operator"].Value = test.Operator;
                InsertAlertTestItemCommand.Parameters["@conditiontype"].Value = test.Type;
                InsertAlertTestItemCommand.Parameters["@value"].Value = test.Value;
                InsertAlertTestItemCommand.ExecuteNonQuery();

        }

        /// <summary>
        /// Reused for every new threat; InsertThreatItem overwrites all of its parameters on each
        /// insert.
        /// </summary>
        private SQLiteCommand InsertThreatItemCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertThreatItemCommand"))
                {
                    InitializeInsertThreatItemCommand();
                }
                return CommandLookup["InsertThreatItemCommand"];
            }
        }

        /// <summary>
        /// The column list and the parameter list must stay in step: there are twenty-six of each,
        /// matched by name, and InsertThreatItem sets every one.
        /// </summary>
        private void InitializeInsertThreatItemCommand()
        {
            if (Connection == null)
            {
                return;
            }
            SQLiteCommand command = Connection.CreateCommand();
            command.CommandText = @"INSERT INTO Threats( ID, UriName, ExternalId, Name, DisplayName, ThreatType, SubType, ThreatSignature, RawSignature, IntelVersion, Meta, InputType, ActiveSince, UpdateTime, CreateText, CreateActor, PendingChanges, Revision, Category, UpdateActor, Description, OriginText, OriginActorId, Executed, Detected, Origin ) VALUES ( @id, @uriname, @externalid, @name, @displayname, @threattype, @subtype, @threatsignature, @rawsignature, @intelversion, @meta, @inputtype, @activesince, @updatetime, @createtext, @createactor, @pendingchanges, @revision, @category, @updateactor, @description, @origintext, @originactorid, @executed, @detected, @origin);";
            command.Parameters.Add(new SQLiteParameter("@id"));
            command.Parameters.Add(new SQLiteParameter("@uriname"));
            command.Parameters.Add(new SQLiteParameter("@externalid"));
            command.Parameters.Add(new SQLiteParameter("@name"));
            command.Parameters.Add(new SQLiteParameter("@displayname"));
            command.Parameters.Add(new SQLiteParameter("@threattype"));
            command.Parameters.Add(new SQLiteParameter("@subtype"));
            command.Parameters.Add(new SQLiteParameter("@threatsignature"));
            command.Parameters.Add(new SQLiteParameter("@rawsignature"));
            command.Parameters.Add(new SQLiteParameter("@intelversion"));
            command.Parameters.Add(new SQLiteParameter("@meta"));
            command.Parameters.Add(new SQLiteParameter("@inputtype"));
            command.Parameters.Add(new SQLiteParameter("@activesince"));
            command.Parameters.Add(new SQLiteParameter("@updatetime"));
            command.Parameters.Add(new SQLiteParameter("@createtext"));
            command.Parameters.Add(new SQLiteParameter("@createactor"));
            command.Parameters.Add(new SQLiteParameter("@pendingchanges"));
            command.Parameters.Add(new SQLiteParameter("@revision"));
            command.Parameters.Add(new SQLiteParameter("@category"));
            command.Parameters.Add(new SQLiteParameter("@updateactor"));
            command.Parameters.Add(new SQLiteParameter("@description"));
            command.Parameters.Add(new SQLiteParameter("@origintext"));
            command.Parameters.Add(new SQLiteParameter("@originactorid"));
            command.Parameters.Add(new SQLiteParameter("@executed"));
            command.Parameters.Add(new SQLiteParameter("@detected"));
            command.Parameters.Add(new SQLiteParameter("@origin"));

            CommandLookup.Add("InsertThreatItemCommand", command);
        }

        /// <summary>
        /// Writes a Threats row only for an Id not yet in InsertedThreatIds. Later threats with the
        /// same Id are skipped even if their other fields differ, so the first copy seen is the one
        /// stored.
        /// </summary>
        private void InsertThreatItem(AlertThreat threat)
        {
            
                // The threat's own Id is used as the row key, so no counter is involved. Matching
                // uses ordinary string equality.
                int index = InsertedThreatIds.FindIndex(item => (item == threat.Id));
                if (index == -1)
                {
                    // add threat item
                    InsertThreatItemCommand.Parameters["@id"].Value = threat.Id;
                    InsertThreatItemCommand.Parameters["@uriname"].Value = threat.UriName;
                    InsertThreatItemCommand.Parameters["@externalid"].Value = threat.ExternalId;
                    InsertThreatItemCommand.Parameters["@name"].Value = threat.Name;
                    InsertThreatItemCommand.Parameters["@displayname"].Value = threat.DisplayName;
                    InsertThreatItemCommand.Parameters["@threattype"].Value = threat.Type;
                    InsertThreatItemCommand.Parameters["@subtype"].Value = threat.SubType;
                    InsertThreatItemCommand.Parameters["@threatsignature"].Value = threat.Signature;
                    InsertThreatItemCommand.Parameters["@rawsignature"].Value = threat.RawSignature;
                    InsertThreatItemCommand.Parameters["@intelversion"].Value = threat.IntelVersion;
                    InsertThreatItemCommand.Parameters["@meta"].Value = threat.Meta;
                    InsertThreatItemCommand.Parameters["@inputtype"].Value = threat.InputType;
                    InsertThreatItemCommand.Parameters["@activesince"].Value = threat.ActiveSince;
                    InsertThreatItemCommand.Parameters["@updatetime"].Value = threat.UpdateTime;
                    InsertThreatItemCommand.Parameters["@createtext"].Value = threat.CreateText;
                    InsertThreatItemCommand.Parameters["@createactor"].Value = threat.CreateActor;
                    InsertThreatItemCommand.Parameters["@pendingchanges"].Value = threat.PendingChanges;
                    InsertThreatItemCommand.Parameters["@revision"].Value = threat.Revision;
                    InsertThreatItemCommand.Parameters["@category"].Value = threat.Category;
                    InsertThreatItemCommand.Parameters["@updateactor"].Value = threat.UpdateActor;
                    InsertThreatItemCommand.Parameters["@description"].Value = threat.Description;
                    InsertThreatItemCommand.Parameters["@origintext"].Value = threat.OriginText;
                    InsertThreatItemCommand.Parameters["@originactorid"].Value = threat.OriginActorId;
                    InsertThreatItemCommand.Parameters["@executed"].Value = threat.Executed;
                    InsertThreatItemCommand.Parameters["@detected"].Value = threat.Detected;
                    InsertThreatItemCommand.Parameters["@origin"].Value = threat.Origin;
                    InsertThreatItemCommand.ExecuteNonQuery();

                    // The Id is recorded only after the insert succeeds, so a failed insert does
                    // not mark the threat as written.
                    InsertedThreatIds.Add(threat.Id);
                }
        }

        /// <summary>
        /// Follows the same build-once, reuse-later pattern as the other command getters, under its
        /// own key in CommandLookup; none of the inserts above read it.
        /// </summary>
        private SQLiteCommand InsertItemSummaryCommand
        {
            get
            {
                if (!CommandLookup.ContainsKey("InsertItemSummaryCommand"))
                {
                    InitializeInsertItemSummaryCommand();
                }
                return CommandLookup["InsertItemSummaryCommand"];
            }
        }
    }
}
