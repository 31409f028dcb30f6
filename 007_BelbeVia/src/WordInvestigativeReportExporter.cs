/*
 * Writes a malware rating index report as a Word document: it copies a template .docx to the
 * target path, serializes the report to XML, runs that XML through an XSLT stylesheet, and puts
 * the result in place of the copy's word/document.xml. The stylesheet and template paths come from
 * settings and are resolved against the directory of the executing assembly. Intermediate XML
 * passes through two temp files, which are deleted whether or not serialization or the transform
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.IO;
using System.Reflection;
using Xceed.FileSystem;
using Xceed.Zip;
using log4net;
using Newtonsoft.Json;
using ElleRia.Utils;

namespace BelbeVia
{
    public class WordInvestigativeReportExporter : InvestigativeReportExporterBase
    {
        #region InvestigativeReportExporterBase

        public override void ExportMalwareRatingIndexReport(MalwareRatingIndexReport report, string location, bool overwrite)
        {
            // An existing target without overwrite is an error; with overwrite it is deleted here,
            // so the template copy below starts from a fresh file.
            if (File.Exists(location) && !overwrite)
            {
                throw new ApplicationException(string.Format("{0} already exists.  To overwrite use the overwrite parameter", location));
            }
            else if (File.Exists(location))
            {
                File.Delete(location);
            }

            string directoryName = Path.GetDirectoryName(location);
            // A bare file name gives an empty directory name, which is skipped so CreateDirectory
            // is not called with it.
            if (!Directory.Exists(directoryName) && directoryName != string.Empty)
            {
                Directory.CreateDirectory(directoryName);
            }


            Assembly asm = Assembly.GetExecutingAssembly();
            string executionDirectory = Path.GetDirectoryName(asm.Location);
            string xslt = Path.Combine(executionDirectory, Properties.Settings.Default.WordMRISingleProcessReportXsltLocation);
            string template = Path.Combine(executionDirectory, Properties.Settings.Default.WordMRISingleProcessReportTemplate);

            if (string.IsNullOrEmpty(xslt) || !File.Exists(xslt))
            {
                throw new ApplicationException("MRISingleProcessReport to WordML transform not found.");
            }
            else if (string.IsNullOrEmpty(template) || !File.Exists(template))
            {
                throw new ApplicationException("MRISingleProcessReport template not found.");
            }


            // Passing true enables debugging of the stylesheet.
            XslCompiledTransform xsltTransform = new XslCompiledTransform(true);
            xsltTransform.Load(xslt);

            // The copied .docx is a zip package whose main body part is word/document.xml, which
            // is replaced below.
            File.Copy(template, location, overwrite);

            ZipArchive archive = new ZipArchive(new DiskFile(location));
            AbstractFile wordTemplate = archive.GetFile("word/document.xml");

            if (wordTemplate == null)
            {
                throw new ApplicationException("Word Template file was malformed");
            }

            string sourceTempFile = Path.GetTempFileName();
            string outputTempFile = Path.GetTempFileName();

            try
            {
                XmlUtils.Serialize(sourceTempFile, report);


                using (XmlReader reader = XmlReader.Create(sourceTempFile))
                {
                    using (XmlWriter writer = XmlWriter.Create(outputTempFile))
                    {
                        xsltTransform.Transform(reader, writer);
                    }
                }

                AbstractFile outputFile = new DiskFile(outputTempFile);
                // The transform output overwrites the body part inside the copied archive, and the
                // template's other parts stay as they were.
                outputFile.CopyTo(wordTemplate, true);
            }
            finally
            {
                // This runs even when serialization or the transform throws.
                File.Delete(sourceTempFile);
                File.Delete(outputTempFile);
            }
        }
        #endregion
    }
}
