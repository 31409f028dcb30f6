/*
 * Turns one row of audit results into a single line of labelled text, with the labels chosen by
 * the kind of audit. GetItemSummaryExportString switches on AuditType and hands the item to one
 * formatter per audit kind. Every formatter except the fixed-text one for unrecognized agent
 * events expects a DataRowView. Each one reads generic columns (Summary1, Summary2 and so on, plus
 * UniquePID1, UniquePID2, UniqueUsername and NormalizedPath) and gives them the labels that suit
 * that audit kind. The methods keep no shared state, so they can be called in any order.
 */
using System;
using System.Linq;
using BelbeVia.Data;
using System.Data;
using ElleRia.Converters;

namespace BelbeVia.UI.ViewModel.ValueConverters
{
    /// <summary>
    /// Holds only static formatters. Columns are read by name through row.Row, so a column missing
    /// from the underlying DataTable makes the indexer throw. A DBNull cell instead becomes null
    /// through the 'as' casts, and string.Format prints null as empty text.
    /// </summary>
    public class TemplateBoundConverter
    {
        /// <summary>
        /// Returns whatever the matching formatter produced. Processes and RunningProcesses share
        /// one formatter. An AuditType with no case leaves summaryValue at null, so the caller gets
        /// null rather than the fallback text the formatters return for an item that is not a
        /// DataRowView.
        /// </summary>
        public static object GetItemSummaryExportString(object item, AuditType audittype)
        {
            object summaryValue = null;
            switch (audittype)
            {
                case AuditType.Ports:
                    summaryValue = GetPortsItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Processes:
                case AuditType.RunningProcesses:
                    summaryValue = GetProcessItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Hooks:
                    summaryValue = GetHooksItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Modules:
                    summaryValue = GetModulesItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Devices:
                    summaryValue = GetDevicesItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Disks:
                    summaryValue = GetDisksItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Registry:
                    summaryValue = GetRegistryItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Volumes:
                    summaryValue = GetVolumesItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Services:
                    summaryValue = GetServicesItemSummaryTemplatedValue(item);
                    break;
                case AuditType.EventLogs:
                    summaryValue = GetEventLogItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Files:
                    summaryValue = GetFileItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Tasks:
                    summaryValue = GetTaskItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Hives:
                    summaryValue = GetHivesItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Users:
                    summaryValue = GetUserItemSummaryTemplatedValue(item);
                    break;
                case AuditType.SystemInformation:
                    summaryValue = GetSysInfoItemSummaryTemplatedValue(item);
                    break;
                case AuditType.URLHistory:
                    summaryValue = GetUrlHistoryItemSummaryTemplatedValue(item);
                    break;
                case AuditType.CookieHistory:
                    summaryValue = GetCookieHistoryItemSummaryTemplatedValue(item);
                    break;
                case AuditType.FormHistory:
                    summaryValue = GetFormHistoryItemSummaryTemplatedValue(item);
                    break;
                case AuditType.FileDownloadHistory:
                    summaryValue = GetFileDownloadHistoryItemSummaryTemplatedValue(item);
                    break;
                case AuditType.ARPEntries:
                    summaryValue = GetArpItemSummaryTemplatedValue(item);
                    break;
                case AuditType.DNSEntries:
                    summaryValue = GetDnsItemSummaryTemplatedValue(item);
                    break;
                case AuditType.RouteEntries:
                    summaryValue = GetRouteItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Prefetch:
                    summaryValue = GetPrefetchItemSummaryTemplatedValue(item);
                    break;
                case AuditType.Persistence:
                    summaryValue = GetPersistenceItemSummaryTemplatedValue(item);
                    break;
                case AuditType.SystemRestore:
                    summaryValue = GetSysRestoreItemSummaryTemplatedValue(item);
                    break;
                case AuditType.UnknownAgentEvents:
                    summaryValue = GetOtherAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.ImageLoadAgentEvents:
                    summaryValue = GetImageAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.ProcessAgentEvents:
                    summaryValue = GetProcessAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.UrlMonitorAgentEvents:
                    summaryValue = GetUrlMonitorAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.DNSLookupAgentEvents:
                    summaryValue = GetDnsAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.NetRedirectAgentEvents:
                    summaryValue = GetNetAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.FileWriteAgentEvents:
                    summaryValue = GetFileAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.RegistryKeyAgentEvents:
                    summaryValue = GetRegAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.AddressNotificationAgentEvents:
                    summaryValue = GetAddressAgentEventItemSummaryTemplatedValue(item);
                    break;
                case AuditType.ExploitAlertsAgentEvents:
                    summaryValue = GetExploitAlertsAgentEventItemSummaryTemplatedValue(item);
                    break;
            }

            return summaryValue;
        }

        /// <summary>
        /// Labels Summary1 as the name and Summary2 as the key. If a cell is missing, its field is
        /// left blank: a null name with key "K" gives "Name:    Key: K".
        /// </summary>
        public static object GetHivesItemSummaryTemplatedValue(object item)
        {
            // This fallback text is returned unchanged whenever item is not a DataRowView, and
            // that includes null. The formatters below follow the same pattern.
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                // The 'as string' cast yields null for DBNull or for any non-string cell, so these
                // values never throw here even when the column type is not text.
                string name = row.Row["Summary1"] as string;
                string key = row.Row["Summary2"] as string;

                summaryItem = string.Format("Name: {0}   Key: {1}", name, key);
            }
            return summaryItem;
        }

        /// <summary>
        /// Labels Summary1 as the module name and Summary2 as its path, with no defaults for empty
        /// cells.
        /// </summary>
        public static object GetModulesItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;
                string path = row.Row["Summary2"] as string;

                summaryItem = string.Format("Name: {0}   Path: {1}", name, path);
            }
            return summaryItem;
        }

        /// <summary>
        /// Three columns are read, but only two labels are printed.
        /// </summary>
        public static object GetDevicesItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;
                string sig = row.Row["Summary2"] as string;
                string driver = row.Row["Summary3"] as string;

                // Summary1 and Summary2 share the Name label, joined by one space. For example,
                // "dev" and "abc" with driver "drv" give "Name: dev abc   Driver: drv".
                summaryItem = string.Format("Name: {0} {1}   Driver: {2}", name, sig, driver);
            }
            return summaryItem;
        }

        /// <summary>
        /// Labels Summary1 as the disk name and Summary2 as its size.
        /// </summary>
        public static object GetDisksItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            FormattedByteSizeConverter bytesConverter = new FormattedByteSizeConverter();
            bytesConverter.ShowInBytes = false;
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;
                string size = row.Row["Summary2"] as string;

                // The size is the raw Summary2 text, printed under "Size in Bytes" exactly as
                // stored in the row.
                summaryItem = string.Format("Name: {0}   Size in Bytes: {1}", name, size);
            }
            return summaryItem;
        }

        /// <summary>
        /// Reads four text columns in order (hooked function, hooked module, hooking module,
        /// description) and prints them in that same order.
        /// </summary>
        public static object GetHooksItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string hookedFunc = row.Row["Summary1"] as string;
                string hookedModule = row.Row["Summary2"] as string;
                string hookingMoudle = row.Row["Summary3"] as string;
                string description = row.Row["Summary4"] as string;

                summaryItem = string.Format("Hooked Function: {0}   Hooked Module: {1}   Hooking Module: {2}   Description: {3}", hookedFunc, hookedModule, hookingMoudle, description);
            }
            return summaryItem;
        }

        /// <summary>
        /// Maps Summary1 to Summary5 onto name, descriptive name, path, arguments and status.
        /// Argument order matches column order, and empty cells print as blank fields.
        /// </summary>
        public static object GetServicesItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;
                string displayName = row.Row["Summary2"] as string;
                string path = row.Row["Summary3"] as string;
                string args = row.Row["Summary4"] as string;
                string status = row.Row["Summary5"] as string;

                summaryItem = string.Format("Name: {0}   Descriptive Name: {1}   Path: {2}   Args: {3}   Status: {4}", name, displayName, path, args, status);
            }
            return summaryItem;
        }

        /// <summary>
        /// Summary1 is printed as the route destination, followed by the interface, gateway and
        /// type from the next three columns.
        /// </summary>
        public static object GetRouteItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string route = row.Row["Summary1"] as string;
                string intf = row.Row["Summary2"] as string;
                string gateway = row.Row["Summary3"] as string;
                string type = row.Row["Summary4"] as string;

                summaryItem = string.Format("Destination: {0}   Interface: {1}   Gateway: {2}   Type: {3}", route, intf, gateway, type);
            }
            return summaryItem;
        }

        /// <summary>
        /// Prints the IP address, physical address and cache type from Summary1 to Summary3.
        /// </summary>
        public static object GetArpItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string ip = row.Row["Summary1"] as string;
                string mac = row.Row["Summary2"] as string;
                string type = row.Row["Summary3"] as string;

                summaryItem = string.Format("IP Address: {0}   Physical Address: {1}   Cache Type: {2}", ip, mac, type);
            }
            return summaryItem;
        }

        /// <summary>
        /// Five text columns describe how an entry persists. Any of them may be empty, which prints
        /// as a blank field after its label.
        /// </summary>
        public static object GetPersistenceItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string type = row.Row["Summary1"] as string;
                string reg = row.Row["Summary2"] as string;
                string file = row.Row["Summary3"] as string;
                string svcName = row.Row["Summary4"] as string;
                string svcPath = row.Row["Summary5"] as string;

                summaryItem = string.Format("Persistence Type: {0}   Registry Path: {1}   File Path: {2}   Service Name: {3}   Service Path: {4}", type, reg, file, svcName, svcPath);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a DNS lookup event from the host, the process name and the process ID.
        /// </summary>
        public static object GetDnsAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string host = row.Row["Summary1"] as string;
                string process = row.Row["Summary2"] as string;
                // Unboxing with 'as long?' succeeds only when the cell holds a boxed long. An int
                // cell yields null, so the second read as int? is tried and widened to long. A
                // DBNull cell fails both reads, and the PID prints as empty text. The same
                // two-step read is used by the agent-event formatters below.
                long? pid = row.Row["UniquePID1"] as long?;
                if (pid == null)
                {
                    pid = row.Row["UniquePID1"] as int?;
                }

                // Output order differs from column order: host (Summary1), then PID, then the
                // process from Summary2.
                summaryItem = string.Format("Host: {0}   PID: {1}   Process: {2}", host, pid, process);
            }
            return summaryItem;
        }

        /// <summary>
        /// Ignores item entirely and returns fixed text, even when item is null.
        /// </summary>
        public static object GetOtherAgentEventItemSummaryTemplatedValue(object item)
        {
            return "Unrecognized Agent Event: Summary is not available";
        }

        /// <summary>
        /// Formats an image-load event. The column positions differ from the order in which the
        /// fields are printed.
        /// </summary>
        public static object GetImageAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string imgPath = row.Row["Summary1"] as string;
                long? pid = row.Row["UniquePID1"] as long?;
                if (pid == null)
                {
                    pid = row.Row["UniquePID1"] as int?;
                }

                string process = row.Row["Summary3"] as string;
                string imageType = row.Row["Summary2"] as string;

                string user = row.Row["UniqueUsername"] as string;
                // The parent PID is read only as long?, with no int retry, so a cell holding any
                // other type prints as empty.
                long? parentPid = row.Row["UniquePID2"] as long?;

                // Because the placeholders are reordered, the output reads PID, Process
                // (Summary3), Path (Summary1), User, Image Type (Summary2), Parent PID.
                summaryItem = string.Format("PID: {0}   Process: {3}   Path: {1}   User: {2}   Image Type: {4}   Parent PID: {5}", pid, imgPath, user, process, imageType, parentPid);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a process event. The process name comes from Summary4 and the action from
        /// Summary3, and both are printed ahead of the PID.
        /// </summary>
        public static object GetProcessAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string procName = row.Row["Summary4"] as string;
                string action = row.Row["Summary3"] as string;

                long? pid = row.Row["UniquePID1"] as long?;
                if (pid == null)
                {
                    pid = row.Row["UniquePID1"] as int?;
                }

                string path = row.Row["Summary1"] as string;
                string user = row.Row["UniqueUsername"] as string;
                string startTime = row.Row["Summary5"] as string;
                string md5 = row.Row["Summary6"] as string;
                // As in the image-load formatter, the parent PID is read only as a boxed long.
                long? parentPid = row.Row["UniquePID2"] as long?;
                string parentPath = row.Row["Summary2"] as string;

                // Argument order matches the label order. Summary2 appears last, as the parent
                // path, and Summary6 is printed as MD5.
                summaryItem = string.Format("Process: {0}   Action: {1}   PID: {2}   Path: {3}   User: {4}   Start Time: {5}   MD5: {6}   Parent PID: {7}   Parent Path: {8}", procName, action, pid, path, user, startTime, md5, parentPid, parentPath);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a URL monitor event. The request details come from Summary1 to Summary6, and the
        /// process details from Summary7, NormalizedPath and UniqueUsername.
        /// </summary>
        public static object GetUrlMonitorAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                long? pid = row.Row["UniquePID1"] as long?;
                if (pid == null)
                {
                    pid = row.Row["UniquePID1"] as int?;
                }

                string process = row.Row["Summary7"] as string;
                string path = row.Row["NormalizedPath"] as string;
                string host = row.Row["Summary1"] as string;
                string url = row.Row["Summary2"] as string;
                string method = row.Row["Summary3"] as string;
                string localPort = row.Row["Summary4"] as string;
                string userAgent = row.Row["Summary5"] as string;
                string remote = row.Row["Summary6"] as string;
                string user = row.Row["UniqueUsername"] as string;

                // The printed order is method, host, URL, remote, local port, user agent, PID,
                // process, path and user, which differs from the column order above.
                summaryItem = string.Format("Method: {0}   Host: {1}   URL: {2}   Remote: {3}   Local Port: {4}   User Agent: {5}   PID: {6}   Process: {7}   Path: {8}   User: {9}", method, host, url, remote, localPort, userAgent, pid, process, path, user);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a network redirect event, with defaults for empty addresses and protocol.
        /// </summary>
        public static object GetNetAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string remote = row.Row["Summary1"] as string;
                if (string.IsNullOrEmpty(remote))
                {
                    remote = "0.0.0.0";
                }

                string local = row.Row["Summary2"] as string;
                if (string.IsNullOrEmpty(local))
                {
                    local = "0.0.0.0";
                }

                // An empty protocol becomes "[N/A]". The process name from Summary4 has no default
                // and may print blank.
                string protocol = row.Row["Summary3"] as string;
                if (string.IsNullOrEmpty(protocol))
                {
                    protocol = "[N/A]";
                }

                long? pid = row.Row["UniquePID1"] as long?;
                if (pid == null)
                {
                    pid = row.Row["UniquePID1"] as int?;
                }

                string proc = row.Row["Summary4"] as string;
                summaryItem = string.Format("Remote: {0}   Local: {1}   Protocol: {2}   PID: {3}   Process: {4}", remote, local, protocol, pid, proc);
            }
            return summaryItem;
        }

        /// <summary>
        /// Prints only Summary1, under the Address label.
        /// </summary>
        public static object GetAddressAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string address = row.Row["Summary1"] as string;
                
                summaryItem = string.Format("Address: {0}", address);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a registry key event from the path, value type, value, PID, process and original
        /// path.
        /// </summary>
        public static object GetRegAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string path = row.Row["Summary1"] as string;
                string type = row.Row["Summary2"] as string;
                string val = row.Row["Summary3"] as string;
                long? pid = row.Row["UniquePID1"] as long?;
                if (pid == null)
                {
                    pid = row.Row["UniquePID1"] as int?;
                }

                string proc = row.Row["Summary4"] as string;
                string origPath = row.Row["Summary5"] as string;

                // The separators vary between one and two spaces, so the exported text does not
                // line up with the other formatters.
                summaryItem = string.Format("Path: {0} Value Type: {1}  Value: {2} PID: {3} Process: {4} Original Path: {5}", path, type, val, pid, proc, origPath);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a file write event. All values are printed as stored text; none are converted.
        /// </summary>
        public static object GetFileAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            HexConverter hexConverter = new HexConverter();
            FormattedByteSizeConverter bytesConverter = new FormattedByteSizeConverter();
            bytesConverter.ShowInBytes = false;
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string path = row.Row["Summary1"] as string;
                string txtData = row.Row["Summary2"] as string;
                string writes = row.Row["Summary3"] as string;
                string sizeString = row.Row["Summary4"] as string;
                string md5 = row.Row["Summary5"] as string;
                long? pid = row.Row["UniquePID1"] as long?;
                if (pid == null)
                {
                    pid = row.Row["UniquePID1"] as int?;
                }

                string proc = row.Row["Summary6"] as string;

                // The {5} placeholder puts the write count (Summary3) between Text Data and Size.
                // The output order is therefore path, text data, writes, size, MD5, PID and
                // process.
                summaryItem = string.Format("Path: {0}  Text Data: {1}  # Writes: {5}  Size in Bytes: {2}  MD5Sum: {3}  PID: {4}  Process: {6}", path, txtData, sizeString, md5, pid, writes, proc);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a file entry from its path, MD5 and user.
        /// </summary>
        public static object GetFileItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string path = row.Row["Summary1"] as string;

                string md5 = row.Row["Summary2"] as string;
                // An empty MD5 prints as "[N/A]" instead of a blank field.
                if (string.IsNullOrEmpty(md5))
                {
                    md5 = "[N/A]";
                }

                // The user stays an object rather than a string, so a cell of any type is printed
                // through its ToString. DBNull prints as empty text.
                object user = row.Row["UniqueUsername"];

                summaryItem = string.Format("Path: {0}   MD5: {1}   User: {2}", path, md5, user);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a process entry from its name, PID, path, arguments and user.
        /// </summary>
        public static object GetProcessItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string pName = row.Row["Summary1"] as string;
                // Only a boxed long is read here. Any other cell, including DBNull, leaves pid
                // null, and the ternary below prints 0 in its place.
                long? pid = row.Row["UniquePID1"] as long?;
                string path = row.Row["Summary2"] as string;
                string args = row.Row["Summary3"] as string;
                string user = row.Row["UniqueUsername"] as string;
                // An empty user prints as "[Not Available]".
                if (string.IsNullOrEmpty(user))
                {
                    user = "[Not Available]";
                }

                // The Name label has no space after its colon, unlike the other labels. For
                // example, "app" with PID 42 gives "Name:app   PID: 42 ...".
                summaryItem = string.Format("Name:{0}   PID: {1}   Path: {2}   Args: {3}   User: {4}", pName, pid.HasValue ? pid.Value : 0, path, args, user);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats an event log entry. Only the first line of a multi-line message is kept.
        /// </summary>
        public static object GetEventLogItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string type = row.Row["Summary2"] as string;
                string log = row.Row["Summary3"] as string;
                string src = row.Row["Summary4"] as string;
                string msg = row.Row["Summary1"] as string;
                // The default is applied before Contains runs, so msg is never null when it is
                // searched.
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "[Not Available]";
                }
                // Keeps only the text before the first carriage return. For example, "Disk
                // full\r\nDetails" becomes "Disk full". A message broken only by "\n" contains no
                // "\r\n", so it is kept whole.
                if (msg.Contains("\r\n"))
                {
                    msg = msg.Split('\r')[0];
                }

                // An empty user prints as "[Not Available]", as in the other formatters that read
                // UniqueUsername.
                string user = row.Row["UniqueUsername"] as string;
                if (string.IsNullOrEmpty(user))
                {
                    user = "[Not Available]";
                }

                summaryItem = string.Format("Message: {0}   Type: {1}   Log: {2}   Source: {3}   User: {4}", msg, type, log, src, user);
            }
            return summaryItem;
        }


        /// <summary>
        /// Formats a scheduled task. The MD5 and creator get placeholder text when empty; the name
        /// and status do not.
        /// </summary>
        public static object GetTaskItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;
                string status = row.Row["Summary2"] as string;
                string md5 = row.Row["Summary3"] as string;
                if (string.IsNullOrEmpty(md5))
                {
                    md5 = "[N/A]";
                }

                string creator = row.Row["Summary4"] as string;
                if (string.IsNullOrEmpty(creator))
                {
                    creator = "[Not Available]";
                }

                summaryItem = string.Format("Name: {0}   Status: {1}   MD5: {2}   Creator: {3}", name, status, md5, creator);
            }
            return summaryItem;
        }

        

        /// <summary>
        /// Summary1 is printed under the Host label and Summary2 under Name. The record type comes
        /// from Summary3.
        /// </summary>
        public static object GetDnsItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string info = row.Row["Summary1"] as string;
                string name = row.Row["Summary2"] as string;
                string type = row.Row["Summary3"] as string;
                
                summaryItem = string.Format("Host: {0}   Name: {1}   Type: {2}", info, name, type);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a browser form-history entry from the field name, value, type, browser and user.
        /// </summary>
        public static object GetFormHistoryItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;
                string value = row.Row["Summary2"] as string;
                string type = row.Row["Summary3"] as string;
                // Joins Summary4 with Summary5 in parentheses. For example, "A" and "B" give "A
                // (B)". Concatenation treats null as empty, so two missing cells give " ()".
                string browser = (row.Row["Summary4"] as string) + " (" + (row.Row["Summary5"] as string) + ")";
                string user = row.Row["UniqueUsername"] as string;
                if (string.IsNullOrEmpty(user))
                {
                    user = "[Not Available]";
                }                

                // The {4} placeholder moves the value (Summary2) to second place, right after the
                // field name.
                summaryItem = string.Format("Field: {0}   Value: {4}   Type: {1}   Browser: {2}   User: {3}", name, type, browser, user, value);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a cookie entry using the same browser and user handling as the form-history
        /// formatter.
        /// </summary>
        public static object GetCookieHistoryItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;
                string value = row.Row["Summary2"] as string;
                string path = row.Row["Summary3"] as string;
                string browser = (row.Row["Summary4"] as string) + " (" + (row.Row["Summary5"] as string) + ")";
                string user = row.Row["UniqueUsername"] as string;
                if (string.IsNullOrEmpty(user))
                {
                    user = "[Not Available]";
                }

                // The cookie value is printed second through {4}, although it is the last
                // argument.
                summaryItem = string.Format("Name: {0}   Value: {4}   Path: {1}   Browser: {2}   User: {3}", name, path, browser, user, value);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a download entry. The target comes from Summary2, and the type comes from
        /// Summary3.
        /// </summary>
        public static object GetFileDownloadHistoryItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string url = row.Row["Summary1"] as string;
                string target = row.Row["Summary2"] as string;
                string type = row.Row["Summary3"] as string;
                string browser = (row.Row["Summary4"] as string) + " (" + (row.Row["Summary5"] as string) + ")";
                string user = row.Row["UniqueUsername"] as string;
                if (string.IsNullOrEmpty(user))
                {
                    user = "[Not Available]";
                }

                // The target is printed second through {4}, and the type follows it.
                summaryItem = string.Format("URL: {0}   Target: {4}   Type: {1}   Browser: {2}   User: {3}", url, type, browser, user, target);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a URL history entry. The title comes from Summary2 and the type from Summary3.
        /// </summary>
        public static object GetUrlHistoryItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string url = row.Row["Summary1"] as string;
                string type = row.Row["Summary3"] as string;
                string title = row.Row["Summary2"] as string;
                string browser = (row.Row["Summary4"] as string) + " (" + (row.Row["Summary5"] as string) + ")";
                string user = row.Row["UniqueUsername"] as string;
                if (string.IsNullOrEmpty(user))
                {
                    user = "[Not Available]";
                }

                // The format starts with a leading space and prints the type first. For example,
                // type "T" and URL "U" start the output with " Type: T  URL: U".
                summaryItem = string.Format(" Type: {1}  URL: {0}  Title: {4}   Browser: {2}   User: {3}", url, type, browser, user, title);
            }
            return summaryItem;
        }

        /// <summary>
        /// Prints the name and description of a system restore entry from Summary1 and Summary2.
        /// </summary>
        public static object GetSysRestoreItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;
                string desc = row.Row["Summary2"] as string;
                
                summaryItem = string.Format("Name: {0}   Description: {1}", name, desc);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a volume. A missing name is replaced, and the mounted flag is parsed from text.
        /// </summary>
        public static object GetVolumesItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string drive = row.Row["Summary1"] as string;
                string name = row.Row["Summary2"] as string;
                if (string.IsNullOrEmpty(name))
                {
                    name = "[Not Available]";
                }

                string fs = row.Row["Summary3"] as string;
                string drivetype = row.Row["Summary4"] as string;
                string path = row.Row["Summary5"] as string;
                bool result = false;
                bool isMounted = false;
                // isMounted becomes true only when Summary6 parses as boolean true. bool.TryParse
                // ignores case and surrounding whitespace. Unparsable, empty or "false" text all
                // leave it false, and the flag prints as "True" or "False".
                if (bool.TryParse(row.Row["Summary6"] as string, out result))
                {
                    if (result)
                    {
                        isMounted = result;
                    }
                }

                summaryItem = string.Format("Drive: {0}   Name: {1}   File System: {2}   Type: {3}   Device Path: {4}   Mounted: {5}", drive, name, fs, drivetype, path, isMounted);
            }
            return summaryItem;
        }

        /// <summary>
        /// The execution count is printed as the raw text of Summary3, with no numeric parsing.
        /// </summary>
        public static object GetPrefetchItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string file = row.Row["Summary1"] as string;
                string path = row.Row["Summary2"] as string;
                string exe = row.Row["Summary3"] as string;

                summaryItem = string.Format("Name: {0}   Path: {1}   Times Executed: {2}", file, path, exe);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a network port entry. The process and path parts are added only when present.
        /// </summary>
        public static object GetPortsItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string remote = row.Row["Summary1"] as string;
                if (string.IsNullOrEmpty(remote))
                {
                    remote = "0.0.0.0";
                }

                string local = row.Row["Summary2"] as string;
                if (string.IsNullOrEmpty(local))
                {
                    local = "0.0.0.0";
                }

                string protocol = row.Row["Summary3"] as string;
                string state = row.Row["Summary4"] as string;
                
                // The PID comes from Summary5 here, not from UniquePID1, and is read only as a
                // boxed long. Anything else prints as 0 inside the process part.
                long? pid = row.Row["Summary5"] as long?;
                string process = row.Row["Summary6"] as string;
                // The process part is built first and then dropped when the process name is empty.
                // In that case the PID is left out of the output as well.
                string procStr = string.Format("Name: {0} ({1})", process, pid.HasValue ? pid.Value : 0);
                if (string.IsNullOrEmpty(process))
                {
                    procStr = string.Empty;
                }

                string path = row.Row["Summary7"] as string;
                // The path part gets a three-space prefix only when a process part exists. Process
                // "app" and path "p" give "Name: app (4)   Path: p", while a missing process gives
                // just "Path: p".
                string pathStr = string.Format("{1}Path: {0}", path, string.IsNullOrEmpty(process) ? string.Empty : "   ");
                if (string.IsNullOrEmpty(path))
                {
                    pathStr = string.Empty;
                }

                summaryItem = string.Format("Remote: {0} Local: {1}  Protocol: {2}   State: {3}   {4}{5}", remote, local, protocol, state, procStr, pathStr);
            }
            return summaryItem;
        }

        /// <summary>
        /// Prints the machine, domain, OS and bitness text from Summary1 to Summary4, with no
        /// defaults.
        /// </summary>
        public static object GetSysInfoItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string machine = row.Row["Summary1"] as string;
                string domain = row.Row["Summary2"] as string;
                string os = row.Row["Summary3"] as string;
                string bitness = row.Row["Summary4"] as string;

                summaryItem = string.Format("Machine: {0}   Domain: {1}   OS: {2}   Bitness: {3}", machine, domain, os, bitness);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a user account. Three flags are parsed from text, and a missing group list is
        /// replaced.
        /// </summary>
        public static object GetUserItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string name = row.Row["Summary1"] as string;

                bool result = false;
                bool isDisabled = false;
                // Each flag starts false and becomes true only when its column parses as boolean
                // true. Summary3 holds the disabled flag, Summary4 the password-required flag and
                // Summary5 the locked-out flag. One result variable is reused for all three
                // parses.
                if (bool.TryParse(row.Row["Summary3"] as string, out result))
                {
                    if (result)
                    {
                        isDisabled = result;
                    }
                }

                bool pwReq = false;
                if (bool.TryParse(row.Row["Summary4"] as string, out result))
                {
                    if (result)
                    {
                        pwReq = result;
                    }
                }

                bool lockout = false;
                if (bool.TryParse(row.Row["Summary5"] as string, out result))
                {
                    if (result)
                    {
                        lockout = result;
                    }
                }

                // Groups are read from Summary2, after the flags, and an empty value prints as
                // "[Not Available]".
                string groups = row.Row["Summary2"] as string;
                if (string.IsNullOrEmpty(groups))
                {
                    groups = "[Not Available]";
                }

                summaryItem = string.Format("Name: {0}   Groups: {1}   Disabled: {2}   Password Required: {3}   Locked Out: {4}", name, groups, isDisabled, pwReq, lockout);
            }
            return summaryItem;
        }

        /// <summary>
        /// Formats a registry value. The value is hidden or replaced depending on the type string.
        /// </summary>
        public static object GetRegistryItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                string path = row.Row["Summary1"] as string;
                string type = row.Row["Summary2"] as string;
                string user = row.Row["UniqueUsername"] as string;
                if (string.IsNullOrEmpty(user))
                {
                    user = "[Not Available]";
                }
                string val = row.Row["Summary3"] as string;
                // An empty value becomes "[Not Available]" first. The binary check below then
                // overrides it, so REG_BINARY always shows "[Binary]".
                if (string.IsNullOrEmpty(val))
                {
                    val = "[Not Available]";
                }

                if (type == "REG_BINARY")
                {
                    val = "[Binary]";
                }

                // These type names are compared exactly, including case. For them the Value field
                // is left out entirely, giving just the path, type and user.
                if (type == "REG_FULL_RESOURCE_DESCRIPTOR" || type == "REG_KEY" || type == "REG_RESOURCE_REQUIREMENTS_LIST" || type == "REG_RESOURCE_LIST")
                {
                    summaryItem = string.Format("Path: {0}   Type: {1}   User: {2}", path, type, user);
                }
                else
                {
                    // Placeholder {3} puts the value ahead of the user, even though it is the last
                    // argument.
                    summaryItem = string.Format("Path: {0}   Type: {1}   Value: {3}   User: {2}", path, type, user, val);
                }
            }
            return summaryItem;
        }
        
        /// <summary>
        /// This formatter is private and is reached only through the ExploitAlertsAgentEvents case
        /// of the dispatcher.
        /// </summary>
        private static object GetExploitAlertsAgentEventItemSummaryTemplatedValue(object item)
        {
            object summaryItem = "No Summary Template Available";
            DataRowView row = item as DataRowView;
            if (row != null)
            {
                long? pid = row.Row["UniquePID1"] as long?;
                if (pid == null)
                {
                    pid = row.Row["UniquePID1"] as int?;
                }

                // Unlike the image-load and process formatters, the parent PID here also gets the
                // int? fallback, so an int cell prints as a number.
                long? parentPid = row.Row["UniquePID2"] as long?;
                if (parentPid == null)
                {
                    parentPid = row.Row["UniquePID2"] as int?;
                }

                string prog = row.Row["Summary2"] as string;

                // The program name from Summary2 is printed first, followed by the PID and parent
                // PID. A PID that is neither long nor int prints as empty.
                summaryItem = string.Format("Process: {0}   PID: {1}   Parent Pid: {2}", prog, pid, parentPid);
            }
            return summaryItem;
        }
    }
}
