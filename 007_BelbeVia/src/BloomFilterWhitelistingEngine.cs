using System.IO;
using System.Reflection;
using System.ComponentModel;
using System;
using ElleRia.Utils;
using System.Linq;
using System.Threading;
using BelbeVia.Core;

namespace BelbeVia
{
    /// <summary>
    /// The BloomFilter class exposes functionality to detect a match wihtin a cumulative list of MD5s,
    ///  the whitelist.
    /// </summary>
    public class BloomFilterWhitelistingEngine : Data.IWhitelistingEngine, INotifyPropertyChanging, INotifyPropertyChanged
    {
        
        #region Settings & Properties
        private bool isInitialized = false;
        public bool IsInitialized
        {
            get { return this.isInitialized; }
            set 
            { 
                if(value != this.isInitialized) 
                {
                    this.OnPropertyChanging("IsInitialized");
                    this.isInitialized = value; 
                    this.OnPropertyChanged("IsInitialized");
                    
                }
            }
        }

        private bool hideByDefault = false;
        public bool HideByDefault
        {
            get { return this.hideByDefault; }
            set 
            {
                if (value != this.hideByDefault)
                {
                    this.OnPropertyChanging("HideByDefault");
                    this.hideByDefault = value;
                    this.OnPropertyChanged("HideByDefault");
                    
                }
            }
        }

        private DateTime? lastUpdated = null;
        public DateTime? LastUpdated
        {
            get { return this.lastUpdated; }
            set 
            {
                if (value != this.lastUpdated)
                {
                    this.OnPropertyChanging("LastUpdated");
                    this.lastUpdated = value;
                    this.OnPropertyChanged("LastUpdated");
                    
                }
            }
        }

        private int arraySize = 0;
        public int ArraySize
        {
            get { return this.arraySize; }
            set 
            {
                if (value != this.arraySize)
                {
                    this.OnPropertyChanging("ArraySize");
                    this.arraySize = value;
                    this.OnPropertyChanged("ArraySize");
                    
                }
            }
        }

        private int bitsPerEntry = 0;
        public int BitsPerEntry
        {
            get { return this.bitsPerEntry; }
            set 
            {
                if (value != this.bitsPerEntry)
                {
                    this.OnPropertyChanging("BitsPerEntry");
                    this.bitsPerEntry = value;
                    this.OnPropertyChanged("BitsPerEntry");
                    
                }
            }
        }

        private int totalCount = 0;
        public int TotalCount
        {
            get { return this.totalCount; }
            set 
            { 
                if(value != this.totalCount) 
                {
                    this.OnPropertyChanging("TotalCount");
                    this.totalCount = value; 
                    this.OnPropertyChanged("TotalCount");
                    
                }
            }
        }

        private float falsePositiveRate = 0;
        public float FalsePositiveRate
        {
            get { return this.falsePositiveRate; }
            set 
            {
                if (value != this.falsePositiveRate)
                {
                    this.OnPropertyChanging("FalsePositiveRate");
                    this.falsePositiveRate = value;
                    this.OnPropertyChanged("FalsePositiveRate");
                    
                }
            }
        }
        
        private string whitelistUid;
        public string WhitelistUid
        {
            get { return this.whitelistUid; }
            set 
            {
                if (value != this.whitelistUid)
                {
                    this.OnPropertyChanging("WhitelistUid");
                    this.whitelistUid = value;
                    this.OnPropertyChanged("WhitelistUid");
                    
                }
            }
        }
        
        private string rawMd5ListPath;
        public string RawMd5ListPath
        {
            get { return this.rawMd5ListPath; }
            set 
            {
                if (value != this.rawMd5ListPath)
                {
                    this.OnPropertyChanging("RawMd5ListPath");
                    this.rawMd5ListPath = value;
                    this.OnPropertyChanged("RawMd5ListPath");
                    
                }
            }
        }

        private string bloomFilterPath;
        public string BloomFilterPath
        {
            get { return this.bloomFilterPath; }
            set 
            {
                if (value != this.bloomFilterPath)
                {
                    this.OnPropertyChanging("BloomFilterPath");
                    this.bloomFilterPath = value;
                    this.OnPropertyChanged("BloomFilterPath");
                    
                }
            }
        }

        private BloomFilter bloomFilter = null;
        public BloomFilter BloomFilter
        {
            get { return this.bloomFilter; }
            set { if (value != this.bloomFilter) { this.OnPropertyChanging("BloomFilter"); this.bloomFilter = value; this.OnPropertyChanged("BloomFilter"); } }
        }
        #endregion

        #region Public Member Functions

        public void Initialize()
        {
            // While loading is true, SaveSettings returns at once. Without it, each property set
            // below would save a half-restored state, because OnPropertyChanged saves on every
            // persisted property change.
            this.loading = true;

            // First, see if there's prior state in the Settings/properties, we'll grab that, otherwise use defaults
            this.ArraySize = Properties.BloomFilterSettings.Default.ArraySize;
            this.BitsPerEntry = Properties.BloomFilterSettings.Default.BitsPerEntry;
            this.TotalCount = Properties.BloomFilterSettings.Default.TotalCount;
            this.FalsePositiveRate = Properties.BloomFilterSettings.Default.FalsePositiveRate;
            this.WhitelistUid = Properties.BloomFilterSettings.Default.Uid;
            this.HideByDefault = Properties.BloomFilterSettings.Default.HideByDefault;
            this.LastUpdated = Properties.BloomFilterSettings.Default.LastUpdated;

            // An empty or missing stored raw list path falls back to a per-user copy under
            // ApplicationData\Company\Product, built from the assembly's company and product
            // attributes.
            string rawMd5ListLocation = Properties.BloomFilterSettings.Default.RawLocation;
            if (string.IsNullOrEmpty(rawMd5ListLocation) || !File.Exists(rawMd5ListLocation))
            {
                string companyString = AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(AssemblyCompanyAttribute), "Company");
                string productString = AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(AssemblyProductAttribute), "Product");
                // The separators are made the platform's (a no-op on Windows), so that under Mono the folder
                // created here is the one the copy below writes into.
                string configSubfolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(@"{0}\{1}\Configuration\", companyString, productString).Replace('\\', Path.DirectorySeparatorChar));
                string configLocation = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(@"{0}\{1}\{2}", companyString, productString, Properties.BloomFilterSettings.Default.DefaultRawLocation).Replace('\\', Path.DirectorySeparatorChar));

                // File.Copy does not create missing directories, so the configuration folder must
                // exist before the copy.
                if (!Directory.Exists(configSubfolder))
                {
                    Directory.CreateDirectory(configSubfolder);
                }

                // If the file doesn't exist in the configuration yet, do a one-time copy of the file from the bundle path
                //  into the configuration subfolder
                if (!File.Exists(configLocation))
                {
                    // this method is necessary because the .exe runs from a subfolder in iCode (e.g .../iCode/Tools/redline-dependency/*.exe)
                    string pathRelativeToProcess = AssemblyUtils.GetPathRelativeToApplication(Properties.BloomFilterSettings.Default.DefaultRawLocation);

                    // Since each user only has ReadExecute access by default, if the source file is invalid within, e.g. program files, this copy will
                    //  fail
                    File.Copy(pathRelativeToProcess, configLocation, true);
                }

                // If the file doesn't exist in the places we want to check after our attempted copy operation on behalf of the user, 
                //  then bail.
                if (!File.Exists(configLocation))
                {
                    // This is reached only if the copy returned without producing the file. A
                    // missing bundle source makes File.Copy throw before this point.
                    throw new ApplicationException(string.Format("Error retrieving Raw MD5 Whitelist File at {0}", configLocation));
                }

                // We have the raw md5 whitelist.bin in the configuration subfolder, and we are ready to proceed.
                rawMd5ListLocation = configLocation;
            }
            
            this.RawMd5ListPath = rawMd5ListLocation;

            BloomFilter bloomFilter = OpenBloomFilter();
            this.BloomFilter = bloomFilter;

            // IsInitialized is derived here, not stored. It and BloomFilter are left out of the
            // persisted-property list in OnPropertyChanged.
            this.IsInitialized = this.BloomFilter != null;
            // Clear loading before the single SaveSettings call, so all values restored or
            // defaulted above are written together.
            this.loading = false;
            this.SaveSettings();
        }

        /// <summary>
        /// Deleting both files and clearing both paths saves empty locations. Initialize then takes
        /// the fallback branches and copies the bundled defaults again.
        /// </summary>
        public void ResetToDefaults()
        {
            // reset current state as if in the first-time initialized condition
            this.IsInitialized = false;
            // Clear the filter first so MatchItem throws rather than using a filter whose files
            // are being deleted.
            this.BloomFilter = null;

            if (File.Exists(this.RawMd5ListPath))
            {
                File.Delete(this.RawMd5ListPath);
            }

            // Loading is false here, so each of these path assignments saves the settings at once.
            this.RawMd5ListPath = string.Empty;

            if (File.Exists(this.BloomFilterPath))
            {
                File.Delete(this.BloomFilterPath);
            }

            this.BloomFilterPath = string.Empty;

            // invoke initialize
            this.Initialize();
        }

        /// <summary>
        /// Loads the filter from the stored location, or from a per-user copy of the bundled
        /// default. The size settings must describe the same file that is read.
        /// </summary>
        private BloomFilter OpenBloomFilter()
        {
            // First, we need to be able to load a BloomFilter either from a custom location (e.g. this.BloomFilterPath), or our default location relative to our program assembly.
            string bloomFilterLocation = AssemblyUtils.GetPathRelativeToApplication(Properties.BloomFilterSettings.Default.Location);

            if (string.IsNullOrEmpty(bloomFilterLocation) || !File.Exists(bloomFilterLocation))
            {
                string companyString = AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(AssemblyCompanyAttribute), "Company");
                string productString = AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(AssemblyProductAttribute), "Product");
                // The separators are made the platform's (a no-op on Windows), so that under Mono the folder
                // created here is the one the copy below writes into.
                string configSubfolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(@"{0}\{1}\Configuration\", companyString, productString).Replace('\\', Path.DirectorySeparatorChar));
                string configLocation = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(@"{0}\{1}\{2}", companyString, productString, Properties.BloomFilterSettings.Default.DefaultLocation).Replace('\\', Path.DirectorySeparatorChar));

                if (!Directory.Exists(configSubfolder))
                {
                    Directory.CreateDirectory(configSubfolder);
                }

                // If the file doesn't exist in the configuration yet, do a one-time copy of the file from the bundle path
                //  into the configuration subfolder
                if (!File.Exists(configLocation))
                {
                    // this method is necessary because the .exe runs from a subfolder in iCode (e.g .../iCode/Tools/redline-dependency/*.exe)
                    string pathRelativeToProcess = AssemblyUtils.GetPathRelativeToApplication(Properties.BloomFilterSettings.Default.DefaultLocation);

                    // Since each user only has ReadExecute access by default, if the source file is invalid within, e.g. program files, this copy will
                    //  fail
                    File.Copy(pathRelativeToProcess, configLocation, true);
                }

                // If the file doesn't exist in the places we want to check after our attempted copy operation on behalf of the user, 
                //  then bail.
                if (!File.Exists(configLocation))
                {
                    throw new ApplicationException(string.Format("Error retrieving Bloom Filter File at {0}", configLocation));
                }

                // set default values since we should use the bloom filter found in our configuration subfolder
                this.ArraySize = Properties.BloomFilterSettings.Default.DefaultArraySize;
                this.TotalCount = Properties.BloomFilterSettings.Default.DefaultTotalCount;
                this.BitsPerEntry = Properties.BloomFilterSettings.Default.DefaultBitsPerEntry;
                this.FalsePositiveRate = Properties.BloomFilterSettings.Default.DefaultFalsePositiveRate;
                this.WhitelistUid = Properties.BloomFilterSettings.Default.DefaultUid;
                this.LastUpdated = Properties.BloomFilterSettings.Default.LastUpdated;

                // We have the bloom filter in the configuration subfolder, and we are ready to proceed.
                bloomFilterLocation = configLocation;
            }

            this.BloomFilterPath = bloomFilterLocation;

            // Second, Initialize and Read for this BloomFilter
            BloomFilter bloomFilter = new BloomFilter(this.ArraySize, this.BitsPerEntry) { TotalCount = this.TotalCount };
            bloomFilter.ReadBloomFilter(this.BloomFilterPath);

            return bloomFilter;
        }

        /// <summary>
        /// Given a raw list of md5's, or a bloomfilter, re-construct our BloomFilter model from the file presented
        /// </summary>
        /// <param name="whitelistFile"></param>
        public void ImportWhitelistFromFile(string whitelistFile, bool replace = true)
        {
            // Validate before Replace or Merge touches the stored raw list, so a bad path leaves
            // the current list and filter unchanged.
            if (string.IsNullOrEmpty(whitelistFile) || !File.Exists(whitelistFile))
            {
                throw new ApplicationException(string.Format("File:\"{0}\" is either empty or does not exist", whitelistFile));
            }

            // Since we get raw md5s, or a bloomfilter...
            if (replace)
            {
                this.ReplaceWhitelistFromFile(whitelistFile);
            }
            else
            {
                this.MergeWhitelistFromFile(whitelistFile);
            }

            // perform an insert of each md5 from the raw list into the bloom filter
            // rewrite our bloomfilter out to our Configuration path
            // set our ArraySize, BitsPerEntry, TotalCount, LastUpdated, etc. so we know we performed a successful re-load
            this.RecreateBloomFilterFromFile();
        }

        private void ReplaceWhitelistFromFile(string whitelistFile)
        {
            string targetDirectory = Path.GetDirectoryName(this.RawMd5ListPath);
            
            if (!Directory.Exists(this.RawMd5ListPath))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // The whole raw list is overwritten, and RecreateBloomFilterFromFile resizes the
            // filter for the new line count.
            System.IO.File.Copy(whitelistFile, this.RawMd5ListPath, true);
        }

        /// <summary>
        /// The existing list and the incoming file are written to a temp file, then copied over
        /// RawMd5ListPath. Reading and rewriting the same file at once is avoided. Duplicate hashes
        /// are not removed, so each copy counts toward TotalCount.
        /// </summary>
        private void MergeWhitelistFromFile(string whitelistFile)
        {
            // The temp file is deleted in finally, whether the merge succeeds or throws.
            string tempFile = Path.GetTempFileName();

            try
            {
                using (StreamWriter sw = File.CreateText(tempFile))
                {
                    // First, seed our new tempfile with ALL the md5's in our current Configuration
                    if (!string.IsNullOrEmpty(this.RawMd5ListPath) && File.Exists(this.RawMd5ListPath))
                    {
                        using (StreamReader sr = File.OpenText(this.RawMd5ListPath))
                        {
                            int bytes = 0;
                            string contents = string.Empty;

                            while (!sr.EndOfStream)
                            {
                                string line = sr.ReadLine();
                                // Cleanup any whitespace-only lines
                                if (string.IsNullOrWhiteSpace(line)) continue;
                                contents = line + Environment.NewLine;
                                bytes = contents.Length;
                                sw.Write(contents);
                            }

                            // Assure we put down a newline if we just read a file not terminated WITH a newline
                            if (bytes > 0 && !contents.EndsWith(Environment.NewLine))
                            {
                                sw.Write(Environment.NewLine);
                            }
                        }
                    }

                    // Second, seed our temp list with the new, incoming md5's, fixing up any new whitespace-only lines
                    using (StreamReader sr = File.OpenText(whitelistFile))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (string.IsNullOrWhiteSpace(line)) continue;
                            string contents = line + Environment.NewLine;
                            sw.Write(contents);
                        }
                    }
                }

                System.IO.File.Copy(tempFile, this.RawMd5ListPath, true);
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// The rebuild sizes a new filter from the line count, inserts every line, writes the
        /// filter to BloomFilterPath, then updates and saves the settings.
        /// </summary>
        private void RecreateBloomFilterFromFile()
        {
            if (string.IsNullOrEmpty(this.RawMd5ListPath) || !File.Exists(this.RawMd5ListPath))
            {
                throw new FileNotFoundException("Raw MD5 List not found");
            }

            // File.ReadLines is lazy, so Count() reads the whole file once just to size the
            // filter. The insert loop below reads it a second time.
            var query = File.ReadLines(this.RawMd5ListPath);
            int totalCount = query.Count();
            // FalsePositiveRate is kept from the current settings. Only the size and bits per
            // entry change with the number of entries.
            int newBitsPerEntry = BloomFilter.CalculateOptimalBitsPerEntry(totalCount, this.FalsePositiveRate);
            int newArraySize = BloomFilter.CalculateOptimalArraySize(totalCount, this.FalsePositiveRate);

            BloomFilter newFilter = new BloomFilter(newArraySize, newBitsPerEntry);

            using (StreamReader whitelistReader = new StreamReader(this.RawMd5ListPath))
            {
                string whitelistMd5 = null;

                while ((whitelistMd5 = whitelistReader.ReadLine()) != null)
                {
                    newFilter.insert_item(whitelistMd5);
                }
            }

            // The file is written before the properties change. A write failure leaves the stored
            // sizes matching the old filter file.
            newFilter.WriteBloomFilter(this.BloomFilterPath);
            this.ArraySize = newFilter.ArraySize;
            this.BitsPerEntry = newFilter.BitsPerEntry;
            // The line count from the first pass is used, not a count from the new filter.
            this.TotalCount = totalCount;
            this.BloomFilter = newFilter;
            this.LastUpdated = DateTime.Now;
            // A new Uid on every rebuild means any import, even with identical content, marks the
            // whitelist as changed.
            this.WhitelistUid = Guid.NewGuid().ToString();
        }

        public bool MatchItem(string item)
        {
            // Matching needs both a completed Initialize and a loaded filter. After
            // ResetToDefaults starts, or when Initialize throws, this fails.
            if (!this.IsInitialized || this.BloomFilter == null)
            {
                throw new ApplicationException("Bloomfilter not ready for matching");
            }

            // As the filter is probabilistic, a true result may be a false positive.
            // FalsePositiveRate sets how often.
            return this.BloomFilter.contains_item(item);
        }
        
        /// <summary>
        /// Raises the PropertyChanging event.
        /// </summary>
        /// <param name="property">
        /// The name of the property that is changing.
        /// </param>
        protected virtual void OnPropertyChanging(string property) 
        {
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler == null) return;
            handler(this, new PropertyChangingEventArgs(property));
        }
        
        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="property">
        /// The name of the property that has changed.
        /// </param>
        protected virtual void OnPropertyChanged(string property)
        {
            // Only the persisted settings trigger a save. IsInitialized and BloomFilter raise
            // events without saving.
            switch (property)
            {
                case "ArraySize":
                case "BitsPerEntry":
                case "TotalCount":
                case "FalsePositiveRate":
                case "WhitelistUid":
                case "RawMd5ListPath":
                case "BloomFilterPath":
                case "LastUpdated":
                case "HideByDefault":
                    // whenever one of our settings changes, we should assure it's persisted in our configuration file
                    this.SaveSettings();
                    break;
                default:
                    break;
            }

            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(property));
        }

        #endregion
        #region Save/Load Settings
        private void SaveSettings()
        {
            // This skips persistence while Initialize is restoring values, and avoids writing back
            // partly loaded state.
            if (this.loading)
            {
                return;
            }

            bool lockTaken = false;
            // since multiple apps point to this config file, perform a reader/writer lock on the SettingsUpgradeUtil
            // which brackets all of our reads, writes, upgrades, and resets.
            try
            {
                // Monitor.Enter with ref lockTaken sets the flag only once the lock is held. The
                // finally then releases only a lock that was acquired.
                Monitor.Enter(SettingsUpgradeUtil.SettingsMutex, ref lockTaken);

                Properties.BloomFilterSettings.Default.ArraySize = this.ArraySize;
                Properties.BloomFilterSettings.Default.BitsPerEntry = this.BitsPerEntry;
                Properties.BloomFilterSettings.Default.TotalCount = this.TotalCount;
                Properties.BloomFilterSettings.Default.FalsePositiveRate = this.FalsePositiveRate;
                Properties.BloomFilterSettings.Default.Uid = this.WhitelistUid;
                Properties.BloomFilterSettings.Default.RawLocation = this.RawMd5ListPath;
                Properties.BloomFilterSettings.Default.Location = this.BloomFilterPath;
                Properties.BloomFilterSettings.Default.HideByDefault = this.HideByDefault;

                // on first creation, we need to force a valid datetime so settings do not error upon load or when searching for last-updated values
                Properties.BloomFilterSettings.Default.LastUpdated = this.LastUpdated.HasValue? this.LastUpdated.Value: DateTime.Now;
                Properties.BloomFilterSettings.Default.Save();
            }
            finally
            {
                if(lockTaken == true)
                {
                    Monitor.Exit(SettingsUpgradeUtil.SettingsMutex);
                }
            }
        }
        #endregion

        #region INoftifyPropertiesChanges
        // NOTE: We must Implement both here since various DevX/binding infrastructure expect some combination of INotifyPropertyChanging and INotifyPropertyChanged
        
        /// <summary>
        /// Occurs when a property value is changing.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        
        /// <summary>
        /// Occurs when a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Member Variables
        /// <summary>
        /// This is true only between the start and end of Initialize. It suppresses SaveSettings
        /// there.
        /// </summary>
        private bool loading;
        #endregion
    }
}
