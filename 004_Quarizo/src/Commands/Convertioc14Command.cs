/*
 * Rewrites every IOC file in IocDir into OutDir, keeping only part of each indicator tree. For
 * each file, ConvertIOCToIOC14 deserializes the source into an IndicatorOfCompromise and copies
 * the header fields with a fixed author. It keeps only threatgroup links whose content is APT, and
 * passes each top-level indicator to ConvertSourceIOC, which filters the items and recurses into
 * child indicators. Branches left empty are dropped, and the result is serialized under the same
 * file name with the source's encoding. ConvertIocDirToIocDir drives the loop over the files and
 * counts the results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using Quarizo.Model;
using ElleRia.Utils;

namespace Quarizo.Commands
{
    [CommandLineCommand("convertioc14", Usage = "Convert between ioc file and database formats")]
    public class ConvertIOC14Command : DownloadFeedEntriesCommand
    {
        [CommandLineParameter("iocdir", Usage = "Directory containing indicator resources")]
        public string IocDir { get; set; }

        [CommandLineParameter("outdir", Usage = "Output folder for generated indicator resources", DefaultValue = ".\\converted\\")]
        public string OutDir { get; set; }

        [CommandLineParameter("iocfile-pattern", AdvancedUsage = "Pattern for ioc files", DefaultValue = "*.ioc")]
        public string IocFilePattern { get; set; }

        #region Progress

        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Reads the event into a local once, so a handler removed by another thread between the
        /// check and the call cannot cause a call on null.
        /// </summary>
        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler handler = ProgressChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
        #region Convert to IOC14
        /// <summary>
        /// Returns without writing anything when the path is empty or does not exist, or when the
        /// source has no Definition entries. Otherwise it writes one output file into OutDir.
        /// </summary>
        private void ConvertIOCToIOC14(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            using (XmlTextReader xr = new XmlTextReader(path))
            {
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // file refers to.
                xr.XmlResolver = null;

                IndicatorOfCompromise destIOC = new IndicatorOfCompromise();
                IndicatorOfCompromise sourceIOC = (IndicatorOfCompromise)Xml.Deserialize(xr, typeof(IndicatorOfCompromise), null);
                // Do a simple copy of basic fields
                if (sourceIOC == null || sourceIOC.Definition == null || sourceIOC.Definition.Count <= 0)
                    return;
                // Author is always replaced with a fixed value; the other header fields are taken
                // from the source unchanged.
                destIOC.Author = "Quarizo";
                destIOC.AuthoredDate = sourceIOC.AuthoredDate;
                destIOC.Description = sourceIOC.Description;
                destIOC.Id = sourceIOC.Id;
                destIOC.Keywords = sourceIOC.Keywords;
                destIOC.LastModified = sourceIOC.LastModified;
                destIOC.ShortDescription = sourceIOC.ShortDescription;

                // Build the Links
                if (destIOC.Links == null)
                {
                    destIOC.Links = new LinkList();
                }

                // A link survives only when its relationship is threatgroup and its content is
                // exactly APT. It is written with relationship group and the same content, and
                // every other link is dropped.
                foreach (Link sourceLink in sourceIOC.Links)
                {
                    if (sourceLink.Relationship == "threatgroup" &&
                        sourceLink.Content == "APT")
                    {
                        destIOC.Links.Add(new Link() {Relationship = "group", Content = sourceLink.Content});
                    }
                }

                // Now traverse the OpenIOC indicator hierarchy in order to weed out the stuff we don't want
                if (destIOC.Definition == null)
                {
                    destIOC.Definition = new List<IocIndicator>();
                }

                // Each top-level indicator is rebuilt with the source's operator and id and then
                // filled by ConvertSourceIOC. It is added only if some item or child passed the
                // filter.
                foreach (IocIndicator sourceIocIndicator in sourceIOC.Definition)
                {
                    IocIndicator destIndicator = new IocIndicator();
                    destIndicator.Operator = sourceIocIndicator.Operator;
                    destIndicator.UniqueIdentity = sourceIocIndicator.UniqueIdentity;
                    ConvertSourceIOC(sourceIocIndicator, ref destIndicator);
                    if ((destIndicator.IndicatorItems != null && destIndicator.IndicatorItems.Count > 0) || 
                        (destIndicator.IocIndicators != null && destIndicator.IocIndicators.Count > 0))
                    {
                        destIOC.Definition.Add(destIndicator);
                    }
                }

                // Write it back out.
                string fileName = Path.GetFileName(path);

                // The output keeps the input's file name, and xr.Encoding passes on the encoding
                // the reader found in the source.
                string outPath = System.IO.Path.Combine(OutDir, fileName);
                Xml.Serialize(outPath, destIOC, xr.Encoding, true);

            }
        }

        /// <summary>
        /// Recursive filter: it adds to releaseIocIndicator the source items that pass, then builds
        /// a filtered copy of each child the same way. Example: an OR whose children are an AND
        /// holding only Network items and an AND holding one mir item ends up with just the second
        /// AND, because the first came back empty.
        /// </summary>
        private void ConvertSourceIOC(IocIndicator sourceIocIndicator, ref IocIndicator releaseIocIndicator)
        {
            // copy child and grandchild indicatorItems
            foreach (IocIndicator.IndicatorItem icou in sourceIocIndicator.IndicatorItems)
            {
                // An item is kept only if it has a context whose type is mir and whose document is
                // not Network; items with no context are skipped.
                if (icou.Context == null) continue;
                if (icou.Context.Type != "mir") continue;
                if (icou.Context.Document == "Network") continue;
                
                // The list is created on the first kept item; the emptiness checks in the callers
                // treat a null list as empty.
                if (releaseIocIndicator.IndicatorItems == null)
                    releaseIocIndicator.IndicatorItems = new List<IocIndicator.IndicatorItem>();
                releaseIocIndicator.IndicatorItems.Add(icou);
            }

            if (sourceIocIndicator.IocIndicators == null || sourceIocIndicator.IocIndicators.Count <= 0) return;

            // This list is created even if every child turns out empty; callers then see a zero
            // count and still treat the node as empty.
            if (releaseIocIndicator.IocIndicators == null)
                releaseIocIndicator.IocIndicators = new List<IocIndicator>();

            foreach (IocIndicator icou in sourceIocIndicator.IocIndicators)
            {

                IocIndicator destIndicator = new IocIndicator();
                destIndicator.Operator = icou.Operator;
                destIndicator.UniqueIdentity = icou.UniqueIdentity;
                ConvertSourceIOC(icou, ref destIndicator);
                if ((destIndicator.IndicatorItems != null && destIndicator.IndicatorItems.Count > 0) ||
                    (destIndicator.IocIndicators != null && destIndicator.IocIndicators.Count > 0))
                {
                    releaseIocIndicator.IocIndicators.Add(destIndicator);
                }
            }
            
        }

        #endregion
        private void ConvertIocDirToIocDir()
        {
            string[] files = System.IO.Directory.GetFiles(IocDir, IocFilePattern, System.IO.SearchOption.TopDirectoryOnly);
            WriteLine("Found {0} files", files.Length);
            // i counts calls that returned without throwing, including early returns. An exception
            // is reported and counted as a failure, and the loop continues with the next file.
            int i = 0;
            int failures = 0;
            foreach (string iocFilePath in files)
            {
                try
                {
                    ConvertIOCToIOC14(iocFilePath);
                    i++;
                    WriteLine(1, "[{0}/{1}] {2}", i, files.Length, iocFilePath);
                }
                catch (Exception ex)
                {
                    WriteError("Error converting {0}: {1}", iocFilePath, ex);
                    failures++;
                }
            }
            WriteLine("Wrote {0} indicators ({1} failed) to \"{2}\"", i, failures, OutDir);
        }
        protected override void InnerExecute()
        {
            // IocDir and OutDir must both be non-null; OutDir is declared with a default value.
            if (IocDir != null && OutDir != null)
            {
                ConvertIocDirToIocDir();
                return;
            }

            // Error
            throw new ApplicationException("Must specify iocdir, iocdbpath or feeduri");
        }
    }
}
