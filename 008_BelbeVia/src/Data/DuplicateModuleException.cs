/*
 * An exception that gathers duplicate module names found in three sources: a manifest, an audit
 * configuration and audit results files, each paired with its path. GetErrorMessage builds one
 * indented, multi-line report from the lists that hold entries. It does not override
 * Exception.Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelbeVia.Data
{
    public class DuplicateModuleException : Exception
    {
        public string ManifestInfoPath { get; set; }

        /// <summary>
        /// The lists start empty so callers can Add without creating them first. The setters can
        /// still replace a list with null, and GetErrorMessage tolerates that.
        /// </summary>
        private List<string> duplicateModulesInManifest = new List<string>();
        public List<string> DuplicateModulesInManifest
        {
            get { return duplicateModulesInManifest; }
            set { duplicateModulesInManifest = value; }
        }

        public string AuditConfigPath { get; set; }

        private List<string> duplicateModulesInAuditConfig = new List<string>();
        public List<string> DuplicateModulesInAuditConfig
        {
            get { return duplicateModulesInAuditConfig; }
            set { duplicateModulesInAuditConfig = value; }
        }

        public string AuditResultsPath { get; set; }

        private List<string> duplicateModulesInFiles = new List<string>();
        public List<string> DuplicateModulesInFiles
        {
            get { return duplicateModulesInFiles; }
            set { duplicateModulesInFiles = value; }
        }

        /// <summary>
        /// Each non-null, non-empty list produces a tab-indented header that names its path,
        /// followed by one double-tab line per entry. An empty string means nothing was recorded.
        /// For example, manifest entries A and B give a header line, then lines for A and B, then a
        /// blank line.
        /// </summary>
        public string GetErrorMessage()
        {
            string errorMessage = string.Empty;
            StringBuilder sb = new StringBuilder();
            if ((DuplicateModulesInManifest != null) && (DuplicateModulesInManifest.Count > 0))
            {
                sb.Append(string.Format("\tFollowing duplicate module(s) found in \"{0}\"{1}", ManifestInfoPath, Environment.NewLine));
                foreach (string term in DuplicateModulesInManifest)
                {
                    sb.Append(string.Format("\t\t{0}{1}", term, Environment.NewLine));
                }
                sb.Append(Environment.NewLine);
            }
            if ((DuplicateModulesInAuditConfig != null) && (DuplicateModulesInAuditConfig.Count > 0))
            {
                sb.Append(string.Format("\tFollowing duplicate module(s) found in \"{0}\"{1}", AuditConfigPath, Environment.NewLine));
                foreach (string term in DuplicateModulesInAuditConfig)
                {
                    sb.Append(string.Format("\t\t{0}{1}", term, Environment.NewLine));
                }
                sb.Append(Environment.NewLine);
            }
            // This last section adds no trailing blank line after its entries.
            if ((DuplicateModulesInFiles != null) && (DuplicateModulesInFiles.Count > 0))
            {
                sb.Append(string.Format("\tFollowing duplicate files found in \"{0}\"{1}", AuditResultsPath, Environment.NewLine));
                foreach (string term in DuplicateModulesInFiles)
                {
                    sb.Append(string.Format("\t\t{0}{1}", term, Environment.NewLine));
                }
            }
            errorMessage = sb.ToString();
            return errorMessage;
        }
    }
}
