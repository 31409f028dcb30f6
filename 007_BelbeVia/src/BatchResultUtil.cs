using System.IO;
using System.Linq;
using ElleRia.Utils;
using System;
using BelbeVia.Data;

namespace BelbeVia
{
    public class BatchResultUtil
    {
        /// <summary>
        /// this function retrieves the path to the module info from the audit
        /// </summary>
        /// <param name="auditLocation"></param>
        /// <returns></returns>
        public static string GetModuleInfoPath(string auditLocation)
        {
            string[] files = Directory.GetFiles(auditLocation);

            // find the module info path
            string moduleInfoFile = string.Empty;
            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                // The first match in directory order wins. Batch result files whose names contain
                // "ISSUE" are skipped, and the check ignores case. The AND in the manifest test
                // binds tighter than the ORs, so both the prefix and the extension must match.
                if ((fileInfo.Name.ToUpper().Contains("BATCHRESULT") && !fileInfo.Name.ToUpper().Contains("ISSUE")) || fileInfo.Name.ToUpper().Equals("MANIFEST.JSON") || fileInfo.Name.ToUpper().StartsWith("_MANIFEST") && fileInfo.Name.ToUpper().EndsWith(".JSON"))
                {
                    moduleInfoFile = file;
                    break;
                }
            }
            // Returns an empty string, not null, when nothing matches; callers should test for
            // empty.
            return moduleInfoFile;
        }
    }
}
