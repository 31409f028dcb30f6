/*
 * Reads JSON files (a manifest, hit metadata, hit lists, condition lists and threat lists) with
 * Newtonsoft.Json and copies their fields into the program's info objects. Each public Parse
 * method checks that the file exists, deserializes it without a target type into a JToken tree,
 * and passes that tree to a private helper that walks it. The helpers for hits, tests and threats
 * are shared, so one parsed hit or condition can carry tests and threats built by the same code.
 * Errors are mostly caught and logged at two levels: public methods return null when the whole
 * read fails, while the inner helpers keep whatever they built before the failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelbeVia
{
    public class JsonParser
    {
        #region Private ivars

        /// <summary>
        /// One static logger for the class, keyed to its type, used by every catch block below.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private ivars

        /// <summary>
        /// Returns null for an empty path, a missing file, or any exception during the read;
        /// otherwise it returns a ManifestInfo whose three collections are never null, even when
        /// the JSON has no issues or audits keys.
        /// </summary>
        public static ManifestInfo ParseManifest(string file)
        {
            ManifestInfo retVal = null;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return retVal;
            }
            try
            {
                StreamReader reader = new StreamReader(file);
                JsonTextReader textReader = new JsonTextReader(reader);
                // The collections are created before parsing so that the two helpers can add to
                // them directly, and so that callers get empty lists rather than null when the
                // sections are absent.
                retVal = new ManifestInfo();
                retVal.Issues = new List<AuditIssueInfo>();
                retVal.AuditModules = new List<string>();
                retVal.AuditFilesInfo = new Dictionary<string, AuditFileInfo>();
                JsonSerializer serializer = new JsonSerializer();
                // Without a target type the serializer yields a JObject or JArray, which the
                // helpers index through dynamic by key name.
                object manifestData = serializer.Deserialize(textReader);
                // Issues are parsed before audits, and each helper has its own catch, so a bad
                // issues section is logged and the audits section is still read into the same
                // ManifestInfo.
                ParseIssues(retVal, manifestData);
                ParseAudits(retVal, manifestData);
            }
            catch (Exception ex)
            {
                retVal = null;
                log.Error("Could not parse manifet file", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Fills AuditModules with each audit's generator name and maps every result payload to an
        /// AuditFileInfo carrying that generator and the result's type as MimeType.
        /// </summary>
        private static void ParseAudits(ManifestInfo manifestInfo, dynamic manifestData)
        {
            try
            {
                // If the root is an array instead of an object, indexing it by a string key
                // throws, and the catch below logs it without touching the manifest.
                if (manifestData["audits"] == null)
                {
                    return;
                }
                JArray audits = manifestData["audits"] as JArray;
                if ((audits != null) && (audits.Count > 0))
                {
                    AuditFileInfo auditInfo = null;
                    foreach (dynamic audit in audits)
                    {
                        // A missing generator key makes the dynamic ToString call throw, which
                        // ends the whole loop; audits already processed stay in the manifest.
                        string moduleName = audit["generator"].ToString();
                        if (!string.IsNullOrEmpty(moduleName))
                        {
                            // The module is recorded even when it has no results, and the same
                            // generator name can be added more than once if several audits share
                            // it.
                            manifestInfo.AuditModules.Add(moduleName);

                                JArray auditResults = audit["results"] as JArray;
                                if ((auditResults != null) && (auditResults.Count > 0))
                                {
                                    foreach (dynamic result in auditResults)
                                    {
                                        string payload = result["payload"].ToString();
                                        if (!string.IsNullOrEmpty(payload))
                                        {
                                            auditInfo = new AuditFileInfo();
                                            auditInfo.GeneratorName = moduleName;
                                            auditInfo.MimeType = result["type"].ToString();
                                            // The first audit to mention a payload wins; for
                                            // example, if two generators both list the same
                                            // payload, only the first generator's name and type
                                            // are kept for it.
                                            if (!manifestInfo.AuditFilesInfo.ContainsKey(payload))
                                            {
                                                manifestInfo.AuditFilesInfo.Add(payload, auditInfo);
                                            }
                                        }
                                    }
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not parse audits in manifest file", ex);
            }
        }

        /// <summary>
        /// Turns each entry of the issues array into an AuditIssueInfo with an integer level and a
        /// message.
        /// </summary>
        private static void ParseIssues(ManifestInfo manifestInfo, dynamic manifestData)
        {
            try
            {
                if (manifestData["issues"] == null)
                {
                    return;
                }
                JArray issues = manifestData["issues"] as JArray;
                if ((issues != null) && (issues.Count > 0))
                {
                    AuditIssueInfo issueInfo;
                    foreach (dynamic issue in issues)
                    {
                        issueInfo = new AuditIssueInfo();
                        // A level that is missing or not an integer throws here; the catch keeps
                        // the issues added so far and skips the rest.
                        issueInfo.Level = int.Parse(issue["level"].ToString());
                        issueInfo.Message = issue["message"].ToString();
                        manifestInfo.Issues.Add(issueInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not parse issues in manifet file", ex);
            }
        }


        /// <summary>
        /// Reads a metadata file whose root object holds a hit; the result is null when the file is
        /// missing or unreadable, and otherwise non-null even when no hit key is present.
        /// </summary>
        public static MetadataInfo ParseMetadata(string file)
        {
            MetadataInfo retVal = null;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return retVal;
            }
            try
            {
                StreamReader reader = new StreamReader(file);
                JsonTextReader textReader = new JsonTextReader(reader);
                retVal = new MetadataInfo();
                JsonSerializer serializer = new JsonSerializer();
                object metadataData = serializer.Deserialize(textReader);
                // ParseAlertsInfo catches its own errors, so a malformed hit leaves HitInfo unset
                // or partly filled rather than making this method return null.
                ParseAlertsInfo(retVal, metadataData);
            }
            catch (Exception ex)
            {
                retVal = null;
                log.Error("Could not parse metadata file: " + file, ex);
            }
            return retVal;
        }

        /// <summary>
        /// Same flow as ParseMetadata, but reads only the top-level version, appliance address and
        /// triage id fields, not the hit.
        /// </summary>
        public static MetadataInfo ParseNonAlertsMetadata(string file)
        {
            MetadataInfo retVal = null;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return retVal;
            }
            try
            {
                StreamReader reader = new StreamReader(file);
                JsonTextReader textReader = new JsonTextReader(reader);
                retVal = new MetadataInfo();
                JsonSerializer serializer = new JsonSerializer();
                object metadataData = serializer.Deserialize(textReader);
                ParseNonAlertsInfo(retVal, metadataData);
            }
            catch (Exception ex)
            {
                retVal = null;
                log.Error("Could not parse metadata file: " + file, ex);
            }
            return retVal;
        }

        /// <summary>
        /// Expects the file's root to be a JSON array of hit objects; a root of any other shape
        /// yields null from ParseHitsData and so from this method.
        /// </summary>
        public static List<AlertInfo> ParseHits(string hitsfile)
        {
            List<AlertInfo> retVal = null;
            if (string.IsNullOrEmpty(hitsfile) || !File.Exists(hitsfile))
            {
                return retVal;
            }
            try
            {
                StreamReader reader = new StreamReader(hitsfile);
                JsonTextReader textReader = new JsonTextReader(reader);
                JsonSerializer serializer = new JsonSerializer();
                object hitsData = serializer.Deserialize(textReader);
                retVal = ParseHitsData(hitsData);
            }
            catch (Exception ex)
            {
                retVal = null;
                log.Error("Could not parse hits file: " + hitsfile, ex);
            }
            return retVal;
        }

        /// <summary>
        /// Builds the list from each array element that ParseHit can turn into an AlertInfo;
        /// non-object elements give null and are skipped.
        /// </summary>
        private static List<AlertInfo> ParseHitsData(dynamic hitsData)
        {
            List<AlertInfo> retVal = null;
            try
            {
                JArray hits = hitsData as JArray;
                if (hits != null)
                {
                    retVal = new List<AlertInfo>();
                    AlertInfo alertInfo = null;
                    foreach (JToken hit in hits)
                    {
                        // ParseHit catches its own errors and may return a partly filled
                        // AlertInfo, which is still added here.
                        alertInfo = ParseHit(hit);
                        if (alertInfo != null)
                        {
                            retVal.Add(alertInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not parse hits: ", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Returns null only when the token is not a JObject; once the AlertInfo is created, any
        /// later exception is logged and the object is returned with only the fields set before the
        /// failure.
        /// </summary>
        private static AlertInfo ParseHit(dynamic hitData)
        {
            AlertInfo retVal = null;
            try
            {
                var hit = hitData as JObject;
                if(hit != null)
                {
                    retVal = new AlertInfo();
                    // GetElement returns an empty string for a missing key, so these string fields
                    // are empty rather than null when the hit lacks them.
                    retVal.Id = GetElement(hit, "_id");
                    retVal.AgentId = GetElement(hit, "agent_id");
                    retVal.ConditionId = GetElement(hit, "condition_id");
                    retVal.ThreatId = GetElement(hit, "threat_id");
                    retVal.Marker = GetElement(hit, "marker");
                    retVal.MatchHash = GetElement(hit, "match_hash");
                    retVal.EventAt = ParseDate(GetElement(hit, "event_at"));
                    retVal.MatchedAt = ParseDate(GetElement(hit, "matched_at"));
                    retVal.ReportedAt = ParseDate(GetElement(hit, "reported_at"));
                    // A missing deleted key gives an empty string, which bool.Parse rejects, so
                    // the catch returns the hit without Source, keys, values or condition.
                    retVal.Deleted = bool.Parse(GetElement(hit, "deleted"));
                    retVal.Source = GetElement(hit, "source");

                    // Two hit layouts are read: one nests key, values and analysis details under
                    // data, the other puts key and values at the top level of the hit.
                    JObject jData = hit["data"] as JObject;
                    if (jData != null)
                    {
                        JObject jKey = jData["key"] as JObject;
                        if (jKey != null)
                        {
                            retVal.Keys = new Dictionary<string, string>();
                            // In this layout a missing key field is stored as an empty string,
                            // whereas the top-level layout below throws on a missing field.
                            retVal.Keys.Add("event_id", GetElement(jKey, "event_id"));
                            retVal.Keys.Add("indicator_id", GetElement(jKey, "indicator_id"));
                            retVal.Keys.Add("match_timestamp", GetElement(jKey, "match_timestamp"));
                            retVal.Keys.Add("event_type", GetElement(jKey, "event_type"));
                            retVal.Keys.Add("condition_id", GetElement(jKey, "condition_id"));
                        }
                        JObject jValues = jData["values"] as JObject;
                        if (jValues != null)
                        {
                            // Property names are gathered first and then looked up again; each
                            // value is stored as its ToString text, so a nested object or array is
                            // kept as its JSON text.
                            List<string> keyNames = new List<string>();
                            foreach (var prop in jValues.Properties())
                            {
                                keyNames.Add(prop.Name);
                            }
                            retVal.Values = new Dictionary<string, string>();
                            foreach (string keyName in keyNames)
                            {
                                retVal.Values.Add(keyName, jValues[keyName].ToString());
                            }
                        }
                        JArray jAnalysisDetails = jData["analysis_details"] as JArray;
                        if (jAnalysisDetails != null)
                        {
                            retVal.AnalysisDetails = new List<AnalysisDetails>();
                            AnalysisDetails ad;
                            foreach (JToken details in jAnalysisDetails)
                            {
                                // ParseAnalysisDetails returns null for a non-object element, and
                                // that null is still added to the list.
                                ad = ParseAnalysisDetails(details);
                                retVal.AnalysisDetails.Add(ad);
                            }
                        }
                        retVal.EarliestDetectionTime = ParseDate(GetElement(jData, "earliest_detection_time"));
                        // The process ids are parsed only when present; a non-numeric value makes
                        // long.Parse throw and ends parsing of this hit through the catch.
                        if (!string.IsNullOrEmpty(GetElement(jData, "process_id")))
                        {
                            retVal.ProcessId = long.Parse(GetElement(jData, "process_id"));
                        }
                        if (!string.IsNullOrEmpty(GetElement(jData, "parent_process_id")))
                        {
                            retVal.ParentProcessId = long.Parse(GetElement(jData, "parent_process_id"));
                        }
                        retVal.ProcessName = GetElement(jData, "process_name");
                    }
                    else
                    {
                        JObject jKey = hit["key"] as JObject;
                        if (jKey != null)
                        {
                            retVal.Keys = new Dictionary<string, string>();
                            // Indexing a missing field here yields null, and calling ToString on
                            // it throws, so the catch returns the hit with Keys partly filled.
                            retVal.Keys.Add("event_id", jKey["event_id"].ToString());
                            retVal.Keys.Add("indicator_id", jKey["indicator_id"].ToString());
                            retVal.Keys.Add("match_timestamp", jKey["match_timestamp"].ToString());
                            retVal.Keys.Add("event_type", jKey["event_type"].ToString());
                            retVal.Keys.Add("condition_id", jKey["condition_id"].ToString());
                        }
                        JObject jValues = hit["values"] as JObject;
                        if (jValues != null)
                        {
                            List<string> keyNames = new List<string>();
                            foreach (var prop in jValues.Properties())
                            {
                                keyNames.Add(prop.Name);
                            }
                            retVal.Values = new Dictionary<string, string>();
                            foreach (string keyName in keyNames)
                            {
                                retVal.Values.Add(keyName, jValues[keyName].ToString());
                            }
                        }
                    }

                    // Any non-empty condition value leads to reading its tests; if condition is
                    // not an object, indexing it by tests throws and the hit is returned without a
                    // Condition.
                    if (!string.IsNullOrEmpty(GetElement(hit, "condition")))
                    {
                        AlertConditionInfo ac = new AlertConditionInfo();
                        ac.Tests = ParseTestsData(hit["condition"]["tests"]);
                        retVal.Condition = ac;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not parse issues in manifet file", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Returns null for an empty string or for text DateTime.Parse cannot read under the
        /// current culture; a failure is logged with the text but not thrown.
        /// </summary>
        private static DateTime? ParseDate(string param)
        {
            if(string.IsNullOrEmpty(param))
            {
                return null;
            }
            DateTime? retVal;
            try
            {
                retVal = DateTime.Parse(param);
            }
            catch(Exception ex) 
            {
                log.Error("Could not parse date in JsonParser: " + param + "; Exception: " + ex.Message);
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// Reads detail_type and detail_time, then stores in Details the text of every other
        /// property in turn, so the last such property wins; for example, with keys detail_type,
        /// detail_time, file and path, Details ends as the text of path.
        /// </summary>
        private static AnalysisDetails ParseAnalysisDetails(dynamic analysisData)
        {
            AnalysisDetails retVal = null;
            JObject data = analysisData as JObject;
            if (data != null)
            {
                retVal = new AnalysisDetails();
                retVal.Type = GetStringValue(data, "detail_type");
                DateTime tempDate;
                // An unreadable or missing time leaves Time at its default and is not logged,
                // unlike ParseDate.
                if(DateTime.TryParse(GetStringValue(data, "detail_time"), out tempDate))
                {
                    retVal.Time = tempDate;
                }
                // If the object holds only detail_type and detail_time, Details is never assigned.
                foreach(var prop in data.Properties())
                {
                    if(prop.Name != "detail_type" && prop.Name != "detail_time")
                    {
                        retVal.Details = GetStringValue(data, prop.Name);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Like GetElement but uses TryGetValue and requires a non-null object; a missing property
        /// gives an empty string.
        /// </summary>
        private static string GetStringValue(JObject data, string propName)
        {
            string retVal = string.Empty;
            JToken token;
            if (data.TryGetValue(propName, out token))
            {
                retVal = token.ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Expects a JSON array of condition objects at the root; null is returned for a missing
        /// file, a read failure, or a root that is not an array.
        /// </summary>
        public static List<AlertConditionInfo> ParseConditions(string conditionsfile)
        {
            List<AlertConditionInfo> retVal = null;
            if (string.IsNullOrEmpty(conditionsfile) || !File.Exists(conditionsfile))
            {
                return retVal;
            }
            try
            {
                StreamReader reader = new StreamReader(conditionsfile);
                JsonTextReader textReader = new JsonTextReader(reader);
                // This list is replaced by the result of ParseConditionsData on the next steps, so
                // a non-array root still ends as null.
                retVal = new List<AlertConditionInfo>();
                JsonSerializer serializer = new JsonSerializer();
                object conditionsData = serializer.Deserialize(textReader);
                retVal = ParseConditionsData(conditionsData);
            }
            catch (Exception ex)
            {
                retVal = null;
                log.Error("Could not parse conditions file: " + conditionsfile, ex);
            }
            return retVal;
        }

        /// <summary>
        /// Every listed field is required; one missing field or a bad enabled or timestamp value
        /// throws, and the catch returns the list holding only the conditions completed before it.
        /// </summary>
        private static List<AlertConditionInfo> ParseConditionsData(dynamic conditionsData)
        {
            List<AlertConditionInfo> retVal = null;
            try
            {
                JArray conditions = conditionsData as JArray;
                if (conditions != null)
                {
                    retVal = new List<AlertConditionInfo>();
                    AlertConditionInfo alertCondition;
                    JToken tests;
                    foreach (JToken condition in conditions)
                    {
                        alertCondition = new AlertConditionInfo();
                        alertCondition.Id = condition["_id"].ToString();
                        alertCondition.Uuid = condition["uuid"].ToString();
                        alertCondition.HashVersion = condition["hash_version"].ToString();
                        alertCondition.Enabled = bool.Parse(condition["enabled"].ToString());
                        alertCondition.EventType = condition["event_type"].ToString();
                        // DateTime.Parse here is not wrapped like ParseDate, so an unreadable
                        // timestamp ends the whole loop rather than leaving one field empty.
                        alertCondition.TimeStamp = DateTime.Parse(condition["timestamp"].ToString());
                        alertCondition.UpdatedBy = condition["updated_by"].ToString();

                        //Tests
                        if (condition["condition"] != null)
                        { 
                            tests = condition["condition"]["tests"];
                            alertCondition.Tests = ParseTestsData(tests);
                        }
                        // The condition is added before its threats are parsed, so if
                        // ParseThreatsData throws, the list keeps this condition without its
                        // threats.
                        retVal.Add(alertCondition);

                        //Threats
                        if (condition["threats"] != null)
                        {
                            alertCondition.Threats = ParseThreatsData(condition["threats"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not parse conditions ", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Returns null when the token is null or not an array; each test needs token, operator,
        /// type and value, and a missing one throws, leaving the list with only the tests read
        /// before it.
        /// </summary>
        private static List<AlertTestInfo> ParseTestsData(dynamic testsData)
        {
            List<AlertTestInfo> retVal = null;
            if (testsData != null)
            {
                try
                {
                    JArray tests = testsData as JArray;
                    if (tests != null)
                    {
                        retVal = new List<AlertTestInfo>();
                        AlertTestInfo alertTest;
                        foreach (JToken test in tests)
                        {
                            alertTest = new AlertTestInfo();
                            alertTest.Token = test["token"].ToString();
                            alertTest.Operator = test["operator"].ToString();
                            alertTest.Type = test["type"].ToString();
                            alertTest.Value = test["value"].ToString();
                            retVal.Add(alertTest);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Could not parse condition test ", ex);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sets HitInfo from the hit object and then attaches its threats array; a missing threats
        /// key makes ParseThreatsData return null, so Threats is null.
        /// </summary>
        private static void ParseAlertsInfo(MetadataInfo metadataInfo, dynamic metadataData)
        {
            try
            {
                if (metadataData["hit"] == null)
                {
                    return;
                }
                JObject alert = metadataData["hit"] as JObject;
                if (alert != null)
                {
                    metadataInfo.HitInfo = ParseHit(alert);
                    JArray threats = alert["threats"] as JArray;
                    // HitInfo cannot be null here because ParseHit always returns an object for a
                    // JObject, even after its own internal errors.
                    metadataInfo.HitInfo.Threats = ParseThreatsData(threats);
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not parse hits in metadata file", ex);
            }
        }

        /// <summary>
        /// If the root is not a JObject, metadata is null and GetElement returns empty strings, so
        /// Version and ApplianceUrl become empty rather than the call failing.
        /// </summary>
        private static void ParseNonAlertsInfo(MetadataInfo metadataInfo, dynamic metadataData)
        {
            try
            { 
                JObject metadata = metadataData as JObject;
                metadataInfo.Version = GetElement(metadata, "version");
                // The JSON key appliance_uri is read into the ApplianceUrl property.
                metadataInfo.ApplianceUrl = GetElement(metadata, "appliance_uri");
                int triageId;
                // TriageId keeps its prior value when the field is missing or not an integer.
                if(int.TryParse(GetElement(metadata,"triage_id"), out triageId))
                {
                    metadataInfo.TriageId = triageId;
                }
            }
            catch (Exception ex)
            {
                log.Error("Could not parse non-hits in metadata file", ex);
            }
        }

        /// <summary>
        /// Expects a JSON array of threat objects at the root; ParseThreatsData does not catch, so
        /// a bad element makes this method log the error and return null.
        /// </summary>
        public static List<AlertThreatInfo> ParseThreats(string threatsfile)
        {
            List<AlertThreatInfo> retVal = null;
            if (string.IsNullOrEmpty(threatsfile) || !File.Exists(threatsfile))
            {
                return retVal;
            }
            try
            {
                StreamReader reader = new StreamReader(threatsfile);
                JsonTextReader textReader = new JsonTextReader(reader);
                JsonSerializer serializer = new JsonSerializer();
                object threatsData = serializer.Deserialize(textReader);
                retVal = ParseThreatsData(threatsData);
            }
            catch (Exception ex)
            {
                retVal = null;
                log.Error("Could not parse threats file: " + threatsfile, ex);
            }
            return retVal;
        }

        /// <summary>
        /// Returns null when the token is not an array; there is no catch here, so errors reach the
        /// caller's handler.
        /// </summary>
        private static List<AlertThreatInfo> ParseThreatsData(dynamic threatsData)
        {
            List<AlertThreatInfo> retVal = null;
            JArray threats = threatsData as JArray;
            if (threats != null)
            {
                retVal = new List<AlertThreatInfo>();
                JObject threat;
                AlertThreatInfo alertThreat;
                foreach (JToken jToken in threats)
                {
                    // The direct cast throws InvalidCastException for any element that is not an
                    // object, which stops the whole list.
                    threat = (JObject)jToken;
                    alertThreat = new AlertThreatInfo();
                    // Some of the alerts come with _id and others come as threat_id.
                    string id = GetElement(threat, "_id");
                    // For example, a threat with no _id but a threat_id value gets that threat_id
                    // as its Id; with neither, Id is an empty string.
                    if (string.IsNullOrEmpty(id))
                    {
                        id = GetElement(threat, "threat_id");
                    }
                    alertThreat.Id = id;
                    alertThreat.ExternalId = GetElement(threat, "external_id");
                    alertThreat.UriName = GetElement(threat, "uri_name");
                    alertThreat.Name = GetElement(threat, "name");
                    alertThreat.DisplayName = GetElement(threat, "display_name");
                    alertThreat.Type = GetElement(threat, "type");
                    alertThreat.SubType = GetElement(threat, "sub_type");
                    alertThreat.Signature = GetElement(threat, "signature");
                    alertThreat.RawSignature = GetElement(threat, "raw_signature");
                    alertThreat.IntelVersion = GetElement(threat, "intel_version");
                    alertThreat.Meta = GetElement(threat, "meta");
                    alertThreat.InputType = GetElement(threat, "input_type");
                    alertThreat.ActiveSince = ParseDate(GetElement(threat, "active_since"));
                    alertThreat.UpdateTime = ParseDate(GetElement(threat, "update_time"));
                    alertThreat.CreateText = GetElement(threat, "create_text");
                    alertThreat.CreateActor = GetElement(threat, "create_actor");
                    alertThreat.PendingChanges = GetElement(threat, "pending_changes");
                    alertThreat.Revision = GetElement(threat, "_revision");
                    alertThreat.Category = GetElement(threat, "category");
                    alertThreat.UpdateActor = GetElement(threat, "update_actor");
                    alertThreat.Description = GetElement(threat, "description");
                    alertThreat.OriginText = GetElement(threat, "origin_text");
                    alertThreat.OriginActorId = GetElement(threat, "origin_actor_id");
                    bool bExecuted = false;
                    // TryParse leaves the flag false when the field is missing or not a boolean,
                    // so Executed and Detected never cause an exception.
                    bool.TryParse(GetElement(threat, "executed"), out bExecuted);
                    alertThreat.Executed = bExecuted;
                    bool bDetected = false;
                    bool.TryParse(GetElement(threat, "detected"), out bDetected);
                    alertThreat.Detected = bDetected;
                    alertThreat.Origin = GetElement(threat, "origin");
                    retVal.Add(alertThreat);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Central lookup used by most parsers: returns the token's text, or an empty string when
        /// the object is null or the key is absent; a nested object or array comes back as its JSON
        /// text.
        /// </summary>
        private static string GetElement(JObject obj, string key)
        {
            string retVal = string.Empty;
            if ((obj != null) && (obj[key] != null))
            {
                retVal = obj[key].ToString();
            }
            return retVal;
        }
    }
}
