/*
 * Migrates an SQLite schema in place for three groups of tables: MRI results, system information
 * with its network adapters, and ARP, route and port entries. It does so by issuing a fixed
 * sequence of SQL statements through Database.ExecuteNonQuery. Most tables are rebuilt by creating
 * a new table, copying rows across with renamed or added columns, dropping the old table and,
 * where the name is kept, renaming the copy. The system, ARP, route and port paths first add an
 * ItemSummaries row per source row and tag, then copy each source row with the ID of its summary.
 * That means the summary insert must run before the copy, and the old table must outlive both. The
 * three methods share no state beyond the database, and each expects the old tables and their old
 * columns to still be present.
 */
using System;
using System.Data.SQLite;
using System.IO;
using BelbeVia.Data;

namespace BelbeVia.Data.SQLite
{
    public partial class SQLiteDatabaseTransitionHelper
    {
        /// <summary>
        /// Reshapes the MRI tables. MRIHits, MRIHitsRefinement and MRIScores are rebuilt under
        /// their own names, while MRIModules, MRIModulesRefinement and HandleTrustStatus are copied
        /// into the newly named MRISections, MRISectionsRefinement and MRIHandles and then dropped.
        /// Row IDs are copied unchanged, so rows elsewhere that hold these IDs keep matching.
        /// </summary>
        public void TransitionMRI()
        {
            //Update the MRIHits Table
            Database.ExecuteNonQuery( @"CREATE TABLE MRIHits_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						RuleID TEXT NULL,
						HitType TEXT NULL,
						ScoreModifier FLOAT NULL,
						HitDescription TEXT NULL,
						MRIHitRefinementID INTEGER NULL,
						ProcessID INTEGER NULL,
						FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL,
						FOREIGN KEY(MRIHitRefinementID) REFERENCES MRIHitRefinement(ID) ON DELETE SET NULL
					);" );
            // Columns are listed on both sides because two change name: Description becomes
            // HitDescription and MRIHitsRefinementID becomes MRIHitRefinementID. DISTINCT applies
            // to the whole selected row; the parentheses only wrap the first expression.
            Database.ExecuteNonQuery(  @"INSERT INTO MRIHits_Temp( ID, RuleID, HitType, ScoreModifier, HitDescription,MRIHitRefinementID, ProcessID)
					SELECT
					DISTINCT(hit.ID), hit.RuleId, hit.HitType, hit.ScoreModifier, hit.Description, hit.MRIHitsRefinementID, hit.ProcessID
					FROM MRIHits hit;" );
            // The old table is dropped only after its rows are in the copy, and the rename has to
            // follow the drop because SQLite will not rename onto a table name that still exists.
            Database.ExecuteNonQuery( @"DROP TABLE MRIHits;" );
            Database.ExecuteNonQuery( @"ALTER TABLE MRIHits_Temp RENAME TO MRIHits;" );

            // Update the MRIHitsRefinement Table
            Database.ExecuteNonQuery(  @"CREATE TABLE MRIHitsRefinement_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						RuleID TEXT NULL,
						HitType TEXT NULL,
						ScoreModifier FLOAT NULL,
						Comment TEXT NULL,
						ProcessID INTEGER NULL,
						FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL
					);" );
            // SELECT * maps by position, so this copy works only while MRIHitsRefinement has
            // exactly these six columns in this order. A different count fails the insert, and a
            // different order shifts values into the wrong columns.
            Database.ExecuteNonQuery(  @"INSERT INTO MRIHitsRefinement_Temp SELECT *
					FROM MRIHitsRefinement;" );
            Database.ExecuteNonQuery(  @"DROP TABLE MRIHitsRefinement;" );
            Database.ExecuteNonQuery(  @"ALTER TABLE MRIHitsRefinement_Temp RENAME TO MRIHitsRefinement;" );

            // Create MRISections Table
            Database.ExecuteNonQuery(  @"CREATE TABLE MRISections
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Occurrence FLOAT NULL,
						OccurrenceAsDisplayed TEXT NULL,
						SectionCount INTEGER NULL,
						SectionCountAsDisplayed TEXT NULL,
						ScoreModifier FLOAT NULL,
						TrustStatus TEXT NULL,
						ProcessSectionID INTEGER NULL,
						ProcessID INTEGER NULL,
						FOREIGN KEY(ProcessSectionID) REFERENCES ProcessSections(ID) ON DELETE SET NULL,
						FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL
					);" );
            // Each MRIModules column feeds the new table under a new name: Occurence fills
            // Occurrence, Count fills SectionCount and MemorySectionID fills ProcessSectionID. The
            // AsDisplayed text columns take the same source values passed through TONUMERIC, so
            // both forms come from one source field.
            Database.ExecuteNonQuery( @"INSERT INTO MRISections( ID, Occurrence, OccurrenceAsDisplayed, SectionCount, SectionCountAsDisplayed, ScoreModifier, TrustStatus, ProcessSectionID, ProcessID)
					SELECT
					DISTINCT(module.ID), module.Occurence, TONUMERIC(module.Occurence), module.Count, TONUMERIC(module.Count),module.ScoreModifier, module.TrustStatus, module.MemorySectionID, module.ProcessID
					FROM MRIModules module;" );
            // No rename follows because MRISections was created under its final name; the same
            // holds for MRISectionsRefinement and MRIHandles below.
            Database.ExecuteNonQuery( @"DROP TABLE MRIModules;" );

            // Create MRISectionsRefinement Table
            Database.ExecuteNonQuery( @"CREATE TABLE MRISectionsRefinement
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						TrustStatus TEXT NULL,
						ProcessSectionID INTEGER NULL,
						ProcessID INTEGER NULL,
						FOREIGN KEY(ProcessSectionID) REFERENCES ProcessSections(ID) ON DELETE SET NULL,
						FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL
					);" );
            // Only TrustStatus, the section link and the process link carry over from
            // MRIModulesRefinement, with its MemorySectionId becoming ProcessSectionID.
            Database.ExecuteNonQuery( @"INSERT INTO MRISectionsRefinement( ID, TrustStatus, ProcessSectionID, ProcessID)
					SELECT
					DISTINCT(refinement.ID), refinement.TrustStatus, refinement.MemorySectionId, refinement.ProcessID
					FROM MRIModulesRefinement refinement;" );
            Database.ExecuteNonQuery( @"DROP TABLE MRIModulesRefinement;" );

            // Update the MRIScores Table
            Database.ExecuteNonQuery(  @"CREATE TABLE MRIScores_Temp
					( 
						ID INTEGER NOT NULL PRIMARY KEY,
						Score INTEGER NULL,
						ProcessID INTEGER NULL,
						FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL 
					);" );
            // Positional copy again: MRIScores must have exactly ID, Score and ProcessID, in that
            // order.
            Database.ExecuteNonQuery( @"INSERT INTO MRIScores_Temp SELECT *
					FROM MRIScores;" );
            Database.ExecuteNonQuery(  @"DROP TABLE MRIScores;" );
            Database.ExecuteNonQuery(  @"ALTER TABLE MRIScores_Temp RENAME TO MRIScores;" );

            // Create MRIHandles Table
            Database.ExecuteNonQuery(  @"CREATE TABLE MRIHandles
					( 
						ID INTEGER NOT NULL PRIMARY KEY,
						MRIHandleName TEXT NULL,
						MRIHandleCount INTEGER NULL, 
						MRIHandleCountAsDisplayed TEXT NULL, 
						TrustStatus TEXT NULL 
					);" );
            // HandleName becomes MRIHandleName and Occurence becomes the handle count, with its
            // TONUMERIC form stored as the displayed text.
            Database.ExecuteNonQuery( @"INSERT INTO MRIHandles( ID, MRIHandleName, MRIHandleCount, MRIHandleCountAsDisplayed, TrustStatus)
					SELECT
					DISTINCT(trust.ID), trust.HandleName, trust.Occurence, TONUMERIC(trust.Occurence), trust.TrustStatus
					FROM HandleTrustStatus trust;" );
            Database.ExecuteNonQuery( @"DROP TABLE HandleTrustStatus;" );
        }

        /// <summary>
        /// Replaces Systems with SystemInformation and Networks with NetworkAdapters, moves IPs
        /// into NetworkAdapterIPAddresses, and fills the DHCP server and gateway tables from
        /// SystemStrings. It also links each system to an ItemSummaries row and its TimeRelations
        /// to TimelineItems. IDs are copied unchanged, so NetworkAdapters.SystemID and
        /// NetworkAdapterIPAddresses.NetworkAdapterID still point at the right rows.
        /// </summary>
        public void TransitionSystemInformation()
        {
            // Create table for SystemInformation.
            Database.ExecuteNonQuery( @"CREATE TABLE SystemInformation
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						AvailablePhysicalMemory INTEGER NULL,
						AvailablePhysicalMemoryAsDisplayed TEXT NULL,
						BiosDate TEXT NULL,
						BiosVersion TEXT NULL,
						Domain TEXT NULL,
						Hostname TEXT NULL,
						InstallDate TIMESTAMP NULL,
						LoggedInUser TEXT NULL,
						MachineName TEXT NULL,
						OsBitness TEXT NULL,
						OsBuild TEXT NULL,
						OsString TEXT NULL,
						PatchLevel TEXT NULL,
						NetworkAdapter TEXT NULL,
						ProcessorIdentity TEXT NULL,
						ProcessorType TEXT NULL,
						ProductID TEXT NULL,
						ProductName TEXT NULL,
						Organization TEXT NULL,
						Owner TEXT NULL,
						SystemDate TIMESTAMP NULL,
						SystemDirectory TEXT NULL,
						TimeZoneDST TEXT NULL,
						TimeZoneStandard TEXT NULL,
						TotalPhysicalMemory INTEGER NULL,
						TotalPhysicalMemoryAsDisplayed TEXT NULL,
						Uptime TEXT NULL,
						LitmusScriptID TEXT NULL,
						ContainmentState TEXT NULL,
						ClockSkew TEXT NULL,
						StateAgentStatus TEXT NULL,
						ApplicationVersion TEXT NULL,
						ApplicationConfigHash TEXT NULL,
						PrimaryIPAddress TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);" );

            // Each Systems row gets one summary first, because the SystemInformation copy below
            // reads ItemSummaryID from these rows. TagRelations rows with a non-null TimelineId
            // are left out of the join, so an untagged row or one tagged only on the timeline
            // still gets a summary.
            Database.ExecuteNonQuery(  @"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, UniqueUsername)
					SELECT 
					sys.ID, @auditType, sys.RowId, tag.Tag, tag.Comment, sys.MachineName, sys.Domain, sys.OsString, sys.OsBitness, sys.LoggedInUser
					FROM Systems sys
					LEFT OUTER JOIN TagRelations tag ON sys.ID = tag.SystemId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.SystemInformation.ToString() ) );

            // Needs the summaries inserted just above. The WHERE on the outer-joined table makes
            // the join act as an inner one: a TimeRelations row whose SystemId has no
            // SystemInformation summary gets a null AuditType and is left out. A system with two
            // tags has two summaries, so each of its TimeRelations rows yields two TimelineItems,
            // one per summary.
            Database.ExecuteNonQuery(  @"INSERT INTO TimelineItems
					( EventTimestamp, EventType, ItemSummaryID )
					SELECT 
					time.RelatedValue, time.RelatedColumn, sum.ID
					FROM TimeRelations time
					LEFT OUTER JOIN ItemSummaries sum ON time.SystemId = sum.ItemID 
					WHERE sum.AuditType = @auditType;", new QueryParameter( "@auditType", AuditType.SystemInformation.ToString() ) );

            // GROUP BY sys.ID keeps one row per system even when the join found several summaries,
            // and SQLite then takes sum.ID from one row of that group. The AuditType filter
            // matters because ItemSummaries also holds ARP, route and port summaries keyed by
            // their own IDs, so ARP entry 7 and system 7 would both match sys.ID = 7. TOBYTES
            // fills the displayed memory columns from the same integer columns.
            Database.ExecuteNonQuery(  @"INSERT INTO SystemInformation( ID, AvailablePhysicalMemory, AvailablePhysicalMemoryAsDisplayed, BiosDate, BiosVersion, Domain, Hostname, InstallDate, LoggedInUser, MachineName, OsBitness, OsBuild, OsString, PatchLevel, NetworkAdapter, ProcessorIdentity, ProcessorType, ProductID, ProductName, Organization, Owner, SystemDate, SystemDirectory, TimeZoneDST, TimeZoneStandard, TotalPhysicalMemory, TotalPhysicalMemoryAsDisplayed, Uptime, LitmusScriptID, ContainmentState, ClockSkew, StateAgentStatus, PrimaryIPAddress, ApplicationVersion, ApplicationConfigHash, ItemSummaryID)
					SELECT 
					DISTINCT(sys.ID), sys.AvailablePhysicalMemory, TOBYTES(sys.AvailablePhysicalMemory), sys.BiosDate, sys.BiosVersion, sys.Domain, sys.Hostname, sys.InstallDate, sys.LoggedInUser, sys.MachineName, sys.OsBitness, sys.OsBuild, sys.OsString, sys.PatchLevel, sys.NetworkAdapter, sys.ProcessorIdentity, sys.ProcessorType, sys.ProductID, sys.ProductName, sys.Organization, sys.Owner, sys.SystemDate, sys.SystemDirectory, sys.TimeZoneDST, sys.TimeZoneStandard, sys.TotalPhysicalMemory, TOBYTES(sys.TotalPhysicalMemory), sys.Uptime, sys.LitmusScriptID, sys.ContainmentState, sys.ClockSkew, sys.StateAgentStatus, sys.PrimaryIPAddress, sys.ApplicationVersion, sys.ApplicationConfigHash, sum.ID
					FROM Systems sys
					LEFT OUTER JOIN ItemSummaries sum ON sys.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY sys.ID;", new QueryParameter("@auditType", AuditType.SystemInformation.ToString() ) );

            // Systems can go only now, after both the summary insert and the copy have read it.
            Database.ExecuteNonQuery( @"DROP TABLE Systems;" );

            // Create NetworkAdapters Table
            Database.ExecuteNonQuery(  @"CREATE TABLE NetworkAdapters
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Adapter TEXT NULL,
						Description TEXT NULL,
						DHCPLeaseExpires TIMESTAMP NULL,
						DHCPLeaseObtained TIMESTAMP NULL,
						MACAddress TEXT NULL,		
						SystemID INTEGER NULL,	
						FOREIGN KEY (SystemID) REFERENCES SystemInformation(ID) ON DELETE SET NULL
					);" );
            // Positional copy: Networks must supply exactly the seven columns above in this order,
            // with its system ID last so that it lands in SystemID.
            Database.ExecuteNonQuery(  @"INSERT INTO NetworkAdapters SELECT *
					FROM Networks;" );
            Database.ExecuteNonQuery( @"DROP TABLE Networks;" );

            // Renamed DhcpLeaseObtained and DhcpLeaseExpires in timeline items.
            string columnName = "System/NetworkInfo/DHCPLeaseObtained";
            // The new name is passed as a parameter while the old one is a literal. SQLite
            // compares TEXT case-sensitively by default, so only the old Dhcp spelling matches,
            // and running the update again changes no rows.
            string updateCommand = "Update TimelineItems SET EventType = @newconfig WHERE EventType = 'System/NetworkInfo/DhcpLeaseObtained'";
            Database.ExecuteNonQuery( updateCommand, new QueryParameter("@newconfig", columnName ) );

            // Both variables are reused for the lease-expiry event, following the same pattern as
            // the obtained event.
            columnName = "System/NetworkInfo/DHCPLeaseExpires";
            updateCommand = "Update TimelineItems SET EventType = @newconfig WHERE EventType = 'System/NetworkInfo/DhcpLeaseExpires'";
            Database.ExecuteNonQuery( updateCommand, new QueryParameter("@newconfig", columnName ) );

            //NetworkAdapterIPAddresses
            Database.ExecuteNonQuery(  @"CREATE TABLE NetworkAdapterIPAddresses
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						IPAddress TEXT NULL,
						SubnetMask TEXT NULL,	
						NetworkAdapterID INTEGER NULL,	
						FOREIGN KEY (NetworkAdapterID) REFERENCES NetworkAdapters(ID) ON DELETE SET NULL
					);" );
            // ip.NetworkId becomes NetworkAdapterID and still refers to the right adapter, because
            // NetworkAdapters kept the IDs of Networks.
            Database.ExecuteNonQuery(  @"INSERT INTO NetworkAdapterIPAddresses(ID, IPAddress, SubnetMask, NetworkAdapterID)
					SELECT 
					DISTINCT(ip.ID), ip.Address, ip.SubnetMask, ip.NetworkId
					FROM IPs ip;" );
            Database.ExecuteNonQuery( @"DROP TABLE IPs;" );

            //NetworkAdapterDHCPServers
            Database.ExecuteNonQuery( @"CREATE TABLE NetworkAdapterDHCPServers
				(
					ID INTEGER NOT NULL PRIMARY KEY,
					IPAddress TEXT NULL,
					NetworkAdapterID INTEGER NULL,	
					FOREIGN KEY (NetworkAdapterID) REFERENCES NetworkAdapters(ID) ON DELETE SET NULL
				);" );
            // A SystemStrings row counts as a DHCP server address when DHCPServerID is set.
            // SystemStrings itself is not dropped, and a row with both DHCPServerID and
            // IPGatewayId set is copied into both tables under the same ID.
            Database.ExecuteNonQuery(  @"INSERT INTO NetworkAdapterDHCPServers
					(ID,  IPAddress, NetworkAdapterID)
					SELECT 
					sysstring.ID, sysstring.StringValue, sysstring.DHCPServerID
					FROM SystemStrings sysstring
					WHERE sysstring.DHCPServerID IS NOT NULL;" );

            //NetworkAdapterIPGateways
            Database.ExecuteNonQuery(  @"CREATE TABLE NetworkAdapterIPGateways
			(
				ID INTEGER NOT NULL PRIMARY KEY,
				IPAddress TEXT NULL,
				NetworkAdapterID INTEGER NULL,	
				FOREIGN KEY (NetworkAdapterID) REFERENCES NetworkAdapters(ID) ON DELETE SET NULL
			);" );
            // Same filter as the DHCP copy, keyed on IPGatewayId instead.
            Database.ExecuteNonQuery(  @"INSERT INTO NetworkAdapterIPGateways
					(ID,  IPAddress, NetworkAdapterID)
					SELECT 
					sysstring.ID, sysstring.StringValue, sysstring.IPGatewayId
					FROM SystemStrings sysstring
					WHERE sysstring.IPGatewayId IS NOT NULL;" );
        }

        /// <summary>
        /// Rebuilds ARPEntries, RouteEntries and Ports with the same four steps each. It creates a
        /// _Temp table with an ItemSummaryID column, adds one ItemSummaries row per source row and
        /// tag, copies rows joined to those summaries, then drops the old table and renames the
        /// copy. The summary insert must come between the create and the copy, and both read the
        /// old table before it is dropped.
        /// </summary>
        public void TransitionNetworks()
        {
            // Create ARPEntries Table
            Database.ExecuteNonQuery(  @"CREATE TABLE ARPEntries_Temp
					(	
						ID INTEGER NOT NULL PRIMARY KEY,
						CacheType TEXT NULL,
						ARPInterface TEXT NULL,
						InterfaceType TEXT NULL,
						IPv4Address TEXT NULL,
						IPv6Address TEXT NULL,
						IsRouter BOOLEAN NULL,
						LastReachable TEXT NULL,
						LastUnreachable TEXT NULL,
						MACAddress TEXT NULL,
						State TEXT NULL,	
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);" );

            // Tags bound to a timeline are excluded from the join, as for systems, so an ARP entry
            // gets a summary even if it is untagged. Summary2 takes PhysicalAddress, the column
            // that becomes MACAddress below.
            Database.ExecuteNonQuery(  @"INSERT INTO ItemSummaries
					(ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3)
					SELECT 
					arp.ID, @auditType, arp.RowId, tag.Tag, tag.Comment, arp.IPv4Address, arp.PhysicalAddress, arp.CacheType
					FROM ARPEntries arp
					LEFT OUTER JOIN TagRelations tag ON arp.ID = tag.ArpEntryId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.ARPEntries.ToString() ) );

            // GROUP BY arp.ID keeps one row per entry when several summaries matched. The
            // AuditType filter stops summaries of other audit types that share the same ItemID
            // from joining.
            Database.ExecuteNonQuery(  @"INSERT INTO ARPEntries_Temp(ID, CacheType, ARPInterface, InterfaceType, IPv4Address, IPv6Address, IsRouter, LastReachable, LastUnreachable, MACAddress, State, ItemSummaryID)
					SELECT DISTINCT(arp.ID), CacheType, arp.ARPInterface, arp.InterfaceType, arp.IPv4Address, arp.IPv6Address, arp.IsRouter, arp.LastReachable, arp.LastUnreachable, arp.PhysicalAddress, arp.State, sum.ID
					FROM ARPEntries arp 
					LEFT OUTER JOIN ItemSummaries sum ON arp.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY arp.ID;", new QueryParameter("@auditType", AuditType.ARPEntries.ToString() ) );
            Database.ExecuteNonQuery(  @"DROP TABLE ARPEntries;" );
            Database.ExecuteNonQuery(  @"ALTER TABLE ARPEntries_Temp RENAME TO ARPEntries;" );

            // Create RouteEntries Table
            Database.ExecuteNonQuery( @"CREATE TABLE RouteEntries_Temp
					(
						ID INTEGER NOT NULL PRIMARY KEY,
						Destination TEXT NULL,
						Gateway TEXT NULL,
						RouteInterface TEXT NULL,
						IsAutoconfigureAddress BOOLEAN NULL,
						IsImmortal BOOLEAN NULL,
						IsIPv6 BOOLEAN NULL,
						IsLoopback BOOLEAN NULL,
						IsPublish BOOLEAN NULL,
						Metric INTEGER NULL,
						MetricAsDisplayed TEXT NULL,
						Netmask TEXT NULL,
						Origin TEXT NULL,
						PreferredLifetime TEXT NULL,
						Protocol TEXT NULL,
						RouteAge TEXT NULL,
						RouteType TEXT NULL,
						ValidLifetime TEXT NULL,
						ItemSummaryID INTEGER NULL,
						FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
					);" );

            // Summary1 to Summary4 hold destination, interface, gateway and route type, in that
            // order, for each route row and tag.
            Database.ExecuteNonQuery(  @"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4)
					SELECT 
					route.ID, @auditType, route.RowId, tag.Tag, tag.Comment, route.Destination, route.RouteInterface, route.Gateway, route.RouteType
					FROM RouteEntries route
					LEFT OUTER JOIN TagRelations tag ON route.ID = tag.RouteEntryId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.RouteEntries.ToString() ) );

            // MetricAsDisplayed takes Metric through TONUMERIC while the other columns keep their
            // names, and GROUP BY route.ID again keeps a single summary per route.
            Database.ExecuteNonQuery(  @"INSERT INTO RouteEntries_Temp( ID, Destination, Gateway, RouteInterface, IsAutoconfigureAddress, IsImmortal, IsIPv6, IsLoopback, IsPublish, Metric, MetricAsDisplayed, Netmask, Origin, PreferredLifetime, Protocol, RouteAge, RouteType, ValidLifetime, ItemSummaryID)
					SELECT 
					DISTINCT(route.ID), route.Destination, route.Gateway, route.RouteInterface, route.IsAutoconfigureAddress, route.IsImmortal, route.IsIPv6, route.IsLoopback, route.IsPublish, route.Metric, TONUMERIC(route.Metric), route.Netmask, route.Origin, route.PreferredLifetime, route.Protocol, route.RouteAge, route.RouteType, route.ValidLifetime, sum.ID
					FROM RouteEntries route
					LEFT OUTER JOIN ItemSummaries sum ON route.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY route.ID;", new QueryParameter("@auditType", AuditType.RouteEntries.ToString() ) );

            Database.ExecuteNonQuery(  @"DROP TABLE RouteEntries;" );
            Database.ExecuteNonQuery(  @"ALTER TABLE RouteEntries_Temp RENAME TO RouteEntries;" );

            // Ports Table
            Database.ExecuteNonQuery(  @"CREATE TABLE Ports_temp
			(
				ID INTEGER NOT NULL PRIMARY KEY,
				LocalAddress TEXT NULL,
				LocalPort INTEGER NULL,
				RemoteAddress TEXT NULL,
				RemotePort INTEGER NULL,
				Protocol TEXT NULL,
				PortState TEXT NULL,
				Created TIMESTAMP NULL,
				PortPID INTEGER NULL,
				PortProcessName TEXT NULL,
				PortProcessPath TEXT NULL,
				ProcessID INTEGER NULL,
				ItemSummaryID INTEGER NULL,
				FOREIGN KEY(ProcessID) REFERENCES Processes(ID) ON DELETE SET NULL,
				FOREIGN KEY(ItemSummaryID) REFERENCES ItemSummaries(ID) ON DELETE SET NULL
			);" );

            Database.ExecuteNonQuery(  @"INSERT INTO ItemSummaries
					( ItemID, AuditType, RowGUID, Tag, Comment, Summary1, Summary2, Summary3, Summary4, Summary5, Summary6, Summary7 )
					SELECT 
					port.ID, @auditType, port.RowId, tag.Tag, tag.Comment, ( CAST(port.RemoteIP AS VARCHAR)) || ':' || (CAST(port.RemotePort AS VARCHAR)), (CAST(port.LocalIP AS VARCHAR)) || ':' || (CAST(port.LocalPort AS VARCHAR)),  port.Protocol, port.State, port.Pid, port.ProcessName, port.Path
					FROM Ports port
					LEFT OUTER JOIN TagRelations tag ON port.ID = tag.PortsId 
					AND tag.TimelineId IS NULL;", new QueryParameter( "@auditType", AuditType.Ports.ToString() ) );

            // Several columns are renamed here. LocalIP and RemoteIP fill the address columns,
            // State becomes PortState and CreationTime becomes Created. Pid, ProcessName and Path
            // get a Port prefix, while ProcessID stays as the link to Processes.
            Database.ExecuteNonQuery(  @"INSERT INTO Ports_temp( ID, LocalAddress, LocalPort, RemoteAddress, RemotePort, Protocol, PortState, Created, PortPID, PortProcessName, PortProcessPath, ProcessID, ItemSummaryId)
					SELECT DISTINCT(port.ID), port.LocalIP, port.LocalPort, port.RemoteIP, port.RemotePort, port.Protocol, port.State, port.CreationTime, port.Pid, port.ProcessName, port.Path, port.ProcessID, sum.ID
					FROM Ports port 
					LEFT OUTER JOIN ItemSummaries sum ON port.ID = sum.ItemID
					WHERE sum.AuditType = @auditType GROUP BY port.ID;", new QueryParameter("@auditType", AuditType.Ports.ToString() ) );
            Database.ExecuteNonQuery(  @"DROP TABLE Ports;" );
            // Ports_Temp names the Ports_temp table created above because SQLite table names are
            // case-insensitive; ItemSummaryId in the insert column list resolves to ItemSummaryID
            // the same way.
            Database.ExecuteNonQuery(  @"ALTER TABLE Ports_Temp RENAME TO Ports;" );
        }
    }
}
