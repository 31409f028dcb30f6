/*
 * Holds two process-wide static tables that the static constructor fills once. One maps audit
 * generator names to the item type each name produces, and the other lists item types. Both
 * properties create their collections on first use, and the constructor fills them through those
 * same getters. Because the runtime runs the static constructor before any outside access, callers
 * always see populated tables. Several names share one type: for example, all three w32processes
 * entries map to ProcessItem. The collections are handed out directly, so a change made by one
 * caller is seen by every other caller.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia.Data.FentaLio
{
    public class FentaLioConfiguration
    {
        /// <summary>
        /// Backing store for AuditTypesSupported; it stays null until the getter first runs.
        /// </summary>
        private static List<Type> auditTypesSupported;
        /// <summary>
        /// Backing store for AuditGeneratorMap, created on the first getter call.
        /// </summary>
        private static Dictionary<string, Type> auditGeneratorMap;

        public static List<Type> AuditTypesSupported
        {
            get 
            {
                // Only the static constructor's first Add reaches this branch with a null field;
                // after that the same list is returned every time.
                if(auditTypesSupported == null)
                    auditTypesSupported = new List<Type>();

                return auditTypesSupported;
            }
        }

        /// <summary>
        /// Lookups use the default case-sensitive string comparer, so a name such as
        /// w32processes-API must match exactly, including its capitals.
        /// </summary>
        public static Dictionary<string, Type> AuditGeneratorMap
        {
            get
            {
                if(auditGeneratorMap == null)
                    auditGeneratorMap = new Dictionary<string, Type>();

                return auditGeneratorMap;
            }
        }

        static FentaLioConfiguration()
        {            
            // Dictionary.Add throws on a repeated key, so a duplicate name here would make the
            // type initializer fail. Every later use of the class would then throw
            // TypeInitializationException.
            AuditGeneratorMap.Add("batchresult", typeof(Quarizo.Model.BatchResult));
            AuditGeneratorMap.Add("w32processes-memory", typeof(Quarizo.Apollo.ProcessItem));
            AuditGeneratorMap.Add("w32processes-API", typeof(Quarizo.Apollo.ProcessItem));
            AuditGeneratorMap.Add("w32processes-handle", typeof(Quarizo.Apollo.ProcessItem));
            AuditGeneratorMap.Add("w32drivers-modulelist", typeof(Quarizo.Apollo.ModuleItem));
            AuditGeneratorMap.Add("w32drivers-signature", typeof(Quarizo.Apollo.DriverItem));
            AuditGeneratorMap.Add("w32kernel-hookdetection", typeof(Quarizo.Apollo.HookItem));
            AuditGeneratorMap.Add("w32system", typeof(Quarizo.Apollo.SystemInfoItem));
            // w32system and w32system2 both resolve to SystemInfoItem, just as the api/raw pairs
            // for files and registry share one type each.
            AuditGeneratorMap.Add("w32system2", typeof(Quarizo.Apollo.SystemInfoItem));
            AuditGeneratorMap.Add("w32apifiles", typeof(Quarizo.Apollo.FileItem));
            AuditGeneratorMap.Add("w32rawfiles", typeof(Quarizo.Apollo.FileItem));
            AuditGeneratorMap.Add("w32disks", typeof(Quarizo.Apollo.DiskItem));
            AuditGeneratorMap.Add("w32registryapi", typeof(Quarizo.Apollo.RegistryItem));
            AuditGeneratorMap.Add("w32registryraw", typeof(Quarizo.Apollo.RegistryItem));
            AuditGeneratorMap.Add("w32eventlogs", typeof(Quarizo.Apollo.EventLogItem));
            AuditGeneratorMap.Add("w32ports", typeof(Quarizo.Apollo.PortItem));
            AuditGeneratorMap.Add("w32services", typeof(Quarizo.Apollo.ServiceItem));
            AuditGeneratorMap.Add("w32tasks", typeof(Quarizo.Apollo.TaskItem));
            AuditGeneratorMap.Add("w32volumes", typeof(Quarizo.Apollo.VolumeItem));
            AuditGeneratorMap.Add("w32hivelist", typeof(Quarizo.Apollo.RegistryHiveItem));
            AuditGeneratorMap.Add("w32useraccounts", typeof(Quarizo.Apollo.UserItem));
            AuditGeneratorMap.Add("urlhistory", typeof(Quarizo.Apollo.UrlHistoryItem));
            AuditGeneratorMap.Add("cookiehistory", typeof(Quarizo.Apollo.CookieHistoryItem));
            AuditGeneratorMap.Add("formhistory", typeof(Quarizo.Apollo.FormHistoryItem));
            AuditGeneratorMap.Add("filedownloadhistory", typeof(Quarizo.Apollo.FileDownloadHistoryItem));
            AuditGeneratorMap.Add("w32network-arp", typeof(Quarizo.Apollo.ArpEntryItem));
            AuditGeneratorMap.Add("w32network-dns", typeof(Quarizo.Apollo.DnsEntryItem));
            AuditGeneratorMap.Add("w32network-route", typeof(Quarizo.Apollo.RouteEntryItem));
            AuditGeneratorMap.Add("w32prefetch", typeof(Quarizo.Apollo.PrefetchItem));
            AuditGeneratorMap.Add("w32scripting-persistence", typeof(Quarizo.Apollo.PersistenceItem));
            AuditGeneratorMap.Add("w32systemrestore", typeof(Quarizo.Apollo.SystemRestoreItem));
            // This is the last of 32 names, which cover 27 distinct types.
            AuditGeneratorMap.Add("stateagentinspector", typeof(Quarizo.Apollo.StateAgentInspectorItem));

            // The list holds 25 types in its own order, separate from the map. batchresult and
            // stateagentinspector resolve to types that this list does not contain, so a map
            // lookup alone does not mean the type appears here.
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.ProcessItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.ModuleItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.DriverItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.HookItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.SystemInfoItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.RegistryHiveItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.UserItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.SystemRestoreItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.PersistenceItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.FileItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.RegistryItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.ServiceItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.PrefetchItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.VolumeItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.DiskItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.EventLogItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.PortItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.TaskItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.UrlHistoryItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.CookieHistoryItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.FormHistoryItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.FileDownloadHistoryItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.ArpEntryItem));
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.DnsEntryItem));
            // List.Add does not reject duplicates, so adding a type already listed would leave two
            // entries rather than fail.
            AuditTypesSupported.Add(typeof(Quarizo.Apollo.RouteEntryItem));
        }
    }
}
