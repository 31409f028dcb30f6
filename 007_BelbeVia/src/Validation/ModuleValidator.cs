/*
 * Loads a module and rule configuration from an XML file beside the executing assembly, then
 * checks audit-result XML files against the XPath expressions configured for a chosen module.
 * ValidateAuditResults first collects the XML files from a file or directory path into AllDocs,
 * then runs each rule's params of the module through ValidateParam, which evaluates one expression
 * against every collected file. Errors are caught at each level and stored in ValidationException
 * and ErrorMessage, so a caller reads those after a false result. ProcessFiles must fill AllDocs
 * before RunTestCases reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using ElleRia.Utils;
using BelbeVia.Properties;
using Environment = System.Environment;

namespace BelbeVia.Validation
{
    public class ModuleValidator : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Holds the most recently recorded exception; nested failures arrive here wrapped, with
        /// the param-level cause as the inner exception.
        /// </summary>
        public Exception ValidationException { get; set; }

        public string ErrorMessage { get; set; }

        public ModuleValidators ModuleValidators { get; set; }

        /// <summary>
        /// Full paths of the .xml files found by the last ProcessFiles call; replaced, not appended
        /// to, on each call.
        /// </summary>
        public List<string> AllDocs { get; set; }

        public ModuleValidator()
        {

            // CodeBase is a URI string, so the directory part is turned back into a local file
            // path through Uri.LocalPath before the configured relative path is combined with it.
            Uri codeBaseUri = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase));
            var strPath = Path.Combine(codeBaseUri.LocalPath, Settings.Default.ValidationConfigFilePath);
            // Unlike the validation methods, initialization failures are not caught, so
            // construction throws when the configuration file is missing or defines no modules.
            InitializeValidation(strPath);
        }

        /// <summary>
        /// Each call overwrites the previous error, so the last caught exception in a chain of
        /// nested catches is the one kept.
        /// </summary>
        private void OnValidationError(Exception ex)
        {
            ValidationException = ex;
            ErrorMessage = ex.Message;
        }

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this method instead of into it.
        /// </summary>
        [DebuggerStepThrough]
        public bool ValidateAuditResults(String auditResultPath, ValidationModules validationModule)
        {
            bool bSucceed;
            try
            {
                // Only ValidationException is cleared here; ErrorMessage keeps its previous text
                // until a new error is recorded.
                ValidationException = null;
                if (string.IsNullOrEmpty(auditResultPath))
                {
                    throw new ArgumentNullException("auditResultPath");
                }

                ProcessFiles(auditResultPath);
                bSucceed = RunTestCases(validationModule);
            }
            catch (Exception ex)
            {
                OnValidationError(ex);
                bSucceed = false;
            }
            return bSucceed;
        }

        [DebuggerStepThrough]
        private bool RunTestCases(ValidationModules validationModule)
        {
            bool bSucceed;
            try
            {
                if (AllDocs == null || AllDocs.Count == 0)
                {
                    throw new ApplicationException("No files to validate");
                }

                string module = Enum.GetName(typeof(ValidationModules), validationModule);
                if (ModuleValidators == null)
                {
                    throw new AccessViolationException("Module validator is not initialized");
                }

                // The enum value is matched to the configuration by its member name, not its
                // numeric value.
                Module moduleData = ModuleValidators.Modules[module];
                if (moduleData == null)
                {
                    throw new ApplicationException(string.Format("Module: {0} is not supported", module));
                }

                if (moduleData.Rules == null || moduleData.Rules.Count == 0)
                {
                    throw new ApplicationException(string.Format("No rules validate for module {0}", module));
                }

                foreach (ValidationRuleBase rule in moduleData.Rules)
                {
                    if (rule.Params == null || rule.Params.Count == 0)
                    {
                        throw new ApplicationException("No params to validate");
                    }

                    foreach (Param param in rule.Params)
                    {
                        // A param with no value ends the whole run with false at once, skipping
                        // the remaining params and rules and recording no error.
                        if (param.Value == null)
                        {
                            return false;
                        }

                        if (!ValidateParam(param.Value, param.Condition))
                        {
                            // ValidateParam has already stored its cause in ValidationException,
                            // so it becomes the inner exception here; the catch below then records
                            // this wrapper in its place.
                            throw new ApplicationException(String.Format("Validation failed.{0}Error: {1}", Environment.NewLine, param.Message), ValidationException);
                        }
                    }
                }
                bSucceed = true;
            }
            catch (Exception ex)
            {
                OnValidationError(ex);
                bSucceed = false;
            }

            return bSucceed;
        }

        [DebuggerStepThrough]
        private bool ValidateParam(string strExpression, ValidationCondition condition)
        {
            bool succeed;
            try
            {
                if (string.IsNullOrEmpty(strExpression))
                {
                    throw new ApplicationException("Param value is empty");
                }

                // Stays false unless a None check passes, so an AtleastOne expression that matches
                // in no file falls through to a false result.
                bool bNoneSucceed = false;
                foreach (string file in AllDocs)
                {
                    if (!File.Exists(file))
                    {
                        throw new ApplicationException(string.Format("{0} does not exist", file));
                    }

                    XPathDocument doc;
                    // DTDs are parsed, but with no resolver no external DTD or entity is fetched.
                    var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(file, readerSettings))
                    {
                        doc = new XPathDocument(reader);
                    }
                    if (doc == null)
                    {
                        throw new ApplicationException(string.Format("Cannot load {0}", file));
                    }

                    XPathNavigator navigator = doc.CreateNavigator();
                    if (navigator == null)
                    {
                        throw new ApplicationException(string.Format("Cannot create navigator for loading: {0}", file));
                    }

                    // The expression is compiled for each file; an invalid XPath throws here and
                    // is recorded by the catch below.
                    XPathNodeIterator xPathNodeIterator = navigator.Select(strExpression);
                    // With files A, B, C and AtleastOne matching only in B, the method returns
                    // true after loading A and B; with None and a match only in C, A and B pass
                    // and C throws, giving false.
                    switch (condition)
                    {
                        case (ValidationCondition.AtleastOne):
                            if (xPathNodeIterator != null && xPathNodeIterator.Count > 0)
                            {
                                return true;
                            }
                            break;
                        case (ValidationCondition.None):
                            if (xPathNodeIterator == null || xPathNodeIterator.Count == 0)
                            {
                                bNoneSucceed = true;
                            }
                            else
                            {
                                throw new ApplicationException(
                                    String.Format("\"{0}\" failed for \"{1}\"",
                                                    strExpression, file));
                            }
                            break;
                        default:
                            return false;
                    }
                }
                succeed = bNoneSucceed;
            }
            catch (Exception ex)
            {
                OnValidationError(ex);
                succeed = false;
            }

            return succeed;
        }

        private void InitializeValidation(string strPath)
        {
            if (!File.Exists(strPath))
            {
                throw new ApplicationException(string.Format("Initialization failed. File: {0} does not exist", strPath));
            }

            // Replaces any earlier configuration; the checks below reject a null result or a
            // configuration with an empty module list.
            ModuleValidators = XmlUtils.Deserialize<ModuleValidators>(strPath);
            if (ModuleValidators == null)
            {
                throw new ApplicationException(string.Format(" Failed to initialize validator using {0}", strPath));
            }

            if (ModuleValidators.Modules == null || ModuleValidators.Modules.Count == 0)
            {
                throw new ApplicationException("No validator is configured", ValidationException);
            }
        }

        [DebuggerStepThrough]
        private void ProcessFiles(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException();
            }
            string[] strFilesArray = null;

            // Throws for a path that does not exist, which ValidateAuditResults catches and
            // records.
            var attr = File.GetAttributes(path);
            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
            {
                if (!Directory.Exists(path))
                {
                    throw new ApplicationException(string.Format("Path: {0}, does not exist", path));
                }

                // Lists only files directly in the directory, not in subdirectories.
                strFilesArray = Directory.GetFiles(path);
                if (strFilesArray == null)
                {
                    throw new ApplicationException(string.Format("Path: {0} is not a valid directory", path));
                }

                if (strFilesArray.Length == 0)
                {
                    throw new ApplicationException(string.Format("Directory: {0} is empty", path));
                }
            }
            else
            {
                // A path that is not a directory is treated as a single file, with the same
                // extension filter below.
                strFilesArray = new[] {path};
            }

            AllDocs = new List<string>();
            foreach (string file in strFilesArray)
            {
                if (!File.Exists(file))
                {
                    throw new ApplicationException(string.Format("File: {0} does not exist", file));
                }
                // Upper-casing makes the extension test case-insensitive, e.g. "report.Xml" gives
                // ".XML".
                var strFileName = Path.GetFileName(file).ToUpper();
                if (string.IsNullOrEmpty(strFileName))
                {
                    continue;
                }

                var strExtension = Path.GetExtension(strFileName);
                // Files of other types are skipped without error, so a directory holding no .xml
                // files leaves AllDocs empty and RunTestCases then fails with "No files to
                // validate".
                if (strExtension.Equals(".XML"))
                {
                    // IsValidXmlFile records its parse exception before returning false, which is
                    // why the message below can read ValidationException.
                    if (!IsValidXmlFile(file))
                    {
                        throw new ApplicationException(String.Format("File: {0} is not a valid xml. Error:{1}", file, ValidationException.Message), ValidationException);
                    }
                    AllDocs.Add(file);
                }
            }
        }

        [DebuggerStepThrough]
        private bool IsValidXmlFile(string file)
        {
            try
            {
                // A full load is used only as a well-formedness check; the document is discarded
                // afterward.
                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(file);
            }
            catch (Exception ex)
            {
                OnValidationError(ex);
                return false;
            }
            return true;
        }

        #region Implemented Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            // The handler is copied to a local first so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var ev = PropertyChanged;
            if (ev != null)
            {
                ev(this, new PropertyChangedEventArgs(property));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            // Same local-copy pattern as OnPropertyChanged, raised before a property value changes
            // rather than after.
            var ev = PropertyChanging;
            if (ev != null)
            {
                ev(this, new PropertyChangingEventArgs(property));
            }
        }
        #endregion

    }
}
