/*
 * Runs the check command: it gathers one or more IOC files, reads each through IocReader with
 * optional XML Schema validation and, when term files are given, compares every indicator item's
 * search term against one merged term list. InnerExecute drives the per-file loop, while
 * xrs_ValidationEventHandler gathers validation events into validationMessages under the current
 * IocUri. WriteValidationMessages then reports them after the file is read, first letting
 * AnnotateKnownExceptions mark known schema quirks as suppressed. Totals and the distinct unknown
 * terms are printed at the end, and the number of files that failed to read becomes the command
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;
using ElleRia.Utils;
using Quarizo.Model;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Quarizo.Commands
{
    [CommandLineCommandAttribute("check", Usage = "Checks an ioc file is valid, check its terms against one or more iocterms files")]
    public class CheckIocCommand : CommandLineCommandBase
    {

        [CommandLineParameterAttribute("ioc", Usage = "URI or path to an .ioc file to check.")]
        public string IocUri { get; set; }

        [CommandLineParameterAttribute("iocdir", Usage = "Path to a directory of .ioc files to check.")]
        public string IocDir { get; set; }

        /// <summary>
        /// Can be given more than once; every listed file is merged into a single term list before
        /// any IOC file is checked, so a term defined in any of them counts as known.
        /// </summary>
        [CommandLineParameterAttribute("terms", AllowMultiple=true, Usage = "URI or path to an .iocterms file containing ioc terms to check against")]
        public string [] TermsPath { get; set; }

        /// <summary>
        /// Used twice: as the search pattern when scanning iocdir, and, with its asterisks removed,
        /// as a suffix that each file's extension must end with.
        /// </summary>
        [CommandLineParameterAttribute("iocpattern", AdvancedUsage="Specify a pattern for ioc files", DefaultValue="*.ioc")]
        public string IocPattern { get; set; }

        [CommandLineParameterAttribute("recurse", AdvancedUsage = "Recurse subdirectories when scanning for .ioc files")]
        public bool RecurseSubDirectories { get; set; }

        [CommandLineParameterAttribute("emptyxsd", AdvancedUsage = "Specifies an XML Schema file for nodes without a namespace", DefaultValue = @"Schemas\nonamespace.xsd")]
        public string EmptySchemaPath { get; set; }

        [CommandLineParameterAttribute("iocxsd", AdvancedUsage = "Specifies an XML Schema file for namespace http://schemas.quarizo.com/2010/ioc", DefaultValue = @"Schemas\ioc.xsd")]
        public string IocSchemaPath { get; set; }

        [CommandLineParameterAttribute("ioctrxsd", AdvancedUsage = "Specifies an XML Schema file for namespace http://schemas.quarizo.com/2010/ioc/TR/", DefaultValue = @"Schemas\ioc-tr.xsd")]
        public string IocTrSchemaPath { get; set; }

        [CommandLineParameterAttribute("xmldsigxsd", AdvancedUsage = "Specifies an XML Schema file for namespace http://www.w3.org/2000/09/xmldsig#", DefaultValue = @"Schemas\xmldsig-core-schema.xsd")]
        public string XmlDsigSchemaPath { get; set; }
        
        /// <summary>
        /// With this set the reader settings stay at their defaults, so no validation events are
        /// collected and WriteValidationMessages has nothing to report.
        /// </summary>
        [CommandLineParameterAttribute("noschemas", AdvancedUsage="When specified, skips validation against XSD schemas")]
        public bool NoSchemas { get; set; }
        
        /// <summary>
        /// Turns off AnnotateKnownExceptions, so errors it would mark as suppressed are printed as
        /// ordinary XML errors.
        /// </summary>
        [CommandLineParameterAttribute("nosuppress", AdvancedUsage="When specified no errors are suppressed (normally known limitations of certain schemas are suppressed for clarity)")]
        public bool NoSuppress { get; set; }

        /// <summary>
        /// Passed along with Password to every reader created, both for term files and for IOC
        /// files.
        /// </summary>
        [CommandLineFileParameterAttribute("user")]
        public string User { get; set; }

        [CommandLineFileParameterAttribute("pass")]
        public string Password { get; set; }

        [CommandLineParameterAttribute("iocxpath", AdvancedUsage = "xpath to select the ioc element from a .ioc exchange format file.", DefaultValue = "/resource/{0}:ioc")]
        public string IocXPath { get; set; }

        [CommandLineParameterAttribute("iocxpathprefix", AdvancedUsage = "default prefix used in xpath for ioc XML", DefaultValue = "mioc")]
        public string IocNamespacePrefix { get; set; }

        /// <summary>
        /// Appends every term from each URI's term list, in order; duplicates across files are
        /// kept, and FindMatchingTerm returns the first one that matches.
        /// </summary>
        protected virtual void MergeIocTermsSources(IList<IocTerm> terms, string[] uris)
        {
            foreach (string uri in uris)
            {
                using (var xr = XmlReaderUtils.CreateXmlReader(uri, User, Password, true))
                {
                    var newTerms = ReadIocTerms(xr);
                    foreach (IocTerm it in newTerms.Terms)
                    {
                        terms.Add(it);
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes a whole IocTermList from the reader, passing no extra types; callers use
        /// only its Terms.
        /// </summary>
        protected virtual IocTermList ReadIocTerms(System.Xml.XmlReader xr)
        {
            return (IocTermList) Xml.Deserialize(xr, typeof(IocTermList), new Type[0]);
        }

        /// <summary>
        /// Matches by exact, case-sensitive string equality between the term text and the item's
        /// search term, and returns null when nothing matches.
        /// </summary>
        protected virtual IocTerm FindMatchingTerm(IocIndicator.IndicatorItem item, IocTermList terms)
        {
            IocTerm term = terms.Terms.Find(i => i.Text == item.Context.SearchTerm);

            return term;
        }

        /// <summary>
        /// Walks the indicator tree depth first: each item of an indicator goes into either the
        /// missing or the used list, and then the same is done for its child indicators by
        /// recursion. A term is added once per matching item, so two items with the same search
        /// term put that term into usedTerms twice.
        /// </summary>
        protected virtual void CheckTerms(IEnumerable<IocIndicator> indicators, IocTermList terms, IList<IocIndicator.IndicatorItem> itemsWithMissingTerms, IList<IocTerm> usedTerms)
        {
            foreach (var indicator in indicators)
            {
                foreach (var i in indicator.IndicatorItems)
                {
                    var term = FindMatchingTerm(i, terms);
                    if (term == null)
                    {
                        itemsWithMissingTerms.Add(i);
                    }
                    else
                    {
                        usedTerms.Add(term);
                    }
                }

                CheckTerms(indicator.IocIndicators, terms, itemsWithMissingTerms, usedTerms);
            }
        }

        private IocReader iocReader = new IocReader();

        protected override void InnerExecute()
        {
            // The term list is built once and shared by every file checked below.
            var terms = new IocTermList();
            terms.Terms = new List<IocTerm>();

            if (TermsPath != null)
            {
                MergeIocTermsSources(terms.Terms, this.TermsPath);
            }
            var iocUris = new List<string>();
            
            // A single ioc URI takes precedence over iocdir; with neither given, the command stops
            // before reading anything.
            if (IocUri != null)
            {
                iocUris.Add(IocUri);
            }
            else if (IocDir != null)
            {
                // GetFiles returns the paths that match IocPattern and searches subdirectories
                // only when recurse is set.
                var udirs = Directory.GetFiles(IocDir, IocPattern, RecurseSubDirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                iocUris.AddRange(udirs);
            }
            else
            {
                throw new CommandLineException("Specify iocdir or ioc.");
            }

            var reader = new IocReader();
            reader.IocXPath = IocXPath;
            reader.IocNamespacePrefix = IocNamespacePrefix;

            // allUnknownTerms keeps each unknown search term once across all files; readCount
            // counts every listed path, including those skipped just below.
            var allUnknownTerms = new List<string>();
            int readCount = 0;
            int readHasUnkown = 0;
            int readErrors = 0;
            foreach (var uri in iocUris)
            {
                readCount++;
                // With the default pattern "*.ioc" the required suffix is ".ioc", so "a.ioc"
                // passes and "a.xml" is skipped; the check also applies to a single ioc URI.
                if (!Path.GetExtension(uri).EndsWith(IocPattern.Replace("*", string.Empty)))
                {
                    WriteLine(1, "Skipped {0} - does not match strict pattern {1}", uri, IocPattern);
                    continue;
                }
                // IocUri is overwritten with the current file because the validation handler and
                // WriteValidationMessages key their messages by it.
                IocUri = uri;
                // Settings are rebuilt for each file; when schemas are on, validationMessages is
                // replaced as well, so messages from the previous file are dropped.
                XmlReaderSettings settings = new XmlReaderSettings();
                if (!NoSchemas)
                {
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    var schemaset = new XmlSchemaSet();

                    settings.Schemas = schemaset;
                    schemaset.Add("http://schemas.quarizo.com/2010/ioc", IocSchemaPath);
                    schemaset.Add("http://schemas.quarizo.com/2010/ioc/TR/", IocTrSchemaPath);
                    schemaset.Add("http://www.w3.org/2000/09/xmldsig#", XmlDsigSchemaPath);
                    settings.CheckCharacters = true;
                    settings.ValidationType = ValidationType.Schema;
                    // ReportValidationWarnings sends warnings to the handler as well as errors;
                    // AllowXmlAttributes lets xml: attributes pass without a schema declaring
                    // them.
                    settings.ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.AllowXmlAttributes;
                    validationMessages = new Dictionary<string, List<ValidationEventArgs>>();
                    settings.ValidationEventHandler += new ValidationEventHandler(xrs_ValidationEventHandler);
                }
                using (var xr = XmlReaderUtils.CreateXmlReader(IocUri, User, Password, true, settings))
                {
                    try
                    {
                        // Validation runs while the reader is consumed, so by the time the
                        // messages are written next, the handler has already collected this file's
                        // events.
                        var indicator = reader.ReadIndicatorFromIocResource(xr);

                        WriteValidationMessages(IocUri);
                        if (TermsPath != null)
                        {
                            var unrecognizedItems = new List<IocIndicator.IndicatorItem>();
                            var usedTerms = new List<IocTerm>();
                            // Definition is the top-level indicator collection that CheckTerms
                            // recurses through.
                            CheckTerms(indicator.Definition, terms, unrecognizedItems, usedTerms);
                            if (Verbosity > 0 && unrecognizedItems.Count > 0)
                            {
                                WriteLine(1, "{0}: {1} unrecognized terms", IocUri, unrecognizedItems.Count);
                            }
                            foreach (var i in unrecognizedItems)
                            {
                                WriteLine(1, "  [{0}] {1}", i.UniqueIdentity, i.Context.SearchTerm);
                                WriteLine(2, "\t{0} \"{1}\"", i.Condition, i.Content.Content);
                                if (!allUnknownTerms.Contains(i.Context.SearchTerm))
                                {
                                    allUnknownTerms.Add(i.Context.SearchTerm);
                                }
                            }

                            // A file adds one to readHasUnkown however many unrecognized items it
                            // has.
                            if (unrecognizedItems.Count() > 0)
                            {
                                readHasUnkown++;
                            }

                            // Counts matched items, not distinct terms, and compares them with the
                            // size of the merged list.
                            WriteLine(3, "{0} terms used [{1} possible]", usedTerms.Count, terms.Terms.Count);

                        }
                    }
                    catch (Exception ex)
                    {
                        // An InvalidOperationException gets a detailed description that Describe
                        // builds from the file's text; any other exception is reported with its
                        // message. Either way the file counts as failed and the loop goes on to
                        // the next one.
                        if (ex is InvalidOperationException)
                        {
                            string xml = File.ReadAllText(IocUri);
                            string description = Describe.XmlSerializerInvalidOperationException(
                                ex as InvalidOperationException, xml);
                            WriteError(description);
                        }
                        else
                        {
                            WriteError("Error in {0}:\n\t{1}", IocUri, ex.Message);
                        }
                        readErrors++;
                    }
                }
            }

            WriteLine("{0} checked, {1} have unrecognized terms, {2} failed", readCount, readHasUnkown, readErrors);
            if (allUnknownTerms.Count > 0)
            {
                WriteError("WARNING: {0} Unrecognized Terms:", allUnknownTerms.Count);
                foreach (string term in allUnknownTerms)
                {
                    WriteError("  {0}", term);
                }
            }

            // Only read failures set the result, so zero means every file was read; unrecognized
            // terms and schema errors do not change it.
            Result = readErrors;
        }

        /// <summary>
        /// Marks a known schema error rather than removing it: it matches only a schema exception
        /// that names X509SerialNumber and wraps a FormatException about an invalid Integer. The
        /// explanation and a help link go into the exception's Data, which WriteValidationMessages
        /// checks to print a suppressed note in place of the error.
        /// </summary>
        protected virtual void AnnotateKnownExceptions(Exception ex)
        {
            if (NoSuppress) { return; }

            // Microsoft Limitation - http://lists.w3.org/Archives/Public/w3c-ietf-xmldsig/2001JanMar/0148.html
            // Not only is this not a problem withthe xml schema (cool, its their problem) but
            // it also must be a problem with the .net implementation.  EDIT: [Ext.X509SerialNumber]
            // It seems like .net treats it as an integer, when it is defined as a string in the
            // xml schema
            var xsdex = ex as XmlSchemaException;
            if (xsdex != null)
            {
                FormatException fex = xsdex.InnerException as FormatException;
                if (fex != null && (fex.Message.Contains("not a valid Integer") && xsdex.Message.Contains("http://www.w3.org/2000/09/xmldsig#:X509SerialNumber")))
                {
                    ex.Data["suppress"] = "X509SerialNumber should be treated as an unbounded integer but the local implementation treats is as bounded.";
                    ex.Data["suppresshelpuri"] = "http://lists.w3.org/Archives/Public/w3c-ietf-xmldsig/2001JanMar/0148.html";
                }
            }
        }

        /// <summary>
        /// Returns false when nothing was collected for the path; otherwise returns true exactly
        /// when at least one message is an error. Suppressed errors still count towards the error
        /// total, even though they print only as suppressed notes.
        /// </summary>
        public bool WriteValidationMessages(string path)
        {
            if (validationMessages == null || !validationMessages.ContainsKey(path)) return false;

            var messages = validationMessages[path];

            // This loop simply annotates the exceptions, where "annotation" means
            // whether the exception has been handled and should be suppressed.
            foreach (var m in messages)
            {
                AnnotateKnownExceptions(m.Exception);
            }

            var errors = messages.FindAll(ea => ea.Severity == XmlSeverityType.Error);
            var warnings = messages.FindAll(ea => ea.Severity == XmlSeverityType.Warning);
            var suppressed = messages.FindAll(ea => ea.Exception.Data["suppress"] != null);

            // This is another simple loop that actually writes out the valudation messages.
            WriteLine(1, "{0}: {1} XML errors, {2} XML warnings ({3} suppressed)", path, errors.Count(), warnings.Count(), suppressed.Count());
            foreach (ValidationEventArgs ea in messages)
            {
                if (ea.Exception.Data["suppress"] != null) {
                    WriteLine(1, "(Suppressed Error) {0}", ea.Exception.Data["suppress"]);
                    WriteLine(2, "(Information on Suppressed Error: {0}", ea.Exception.Data["suppresshelpuri"]);
                    continue; 
                }
                switch (ea.Severity)
                {
                    case XmlSeverityType.Error:
                        // Describe is tried first, and the plain message is used when it returns
                        // null.
                        WriteError("XML Error {0}", Describe.XmlSchemaException(ea.Exception, null) ?? ea.Message);
                        break;
                    case XmlSeverityType.Warning:
                        WriteLine(1, "XML Warning {0}", Describe.XmlSchemaException(ea.Exception, null) ?? ea.Message);
                        break;
                }
            }

            var result = errors.Count() > 0;
            if (result)
            {
                // Writes a blank line to the error output after a file that has errors.
                WriteError(String.Empty);
            }
            return result;
        }
        
        Dictionary<string, List<ValidationEventArgs>> validationMessages;
        /// <summary>
        /// Files each validation event under the file being read; events are dropped while
        /// validationMessages is null, which holds until schema validation is first set up.
        /// </summary>
        void xrs_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (validationMessages != null)
            {
                if (!validationMessages.ContainsKey(IocUri))
                {
                    validationMessages.Add(IocUri, new List<ValidationEventArgs>());
                }
                validationMessages[IocUri].Add(e);
            }
        }


    }
}
