/*
 * Holds the settings of one file-audit script step as properties that announce their own changes,
 * and validates them for a data-bound editor. Each setter raises a changing and a changed
 * notification only when the new value differs from the stored one. Equals, FixScript and GetDiff
 * compare or merge this instance with another FileParameters, then call the base-class version of
 * the same method. The string indexer checks one named property at a time, records any failure in
 * ParameterValidationError and then asks the owning Script to revalidate.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia.Data {
      /// <summary>
      /// Implementing IDataErrorInfo lets data binding ask for a message per property through the
      /// indexer below, and ask for a whole-object message through Error.
      /// </summary>
      public class FileParameters : AuditScriptParameters, System.ComponentModel.IDataErrorInfo {
		
            /// <summary>
            /// Defaults to Raw. FixScript copies Mode unconditionally, and GetDiff reports it on
            /// any mismatch in either direction.
            /// </summary>
            private FileMode mode = FileMode.Raw;
            public FileMode Mode {
                  get { return mode; }
                  // Every setter in this class follows this pattern: OnPropertyChanging runs
                  // before the field is written and OnPropertyChanged after it. Assigning the
                  // value already held raises neither notification.
                  set { if (value != mode) { OnPropertyChanging("Mode"); mode = value; OnPropertyChanged("Mode"); } }
            }	

            #region Auto Property Overrides
            /// <summary>
            /// The hash comes from the base class alone. None of the settings declared in this
            /// class are mixed into it.
            /// </summary>
            public override int GetHashCode() {
                  return base.GetHashCode();
            }

            /// <summary>
            /// Returns true only when obj is a FileParameters, every listed setting matches through
            /// AreParametersEqual, and base.Equals also agrees. The &amp;&amp; chain stops at the
            /// first mismatch, so base.Equals runs only after every local setting has matched.
            /// </summary>
            public override bool Equals(object obj) {
                  FileParameters that = obj as FileParameters;
                  // A null or differently typed argument is rejected here, before any of its
                  // properties are read.
                  if (that == null) return false;

                  // Unlike FixScript and GetDiff, this comparison also covers the string and
                  // object settings: Path, Regex, Depth, the size limits, the filter hashes,
                  // ContentRegex, ShortestMatchedString and ExcludeResourceTypes.
                  return AreParametersEqual(this.Mode, that.Mode)
                        && AreParametersEqual(this.Path, that.Path)
                        && AreParametersEqual(this.Regex, that.Regex)
                        && AreParametersEqual(this.Depth, that.Depth)
                        && AreParametersEqual(this.MD5, that.MD5)
                        && AreParametersEqual(this.SHA1, that.SHA1)
                        && AreParametersEqual(this.SHA256, that.SHA256)
                        && AreParametersEqual(this.AnalyzeEntropy, that.AnalyzeEntropy)
                        && AreParametersEqual(this.EnumerateImports, that.EnumerateImports)
                        && AreParametersEqual(this.EnumerateExports, that.EnumerateExports)
                        && AreParametersEqual(this.AnalyzeFileAnomalies, that.AnalyzeFileAnomalies)
                        && AreParametersEqual(this.ScanEntryPointDistance, that.ScanEntryPointDistance)
                        && AreParametersEqual(this.VerifyDigitalSignatures, that.VerifyDigitalSignatures)
                        && AreParametersEqual(this.MinimumSizes, that.MinimumSizes)
                        && AreParametersEqual(this.MaximumSizes, that.MaximumSizes)
                        && AreParametersEqual(this.FilterMD5, that.FilterMD5)
                        && AreParametersEqual(this.FilterSHA1, that.FilterSHA1)
                        && AreParametersEqual(this.FilterSHA256, that.FilterSHA256)
                        && AreParametersEqual(this.ContentRegex, that.ContentRegex)
                        && AreParametersEqual(this.AndOperator, that.AndOperator)
                        && AreParametersEqual(this.GetStrings, that.GetStrings)
                        && AreParametersEqual(this.ShortestMatchedString, that.ShortestMatchedString)
                        && AreParametersEqual(this.IncludeFiles, that.IncludeFiles)
                        && AreParametersEqual(this.IncludeDirectories, that.IncludeDirectories)
                        && AreParametersEqual(this.GetResources, that.GetResources)
                        && AreParametersEqual(this.GetResourceData, that.GetResourceData)
                        && AreParametersEqual(this.GetVersionInfo, that.GetVersionInfo)
                        && AreParametersEqual(this.ExcludeResourceTypes, that.ExcludeResourceTypes)
                        && AreParametersEqual(this.PreserveTimes, that.PreserveTimes)
                        && AreParametersEqual(this.ActiveFiles, that.ActiveFiles)
                        && AreParametersEqual(this.DeletedFiles, that.DeletedFiles)
                        && AreParametersEqual(this.ParseNTFSIndexBuffers, that.ParseNTFSIndexBuffers)
                        && base.Equals(obj);
            }

            /// <summary>
            /// Merges another instance's settings into this one. Mode is overwritten, but each
            /// boolean flag is copied only when the other side has it set, so flags can be switched
            /// on and never off. For example, this.SHA1 false with other.SHA1 true becomes true,
            /// while this.MD5 true with other.MD5 false stays true.
            /// </summary>
            public override void FixScript(AuditScriptParameters that) {
                  // A null argument returns at once, so base.FixScript is not reached either.
                  if (that == null)
                        return;

                  var other = that as FileParameters;
                  // An argument of another AuditScriptParameters type also returns without calling
                  // the base class.
                  if (other == null)
                        return;

                  // This is the only value that is assigned even when the other side holds
                  // something different from the default.
                  this.Mode = other.Mode;

                  // Inside this guard the assigned value is always true. The setter therefore
                  // raises notifications only when this instance still had the flag off.
                  if (other.MD5)
                        this.MD5 = other.MD5;
                  if (other.SHA1)
                        this.SHA1 = other.SHA1;
                  if (other.SHA256)
                        this.SHA256 = other.SHA256;
                  if (other.AnalyzeEntropy)
                        this.AnalyzeEntropy = other.AnalyzeEntropy;
                  if (other.EnumerateImports)
                        this.EnumerateImports = other.EnumerateImports;
                  if (other.EnumerateExports)
                        this.EnumerateExports = other.EnumerateExports;
                  if (other.AnalyzeFileAnomalies)
                        this.AnalyzeFileAnomalies = other.AnalyzeFileAnomalies;

                  // The string and object settings are not copied in this method. Path, Regex,
                  // Depth, ScanEntryPointDistance, the size limits, the filters, ContentRegex,
                  // ShortestMatchedString and ExcludeResourceTypes keep their current values here.
                  if (other.VerifyDigitalSignatures)
                        this.VerifyDigitalSignatures = other.VerifyDigitalSignatures;
                  if (other.AndOperator)
                        this.AndOperator = other.AndOperator;
                  if (other.GetStrings)
                        this.GetStrings = other.GetStrings;
                  if (other.IncludeFiles)
                        this.IncludeFiles = other.IncludeFiles;
                  if (other.IncludeDirectories)
                        this.IncludeDirectories = other.IncludeDirectories;
                  if (other.GetResources)
                        this.GetResources = other.GetResources;
                  if (other.GetResourceData)
                        this.GetResourceData = other.GetResourceData;
                  if (other.GetVersionInfo)
                        this.GetVersionInfo = other.GetVersionInfo;
                  if (other.PreserveTimes)
                        this.PreserveTimes = other.PreserveTimes;
                  if (other.ActiveFiles)
                        this.ActiveFiles = other.ActiveFiles;
                  if (other.DeletedFiles)
                        this.DeletedFiles = other.DeletedFiles;
                  if (other.ParseNTFSIndexBuffers)
                        this.ParseNTFSIndexBuffers = other.ParseNTFSIndexBuffers;
                  // The base merge runs last, after the local flags are set, and it receives the
                  // original argument.
                  base.FixScript(that);
            }

            /// <summary>
            /// Builds a list of mismatches with this instance as the expected side and the argument
            /// as the actual side. The result is null for a null or differently typed argument;
            /// otherwise it is a non-null result whose list may be empty.
            /// </summary>
            public override ScriptConfigDiffResult GetDiff(AuditScriptParameters that) {
                  if (that == null)
                        return null;

                  var other = that as FileParameters;
                  if (other == null)
                        return null;

                  ScriptConfigDiffResult diffResult = new ScriptConfigDiffResult();
                  // The list has to exist before any of the Add calls below, which assume it is
                  // non-null.
                  diffResult.ConfigParamters = new ScriptConfigParamters();

                  // Mode is the only setting reported for a difference in either direction.
                  if (this.Mode != other.Mode) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Mode";
                        param.ExpectedParameterVale = this.Mode;
                        param.ActualParameterVale = other.Mode;
                        diffResult.ConfigParamters.Add(param);
                  }

                  // Because other.MD5 must be true and must also differ, an entry appears only
                  // when this side is false. For example, this false and other true gives an entry
                  // with expected false and actual true. This true and other false gives no entry.
                  if (other.MD5 && this.MD5 != other.MD5) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "MD5";
                        param.ExpectedParameterVale = this.MD5;
                        param.ActualParameterVale = other.MD5;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.SHA1 && this.SHA1 != other.SHA1) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "SHA1";
                        param.ExpectedParameterVale = this.SHA1;
                        param.ActualParameterVale = other.SHA1;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.SHA256 && this.SHA256 != other.SHA256) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "SHA256";
                        param.ExpectedParameterVale = this.SHA256;
                        param.ActualParameterVale = other.SHA256;
                        diffResult.ConfigParamters.Add(param);
                  }
                  // ParamterName holds a display label with spaces, not the property name. Any
                  // code that matches entries by name must use these exact strings.
                  if (other.AnalyzeEntropy && this.AnalyzeEntropy != other.AnalyzeEntropy) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Analyze Entropy";
                        param.ExpectedParameterVale = this.AnalyzeEntropy;
                        param.ActualParameterVale = other.AnalyzeEntropy;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.EnumerateImports && this.EnumerateImports != other.EnumerateImports) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Enumerate Imports";
                        param.ExpectedParameterVale = this.EnumerateImports;
                        param.ActualParameterVale = other.EnumerateImports;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.EnumerateExports && this.EnumerateExports != other.EnumerateExports) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Enumerate Exports";
                        param.ExpectedParameterVale = this.EnumerateExports;
                        param.ActualParameterVale = other.EnumerateExports;
                        diffResult.ConfigParamters.Add(param);
                  }

                  if (other.AnalyzeFileAnomalies && this.AnalyzeFileAnomalies != other.AnalyzeFileAnomalies) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Analyze File Anomalies";
                        param.ExpectedParameterVale = this.AnalyzeFileAnomalies;
                        param.ActualParameterVale = other.AnalyzeFileAnomalies;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.VerifyDigitalSignatures && this.VerifyDigitalSignatures != other.VerifyDigitalSignatures) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Verify Digital Signatures";
                        param.ExpectedParameterVale = this.VerifyDigitalSignatures;
                        param.ActualParameterVale = other.VerifyDigitalSignatures;
                        diffResult.ConfigParamters.Add(param);
                  }

                  // The same one-way rule applies to the AND operator flag: it is reported only
                  // when the other side has it on and this side does not.
                  if (other.AndOperator && this.AndOperator != other.AndOperator) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "AND Operator";
                        param.ExpectedParameterVale = this.AndOperator;
                        param.ActualParameterVale = other.AndOperator;
                        diffResult.ConfigParamters.Add(param);
                  }
                  // This GetStrings mismatch is labelled only "Strings", not after the property
                  // name.
                  if (other.GetStrings && this.GetStrings != other.GetStrings) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Strings";
                        param.ExpectedParameterVale = this.GetStrings;
                        param.ActualParameterVale = other.GetStrings;
                        diffResult.ConfigParamters.Add(param);
                  }
                  // IncludeFiles and IncludeDirectories default to true, so with untouched
                  // defaults on this side these two entries never appear.
                  if (other.IncludeFiles && this.IncludeFiles != other.IncludeFiles) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Include Files";
                        param.ExpectedParameterVale = this.IncludeFiles;
                        param.ActualParameterVale = other.IncludeFiles;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.IncludeDirectories && this.IncludeDirectories != other.IncludeDirectories) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Include Directories";
                        param.ExpectedParameterVale = this.IncludeDirectories;
                        param.ActualParameterVale = other.IncludeDirectories;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.GetResources && this.GetResources != other.GetResources) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Get Resources";
                        param.ExpectedParameterVale = this.GetResources;
                        param.ActualParameterVale = other.GetResources;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.GetResourceData && this.GetResourceData != other.GetResourceData) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Get Resource Data";
                        param.ExpectedParameterVale = this.GetResourceData;
                        param.ActualParameterVale = other.GetResourceData;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.GetVersionInfo && this.GetVersionInfo != other.GetVersionInfo) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Get Version Info";
                        param.ExpectedParameterVale = this.GetVersionInfo;
                        param.ActualParameterVale = other.GetVersionInfo;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.PreserveTimes && this.PreserveTimes != other.PreserveTimes) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Preserve Times";
                        param.ExpectedParameterVale = this.PreserveTimes;
                        param.ActualParameterVale = other.PreserveTimes;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.ActiveFiles && this.ActiveFiles != other.ActiveFiles) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Active Files";
                        param.ExpectedParameterVale = this.ActiveFiles;
                        param.ActualParameterVale = other.ActiveFiles;
                        diffResult.ConfigParamters.Add(param);
                  }
                  if (other.DeletedFiles && this.DeletedFiles != other.DeletedFiles) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Deleted Files";
                        param.ExpectedParameterVale = this.DeletedFiles;
                        param.ActualParameterVale = other.DeletedFiles;
                        diffResult.ConfigParamters.Add(param);
                  }
                  // The label for this flag spells the buffers as "NTFS INDX", which differs from
                  // the property name ParseNTFSIndexBuffers.
                  if (other.ParseNTFSIndexBuffers && this.ParseNTFSIndexBuffers != other.ParseNTFSIndexBuffers) {
                        ScriptConfigParamter param = new ScriptConfigParamter();
                        param.ParamterName = "Parse NTFS INDX Buffers";
                        param.ExpectedParameterVale = this.ParseNTFSIndexBuffers;
                        param.ActualParameterVale = other.ParseNTFSIndexBuffers;
                        diffResult.ConfigParamters.Add(param);
                  }

                  // Base differences are appended after the local ones, so local entries always
                  // come first. A null result or an empty base list adds nothing.
                  ScriptConfigDiffResult baseResult = base.GetDiff(other);
                  if (baseResult != null && baseResult.ConfigParamters != null && baseResult.ConfigParamters.Count > 0) {
                        foreach (var param in baseResult.ConfigParamters) {
                              diffResult.ConfigParamters.Add(param);
                        }
                  }

                  // An empty list still comes back as a result object rather than null. Only the
                  // two type checks at the top produce null.
                  return diffResult;

            }
            #endregion

            /// <summary>
            /// The default is an unexpanded environment-variable form. The indexer rejects only a
            /// null or empty path and does not check the path's form.
            /// </summary>
            private string path = "%systemroot%";
            public string Path {
            get { return this.path; }
            set { if (value != this.path) { OnPropertyChanging("Path"); this.path = value; OnPropertyChanged("Path"); } }
            }	

            /// <summary>
            /// Null by default. The indexer has no rule for Regex, so any text is accepted.
            /// </summary>
            private string regex;
            public string Regex {
                  get { return regex; }
                  set { if (value != regex) { OnPropertyChanging("Regex"); regex = value; OnPropertyChanged("Regex"); } }
            }	

            /// <summary>
            /// Typed as object, so a binding can hold raw text here. The indexer checks it through
            /// TryParseObjectAsInt, and a null value skips that check.
            /// </summary>
            private object depth;
            public object Depth {
                  get { return depth; }
                  // != on two object operands compares references. Assigning a newly boxed value
                  // equal to the stored one still counts as a change and raises both
                  // notifications.
                  set { if (value != depth) { OnPropertyChanging("Depth"); depth = value; OnPropertyChanged("Depth"); } }
            }	

            /// <summary>
            /// Only MD5 is on by default among the three hash flags. SHA1 and SHA256 start false.
            /// </summary>
            private bool md5 = true;
            public bool MD5 { 
            get { return this.md5; }
            set { if (value != this.md5) { OnPropertyChanging("MD5"); this.md5 = value; OnPropertyChanged("MD5"); } }
            }	

            private bool sha1;
            public bool SHA1 {
                  get { return sha1; }
                  set { if (value != sha1) { OnPropertyChanging("SHA1"); sha1 = value; OnPropertyChanged("SHA1"); } }
            }	

            private bool sha256;
            public bool SHA256 {
                  get { return sha256; }
                  set { if (value != sha256) { OnPropertyChanging("SHA256"); sha256 = value; OnPropertyChanged("SHA256"); } }
            }	

            /// <summary>
            /// With a default of true, this flag and the other flags that default to true stay on
            /// after FixScript, whatever the merged instance holds.
            /// </summary>
            private bool analyzeEntropy = true;
            public bool AnalyzeEntropy { 
            get { return this.analyzeEntropy; }
            set { if (value != this.analyzeEntropy) { OnPropertyChanging("AnalyzeEntropy"); this.analyzeEntropy = value; OnPropertyChanged("AnalyzeEntropy"); } }
            }	

            private bool enumerateImports = true;
            public bool EnumerateImports { 
                  get { return this.enumerateImports; }
                  set { if (value != this.enumerateImports) { OnPropertyChanging("EnumerateImports"); this.enumerateImports = value; OnPropertyChanged("EnumerateImports"); } }
            }

            private bool enumerateExports = true;
            public bool EnumerateExports { 
                  get { return this.enumerateExports; }
                  set { if (value != this.enumerateExports) { OnPropertyChanging("EnumerateExports"); this.enumerateExports = value; OnPropertyChanged("EnumerateExports"); } }
            }

            private bool analyzeFileAnomalies = true;
            public bool AnalyzeFileAnomalies { 
                  get { return this.analyzeFileAnomalies; }
                  set { if (value != this.analyzeFileAnomalies) { OnPropertyChanging("AnalyzeFileAnomalies"); this.analyzeFileAnomalies = value; OnPropertyChanged("AnalyzeFileAnomalies"); } }
            }

            /// <summary>
            /// Starts as a boxed int 8. Setting another boxed 8 raises notifications, because the
            /// setter compares references and not values.
            /// </summary>
            private object scanEntryPointDistance = 8;
            public object ScanEntryPointDistance {
                  get { return scanEntryPointDistance; }
                  set { if (value != scanEntryPointDistance) { OnPropertyChanging("ScanEntryPointDistance"); scanEntryPointDistance = value; OnPropertyChanged("ScanEntryPointDistance"); } }
            }	

            private bool verifyDigitalSignatures = true;
            public bool VerifyDigitalSignatures { 
                  get { return this.verifyDigitalSignatures; }
                  set { if (value != this.verifyDigitalSignatures) { OnPropertyChanging("VerifyDigitalSignatures"); this.verifyDigitalSignatures = value; OnPropertyChanged("VerifyDigitalSignatures"); } }
            }	

            /// <summary>
            /// The minimum and maximum sizes have no validation rule here. They are compared in
            /// Equals, but FixScript does not copy them and GetDiff does not report them.
            /// </summary>
            private object minimumSizes;
            public object MinimumSizes { 
                  get { return this.minimumSizes; }
                  set { if (value != this.minimumSizes) { OnPropertyChanging("MinimumSizes"); this.minimumSizes = value; OnPropertyChanged("MinimumSizes"); } }
            }	

            private object maximumSizes;
            public object MaximumSizes {
                  get { return maximumSizes; }
                  set { if (value != maximumSizes) { OnPropertyChanging("MaximumSizes"); maximumSizes = value; OnPropertyChanged("MaximumSizes"); } }
            }	

            /// <summary>
            /// The three filter hash settings are object-typed and take part only in Equals among
            /// this class's comparisons.
            /// </summary>
            private object filterMD5;
            public object FilterMD5 {
                  get { return filterMD5; }
                  set { if (value != filterMD5) { OnPropertyChanging("FilterMD5"); filterMD5 = value; OnPropertyChanged("FilterMD5"); } }
            }	

            private object filterSHA1;
            public object FilterSHA1 {
                  get { return filterSHA1; }
                  set { if (value != filterSHA1) { OnPropertyChanging("FilterSHA1"); filterSHA1 = value; OnPropertyChanged("FilterSHA1"); } }
            }	

            private object filterSHA256;
            public object FilterSHA256 {
                  get { return filterSHA256; }
                  set { if (value != filterSHA256) { OnPropertyChanging("FilterSHA256"); filterSHA256 = value; OnPropertyChanged("FilterSHA256"); } }
            }	

            /// <summary>
            /// ContentRegex is an object, unlike the string-typed Regex above, and the indexer does
            /// not check it.
            /// </summary>
            private object contentRegex;
            public object ContentRegex {
                  get { return contentRegex; }
                  set { if (value != contentRegex) { OnPropertyChanging("ContentRegex"); contentRegex = value; OnPropertyChanged("ContentRegex"); } }
            }	

            /// <summary>
            /// Off by default. FixScript and GetDiff both treat it with the same one-way rule as
            /// the other flags.
            /// </summary>
            private bool andOperator;
            public bool AndOperator {
                  get { return andOperator; }
                  set { if (value != andOperator) { OnPropertyChanging("AndOperator"); andOperator = value; OnPropertyChanged("AndOperator"); } }
            }	

            private bool getStrings;
            public bool GetStrings {
                  get { return getStrings; }
                  set { if (value != getStrings) { OnPropertyChanging("GetStrings"); getStrings = value; OnPropertyChanged("GetStrings"); } }
            }	

            /// <summary>
            /// Defaults to a boxed 8 and is one of the three values the indexer passes to
            /// TryParseObjectAsInt.
            /// </summary>
            private object shortestMatchedString = 8;
            public object ShortestMatchedString {
                  get { return shortestMatchedString; }
                  set { if (value != shortestMatchedString) { OnPropertyChanging("ShortestMatchedString"); shortestMatchedString = value; OnPropertyChanged("ShortestMatchedString"); } }
            }	

            private bool includeFiles = true;
            public bool IncludeFiles { 
            get { return this.includeFiles; }
            set { if (value != this.includeFiles) { OnPropertyChanging("IncludeFiles"); this.includeFiles = value; OnPropertyChanged("IncludeFiles"); } }
            }	

            private bool includeDirectories = true;
            public bool IncludeDirectories { 
            get { return this.includeDirectories; }
            set { if (value != this.includeDirectories) { OnPropertyChanging("IncludeDirectories"); this.includeDirectories = value; OnPropertyChanged("IncludeDirectories"); } }
            }	

            /// <summary>
            /// GetResources defaults to true, while GetResourceData below defaults to false.
            /// </summary>
            private bool getResources = true;
            public bool GetResources { 
                  get { return this.getResources; }
                  set { if (value != this.getResources) { OnPropertyChanging("GetResources"); this.getResources = value; OnPropertyChanged("GetResources"); } }
            }

            private bool getResourceData;
            public bool GetResourceData {
                  get { return getResourceData; }
                  set { if (value != getResourceData) { OnPropertyChanging("GetResourceData"); getResourceData = value; OnPropertyChanged("GetResourceData"); } }
            }

            private bool getVersionInfo = true;
            public bool GetVersionInfo { 
                  get { return this.getVersionInfo; }
                  set { if (value != this.getVersionInfo) { OnPropertyChanging("GetVersionInfo"); this.getVersionInfo = value; OnPropertyChanged("GetVersionInfo"); } }
            }

            /// <summary>
            /// Compared only in Equals. No validation rule, merge or diff entry covers it.
            /// </summary>
            private object excludeResourceTypes;
            public object ExcludeResourceTypes {
                  get { return excludeResourceTypes; }
                  set { if (value != excludeResourceTypes) { OnPropertyChanging("ExcludeResourceTypes"); excludeResourceTypes = value; OnPropertyChanged("ExcludeResourceTypes"); } }
            }	
	
            /// <summary>
            /// PreserveTimes, ActiveFiles, DeletedFiles and ParseNTFSIndexBuffers all default to
            /// true.
            /// </summary>
            private bool preserveTimes = true;
            public bool PreserveTimes { 
                  get { return this.preserveTimes; }
                  set { if (value != this.preserveTimes) { OnPropertyChanging("PreserveTimes"); this.preserveTimes = value; OnPropertyChanged("PreserveTimes"); } }
            }	

            private bool activeFiles = true;
            public bool ActiveFiles {
                  get { return activeFiles; }
                  set { if (value != activeFiles) { OnPropertyChanging("ActiveFiles"); activeFiles = value; OnPropertyChanged("ActiveFiles"); } }
            }	

            private bool deletedFiles = true;
            public bool DeletedFiles {
                  get { return deletedFiles; }
                  set { if (value != deletedFiles) { OnPropertyChanging("DeletedFiles"); deletedFiles = value; OnPropertyChanged("DeletedFiles"); } }
            }	

            private bool parseNTFSIndexBuffers = true;
            public bool ParseNTFSIndexBuffers {
                  get { return parseNTFSIndexBuffers; }
                  set { if (value != parseNTFSIndexBuffers) { OnPropertyChanging("ParseNTFSIndexBuffers"); parseNTFSIndexBuffers = value; OnPropertyChanged("ParseNTFSIndexBuffers"); } }
            }	
	
            /// <summary>
            /// Returning null reports no whole-object error. All messages come from the indexer
            /// instead.
            /// </summary>
            public string Error {
                  get { return null; }
            }

            /// <summary>
            /// Validates the property named by columnName and returns its message, or an empty
            /// string when there is nothing to report. Names without a case below fall through with
            /// an empty result.
            /// </summary>
            public string this[string columnName] {
                  get {
                        // The result starts empty, so a property without a rule, or one that
                        // passes its rule, reports no error.
                        string validationResult = string.Empty;
                        // The column's earlier entry is cleared first. This way a value that now
                        // passes leaves no stale error, and the Add below never meets an entry
                        // left over for the same column.
                        ParameterValidationError.Remove(columnName);
                        switch (columnName) {
                              case "Path": {
                                          // Both null and the empty string fail. A path made only
                                          // of spaces passes.
                                          if (string.IsNullOrEmpty(this.Path))
                                                validationResult = "Path is Required";
                                          break;
                                    }
                              case "Depth": {
                                          // The three guards skip validation for null, for an
                                          // empty text form, and for an object whose ToString
                                          // returns "System.Object", which is what a plain object
                                          // instance returns. For example, Depth "abc" reaches
                                          // TryParseObjectAsInt, while Depth null returns an empty
                                          // string.
                                          if (Depth != null && !string.IsNullOrEmpty(Depth.ToString()) && !Depth.ToString().Equals("System.Object")) {
                                                // The returned text becomes the error message. A
                                                // non-empty result is recorded below.
                                                validationResult = this.TryParseObjectAsInt(Depth);
                                          }
                                          break;
                                    }
                              case "ScanEntryPointDistance": {
                                          if (ScanEntryPointDistance != null && !string.IsNullOrEmpty(ScanEntryPointDistance.ToString()) && !ScanEntryPointDistance.ToString().Equals("System.Object")) {
                                                validationResult = this.TryParseObjectAsInt(ScanEntryPointDistance);
                                          }
                                          break;
                                    }
                              case "ShortestMatchedString": {
                                          if (ShortestMatchedString != null && !string.IsNullOrEmpty(ShortestMatchedString.ToString()) && !ShortestMatchedString.ToString().Equals("System.Object")) {
                                                validationResult = this.TryParseObjectAsInt(ShortestMatchedString);
                                          }
                                          break;
                                    }
                        }
                        // Only a non-empty message is recorded, so a passing value leaves the
                        // column absent from ParameterValidationError.
                        if (!string.IsNullOrEmpty(validationResult)) {
                              ParameterValidationError.Add(columnName, validationResult);
                        }
                        // The whole script is revalidated on every call, even for names with no
                        // rule here, after ParameterValidationError has been updated.
                        Script.ValidateScript();
                        // Data binding reads an empty string as valid and any other text as the
                        // message to show.
                        return validationResult;
                  }
            }
      
            /// <summary>
            /// These are the three values the Mode setting can take. A new instance starts in Raw.
            /// </summary>
            public enum FileMode {
                  API,
                  Raw,
                  Both
            }
      }
}
