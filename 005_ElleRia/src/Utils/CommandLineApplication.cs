/*
 * Runs a command-line tool whose commands are types marked with CommandLineCommandAttribute that
 * implement ICommandLineCommand. CommandLineApplication collects those types by command text,
 * prints a banner, picks the command from the first argument and creates an instance.
 * ExecuteCommand then hands the arguments to an IArgumentsToObjectPropertiesAdapter. The default
 * adapter fills properties marked with CommandLineParameterAttribute from defaults and from
 * switches parsed by CommandLineArguments, and then checks required and file parameters. A
 * CommandLineException ends in a message followed by that command's usage text, which is built
 * from the same attributes. Commands must be loaded through Initialize or a LoadCommands overload
 * before Run is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Diagnostics;

namespace ElleRia.Utils
{
    public class CommandLineApplication
    {
        /// <summary>
        /// Creates one shared instance on first access; LoadCommands(IEnumerable&lt;string&gt;)
        /// reports load failures through this shared instance's Error writer.
        /// </summary>
        public static CommandLineApplication Application
        {
            get
            {
                if(application==null)
                {
                    application = new CommandLineApplication();
                }
                return application;
            }
        }
        static CommandLineApplication application = null;

 
        /// <summary>
        /// Banner, usage and messages go to Out and error text to Error, but Run hands the running
        /// command the console streams instead of these fields.
        /// </summary>
        public TextWriter Out = Console.Out;
        public TextWriter Error = Console.Error;
                
        public CommandLineApplication()
        {
            CLICommandTypes = new Dictionary<string, Type>();
            Configurator = new ArgumentsToObjectPropertiesAdapter();
        }

        
        /// <summary>
        /// Maps the command text typed as the first argument to the command type; Run creates an
        /// instance through the type's parameterless constructor.
        /// </summary>
        public Dictionary<string,Type> CLICommandTypes
        {
            get;
            set;
        }

        [DebuggerStepThrough]
        public void Initialize()
        {
            // Only the entry assembly is scanned; commands in other assemblies need a LoadCommands
            // call.
            LoadCommands(Assembly.GetEntryAssembly());
        }

        [DebuggerStepThrough]
        public void LoadCommands(Assembly assembly)
        {
            LoadCommands(assembly.GetExportedTypes());
        }

        [DebuggerStepThrough]
        public void LoadCommands(params Type[] types)
        {
            foreach (Type type in types)
            {
                CommandLineCommandAttribute attrib = AttributeUtils.GetAttribute<CommandLineCommandAttribute>(type);
                if (attrib != null)
                {
                    string text = attrib.Text;
                    // Types without the attribute are ignored, and a later type with the same text
                    // replaces the earlier one, so the last one loaded wins.
                    CLICommandTypes[text] = type;
                }
            }
        }

        public static string ProductTitle
        {
            get
            {
                string s= AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(AssemblyProductAttribute), "Product");
                return s;
            }
        }

        public static string ApplicationTitle
        {
            get
            {
                string s = AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(AssemblyTitleAttribute), "Title");
                return s;
            }
        }

        public static string ProductCopyright
        {
            get
            {
                string s = AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(AssemblyCopyrightAttribute), "Copyright");
                if (s != null)
                {
                    s = s.Replace("©", "(C)");
                }
                return s;
            }
        }

        public static string ProductVersion
        {
            get
            {
                return AssemblyUtils.GetDisplayableAssemblyVersion();
            }
        }


        /// <summary>
        /// Builds one usage entry from a property's CommandLineParameterAttribute; all three
        /// outputs are null when the property has none, which EnumParameterUsage treats as skip. A
        /// bool property, or any type a bool can be assigned to such as object, shows as -name, and
        /// others show as -name:&lt;TypeName&gt;. AllowMultiple repeats the form with an ellipsis,
        /// and an optional parameter is bracketed: an optional repeatable String named in gives
        /// [-in:&lt;String&gt; [-in:&lt;String&gt;...]].
        /// </summary>
        public void GetParameterUsage(PropertyDescriptor pd, out string shortName, out string usage, out string advancedUsage)
        {
            CommandLineParameterAttribute clpa = (CommandLineParameterAttribute)pd.Attributes[typeof(CommandLineParameterAttribute)];            
            if (clpa == null)
            {
                shortName = null;
                usage = null;
                advancedUsage = null;
                return;
            }
            advancedUsage = clpa.AdvancedUsage;
            if (pd.PropertyType.IsAssignableFrom(typeof(Boolean)))                
            {
                shortName = String.Format("-{0}", clpa.Text);
            }
            else
            {
                shortName = String.Format("-{0}:<{1}>", clpa.Text, pd.PropertyType.Name);
            }
            if (clpa.AllowMultiple)
            {
                shortName += String.Format(" [{0}...]", shortName);
            }
            if (!clpa.IsRequired)
            {
                shortName = String.Format("[{0}]", shortName);
            }

            usage = clpa.Usage;
            if (clpa.DefaultValue != null)
            {
                if (pd.PropertyType.IsAssignableFrom(typeof(Boolean)))
                {
                    // Matches the bool rule in ConvertAndSetArgument's fallback, where empty text
                    // converts to true and any other text to false.
                    if (clpa.DefaultValue == String.Empty)
                    {
                        usage += String.Format(" (true by default)", clpa.DefaultValue);
                    }
                    else
                    {
                        usage += String.Format(" (false by default)", clpa.DefaultValue);
                    }
                }
                else
                {
                    usage += String.Format(" (\"{0}\" by default)", clpa.DefaultValue);
                }
            }
            if (clpa.Example != null)
            {
                usage += String.Format(" Example: \"{0}\"", clpa.Example);
            }
            return;
        }

        public IEnumerable<string> EnumParameterUsage(Object obj)        
        {           
            return EnumParameterUsage(obj, "{0}  {1}\n{2}", false);
        }


        /// <summary>
        /// Yields the command's own usage line first when obj carries CommandLineCommandAttribute,
        /// then one line per attributed property, but only when obj is a Type; an instance yields
        /// no property lines. In paramformat, {0} is the switch form, {1} the usage text and {2}
        /// the advanced text.
        /// </summary>
        public IEnumerable<string> EnumParameterUsage(Object obj, string paramformat, bool includeAdvanced)
        {
            CommandLineCommandAttribute clca = AttributeUtils.GetAttribute<CommandLineCommandAttribute>(obj);
            if (clca != null)
            {
                yield return clca.Usage;
            }
            Type type = obj as Type;
            if (type != null)
            {
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(type);
                foreach (PropertyDescriptor pd in pdc)
                {
                    string shortName;
                    string usage;
                    string advancedUsage;
                    GetParameterUsage(pd, out shortName, out usage, out advancedUsage);
                    if (shortName == null && usage == null)
                    {
                        continue;
                    }
                    // Setting AdvancedUsage marks a parameter as advanced, which hides it unless
                    // includeAdvanced is set; Run sets that flag when -? is given.
                    if ((!includeAdvanced) && advancedUsage != null)
                    {
                        continue;
                    }
                    // A null advanced text formats as empty, and Trim removes the trailing newline
                    // and indent this leaves, so "-x  Sets x\n    " becomes "-x  Sets x".
                    string s = string.Format(paramformat, shortName, usage, advancedUsage).Trim();
                    yield return s;
                }
            }
        }
      


        

        /// <summary>
        /// Throws KeyNotFoundException for text that is not a registered command; the null check
        /// drops the command line when the attribute has no Usage.
        /// </summary>
        public string GetCommandUsage(string text)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}  ", text);
            Type type = CLICommandTypes[text];
            foreach (string s in EnumParameterUsage(type, "{0}  {1}\n    {2}", IsAdvanced))
            {
                if (s != null)
                {
                    sb.AppendFormat("  {0}{1}", s,Environment.NewLine);
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Always returns 1, so callers can return it as the exit code. The command list is printed
        /// only when args is not null, and a null message prints an empty line.
        /// </summary>
        public int Usage(string message, string[] args)
        {
            Out.WriteLine(message);
            
            if (args != null)
            {
                foreach (string s in CLICommandTypes.Keys)
                {
                    Out.WriteLine(GetCommandUsage(s));
                }                
            }
            return 1;
        }

        public IArgumentsToObjectPropertiesAdapter Configurator
        {
            get;
            set;
        }

        /// <summary>
        /// Set by Run when -? is present; GetCommandUsage then includes advanced parameters.
        /// </summary>
        private bool IsAdvanced;

        public int Run(string[] args)
        {
            // This check sits outside the try block, so this exception reaches the caller instead
            // of becoming exit code 1.
            if (CLICommandTypes == null || CLICommandTypes.Count < 1)
            {                                
                throw new ApplicationException("No commands are configured. CommandLine.Application.Initialize will load commands from the Entry assembly only. To load additional commands, use CommandLine.Application.LoadCommands(assembly).");
            }
            try
            {
                CommandLineArguments clArgs = new CommandLineArguments(args);
                // The indexer returns empty text for a bare switch and null when the switch is
                // absent, so -nobanner, --nobanner and /nobanner all suppress the banner.
                bool noBanner = clArgs["nobanner"] != null;
                if (!noBanner)
                {
                    if (!String.IsNullOrEmpty(ProductTitle))
                    {
                        Out.WriteLine("{0} {1}   [{2}]", ApplicationTitle, ProductVersion, ProductTitle);
                    }
                    else
                    {
                        Out.WriteLine("{0} {1}", ApplicationTitle, ProductVersion);
                    }
                    if (!String.IsNullOrEmpty(ProductCopyright))
                    {
                        Out.WriteLine("{0}", ProductCopyright);
                    }
                    Out.WriteLine();
                }
                IsAdvanced = clArgs["?"] != null;
                if (args.Length == 0)
                {
      
                    return Usage(null, args);
                }
                // The command text stays as the first element; CommandLineArguments stores such
                // bare values under the empty key, which Configure leaves out of its
                // unknown-argument check.
                List<string> commandArgs = new List<string>(args);

                String text = args[0];

                if (noBanner)
                {
                    // Removes only the first element that is exactly -nobanner, after which the
                    // command text is the new first element: "-nobanner build -x" runs build with
                    // "build -x".
                    commandArgs.Remove("-nobanner");
                    if (commandArgs.Count == 0)
                    {
                        return Usage(null, args);
                        
                    }
                    text = commandArgs[0];
                }

                if (!this.CLICommandTypes.ContainsKey(text))
                {                                        
                    return Usage(text + " is not a command.", args);
                }

                Type cmdType = CLICommandTypes[text];
                // create an instance of the command object
               
                ICommandLineCommand command = (ICommandLineCommand)Activator.CreateInstance(cmdType);
               
                // Its return value is the process exit code produced by ExecuteCommand.
                int rc = ExecuteCommand(Console.In, Console.Out, Console.Error, command, commandArgs.ToArray());
               
                return rc;
            }
            catch (CommandLineException ex)
            {
                // Prints the message, then the usage of the command named by the exception,
                // directly or through Instance. For example, with -? after a command whose
                // attribute keeps ThrowOnUnknownParams set, Configure throws "Unknown arguments:
                // ?", and the usage shown here includes advanced parameters.
                Error.WriteLine(ex.Message);
                if(ex.Instance!=null)
                {
                    CommandLineCommandAttribute attrib = AttributeUtils.GetAttribute<CommandLineCommandAttribute>(ex.Instance);

                    if (ex.Command == null)
                    {
                        ex.Command = attrib;
                    }
                }
                if (ex.Command != null)
                {
         
                    Out.WriteLine("Usage:");
                    Out.WriteLine(GetCommandUsage(ex.Command.Text));
                }
                return 1;
            }
            catch(Exception ex)
            {
                // Any other failure prints the full exception, stack trace included, and also
                // exits with 1.
                Error.WriteLine(ex.ToString());
                return 1;
            }
        }


        /// <summary>
        /// Configures, validates and runs one command instance, then returns its integer result.
        /// With arguments, Configure sets defaults and then switch values; with none, only a
        /// command that is not a CommandLineCommandBase gets defaults here. An Exception the
        /// command stores during Run is thrown again from here, so Run's handlers report it.
        /// </summary>
        public int ExecuteCommand(TextReader input, TextWriter output, TextWriter error, ICommandLineCommand command, params string[] args)
        {
            if (args == null || args.Length == 0)
            {
                CommandLineCommandBase instance = command as CommandLineCommandBase;
                if (instance == null)
                {
                    // configure with default values
                    Configurator.SetDefaultValues(command);
                }
            }
            else
            {
                // configure the command via command line args
                Configurator.Configure(command, args);
            }
            // Runs after configuration, so the required and file checks see defaults and switch
            // values together.
            Configurator.Validate(command);
            // execute the command
            command.Input = input;
            command.Output = output;
            command.Error = error;
            command.Run();

            if (command.Exception != null)
            {
                throw command.Exception;
            }
            return command.GetResultAsInt();           
        }

        public void LoadCommands(StringCollection addonAssembies)
        {
            List<string> lst = new List<string>(addonAssembies.Cast<string>());
            LoadCommands(lst);
        }

        public void LoadCommands(params string[] addonAssemblies)
        {
            // The cast selects the IEnumerable<string> overload; without it the call would bind to
            // this params overload again and recurse without end.
            LoadCommands((IEnumerable<string>)addonAssemblies);
        }

        public void LoadCommands(IEnumerable<string> addonAssemblies)
        {
            foreach (string s in addonAssemblies)
            {
                try
                {
                    string pathToAddonAssembly = s;
                    // A relative name not found from the current directory is looked up next to
                    // the entry assembly; rooted paths are used as given.
                    if (!File.Exists(pathToAddonAssembly) && !Path.IsPathRooted(pathToAddonAssembly))
                    {
                        // try the path of main assembly
                        pathToAddonAssembly = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), pathToAddonAssembly);
                    }
                    Assembly addonAssembly = Assembly.LoadFrom(pathToAddonAssembly);
                    LoadCommands(addonAssembly);
                }
                catch (Exception ex)
                {
                    // Each failing assembly is reported by name and skipped, so the remaining
                    // entries still load; the message goes to the shared Application's Error, not
                    // this instance's.
                    Application.Error.WriteLine(String.Format("{0}: {1}", s, ex.Message));
                }
            }
        }

    }


    public class ArgumentsToObjectPropertiesAdapter : IArgumentsToObjectPropertiesAdapter
    {

        /// <summary>
        /// Sets one property from a value that is usually a string or a string array; a value
        /// already of the property type is set as is. Otherwise a TypeConverter for the property
        /// type is tried. When that converter cannot be used, the text is parsed with the current
        /// culture for float, int and DateTime, or wrapped as a one-element string array. A
        /// FormatException becomes a CommandLineException of the form name: invalid TypeName value
        /// "text", and other exceptions pass through.
        /// </summary>
        public virtual void ConvertAndSetArgument(PropertyDescriptor pd, string text, object obj, object val)
        {
            try
            {
                if (val.GetType() != pd.PropertyType)
                {
                    TypeConverter tc = TypeDescriptor.GetConverter(pd.PropertyType);
                    if (tc.CanConvertFrom(val.GetType()) && tc.CanConvertTo(pd.PropertyType))
                    {
                        val = tc.ConvertFrom(val);
                    }
                    else
                    {
                        if (pd.PropertyType.IsAssignableFrom(typeof(float)))
                        {
                            val = float.Parse((String)val);
                        }
                        else if (pd.PropertyType.IsAssignableFrom(typeof(int)))
                        {
                            val = int.Parse((String)val);
                        }
                        else if (pd.PropertyType.IsAssignableFrom(typeof(DateTime)))
                        {
                            val = DateTime.Parse((String)val);
                        }
                        else if (pd.PropertyType.IsAssignableFrom(typeof(String[])))
                        {
                            val = new String[] { (String)val };
                        }
                        // This is a separate check after the chain: a bool becomes true only for
                        // empty text, which is what a bare switch such as -verbose stores.
                        if (pd.PropertyType.IsAssignableFrom(typeof(Boolean)))
                        {
                            val = ((String)val == String.Empty);
                        }
                    }
                }
                pd.SetValue(obj, val);
            }
            catch (FormatException)
            {
                string s = string.Format("{0}: invalid {1} value \"{2}\"", text, pd.PropertyType.Name, val);
                throw new CommandLineException(s);
            }
            return;


        }



        /// <summary>
        /// Applies each attributed property's default, with DefaultValueField taking precedence
        /// over DefaultValue; properties with neither keep their current value. The field is looked
        /// up on the object's runtime type with non-public static and instance binding flags, and a
        /// missing field throws ApplicationException naming the field and the parameter.
        /// </summary>
        public void SetDefaultValues(Object obj)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(obj);
            foreach (PropertyDescriptor pd in properties)
            {
                CommandLineParameterAttribute attrib = (CommandLineParameterAttribute)pd.Attributes[typeof(CommandLineParameterAttribute)];
                if (attrib == null)
                {
                    continue;
                }
                object val = pd.GetValue(obj);
                if (attrib.DefaultValueField != null)
                {
                    Type defaultFieldValueContainer = obj.GetType();
                    FieldInfo fi = defaultFieldValueContainer.GetField(attrib.DefaultValueField, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                    if (fi == null)
                    {
                        throw new ApplicationException(string.Format("DefaultValueSource field \"{0}\" for parameter \"{1}\" not found using type {2} [{3}]", attrib.DefaultValueField, attrib.Text, obj.GetType(), obj));
                    }
                    object defVal = fi.GetValue(obj);
                    ConvertAndSetArgument(pd, attrib.Text, obj, defVal);
                }
                else if (attrib.DefaultValue != null)
                {
                    ConvertAndSetArgument(pd, attrib.Text, obj, attrib.DefaultValue);
                }
            }

            return;
        }

        /// <summary>
        /// Fills obj in three steps. Defaults are set first. One pass over the attributed
        /// properties then checks required switches, rejects repeats unless AllowMultiple is set,
        /// and converts the values. Finally, any switch no property claimed is reported.
        /// ThrowOnUnknownParams comes from the command attribute and is true when the type has
        /// none.
        /// </summary>
        public virtual void Configure(Object obj, string[] args)
        {
            SetDefaultValues(obj);
            CommandLineArguments clArgs = new CommandLineArguments(args);
            Type objType = obj.GetType();

            bool throwOnUnknownParams = true;
            CommandLineCommandAttribute commandAttib = AttributeUtils.GetAttribute<CommandLineCommandAttribute>(objType);
            if (commandAttib != null)
            {
                throwOnUnknownParams = commandAttib.ThrowOnUnknownParams;
            }
            List<string> unknownParams = new List<string>();
            foreach (string key in clArgs.Parameters.Keys)
            {
                // The empty key holds bare values such as the command text, so it never counts as
                // unknown.
                if (!String.IsNullOrEmpty(key))
                {
                    unknownParams.Add(key);
                }
            }


            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(obj);
            List<string> requiredProperties = new List<string>();
            foreach (PropertyDescriptor pd in pdc)
            {
                CommandLineParameterAttribute clpa = (CommandLineParameterAttribute)pd.Attributes[typeof(CommandLineParameterAttribute)];
                if (clpa == null)
                {
                    continue;
                }
                if (clpa.IsRequired)
                {
                    // Only presence is tested, so a required switch given as a bare -name passes
                    // with empty text.
                    if (!clArgs.Parameters.ContainsKey(clpa.Text))
                    {
                        throw new CommandLineException("Missing \"" + clpa.Text + "\" argument") { Parameter = clpa, Command = commandAttib };
                    }
                }
                // GetValues returns every value collected for a repeated switch, or null when the
                // switch is absent, in which case the default stays.
                string[] vals = clArgs.Parameters.GetValues(clpa.Text);
                if (vals != null)
                {
                    if (vals.Length > 1 && !clpa.AllowMultiple)
                    {
                        throw new CommandLineException(string.Format("Only one {0} argument allowed", clpa.Text)) { Command = commandAttib, Parameter = clpa };
                    }
                    object val;
                    if (clpa.AllowMultiple)
                    {
                        // A repeatable switch is passed as the whole string array even when it was
                        // given once.
                        val = vals;
                    }
                    else
                    {
                        val = vals[0];
                    }
                    ConvertAndSetArgument(pd, clpa.Text, obj, val);
                }
                // Each property's name is removed whether or not it was given, so any names left
                // over were typed but match no parameter.
                unknownParams.Remove(clpa.Text);
            }
            if (unknownParams.Count > 0)
            {
                if (throwOnUnknownParams)
                {
                    throw new CommandLineException("Unknown arguments: " + CollectionUtils.Join(unknownParams, ",")) { Command = commandAttib };
                }
            }
            return;
        }



        /// <summary>
        /// Checks the final property values after configuration. A required property must not be
        /// null. Each path of a CommandLineFileParameterAttribute property, held as a string or a
        /// string array, is converted by PathUtils.GetPathFromUri and then checked for existence
        /// and writability as the attribute asks.
        /// </summary>
        public void Validate(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            CommandLineCommandAttribute commandAttrib = AttributeUtils.GetAttribute<CommandLineCommandAttribute>(obj.GetType());
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(obj);
            foreach (PropertyDescriptor pd in pdc)
            {
                CommandLineParameterAttribute clpa = (CommandLineParameterAttribute)pd.Attributes[typeof(CommandLineParameterAttribute)];
                if (clpa == null)
                {
                    continue;
                }
                var valObj = pd.GetValue(obj);
                // This also covers required properties that Configure never saw, as when
                // ExecuteCommand is called without arguments and only defaults were applied.
                if (clpa.IsRequired)
                {
                    if (valObj == null)
                    {                        
                        throw new CommandLineException("Missing \"" + clpa.Text + "\" argument") { Parameter = clpa, Command = commandAttrib };
                    }
                }
                CommandLineFileParameterAttribute clfpa = clpa as CommandLineFileParameterAttribute;
                if (clfpa != null)
                {
                    object val = pd.GetValue(obj);
                    var vals = new List<String>();
                    string[] valueArray = val as string[];
                    if (valueArray != null)
                    {
                        vals = new List<string>(valueArray);                        
                    }
                    else
                    {
                        vals = new List<string>();
                        // A single value is wrapped in a list; a null entry is skipped by the path
                        // check below.
                        vals.Add(val as String);
                    }
                    foreach (String uriOrPath in vals)
                    {
                        String filePath = uriOrPath;

                        if (filePath != null)
                        {
                            filePath = PathUtils.GetPathFromUri(filePath);
                            if (clfpa.MustExist)
                            {
                                if (!File.Exists(filePath))
                                {
                                    throw new CommandLineException(string.Format("{0}: file \"{1}\" does not exist", clfpa.Text, filePath)) { Command = commandAttrib, Parameter = clpa };
                                }
                            }
                            if (clfpa.MustBeWritable)
                            {
                                if (filePath != null)
                                {
                                    // File.OpenWrite opens with create-if-missing, so a writable
                                    // file that is absent is created empty by this check.
                                    try
                                    {
                                        // this will throw if not accesible
                                        FileStream fs = File.OpenWrite(filePath);
                                        // close it so we don't hold it open for no reason
                                        fs.Dispose();
                                    }
                                    catch (Exception)
                                    {
                                        // Any failure to open, not only an access denial, is
                                        // reported as not writable.
                                        throw new CommandLineException(string.Format("{0}: cannot write to file \"{1}\"", clfpa.Text, filePath)) { Command = commandAttrib, Parameter = clpa };
                                    }
                                }
                            }
                        }
                    }

                }
            }

        }

    }


    /// <summary>
    /// Marks a command property as a switch named by Text; usage, defaults and parsing all look the
    /// switch up by that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class CommandLineParameterAttribute : Attribute
    {
        private string text;

        /// <summary>
        /// Leaves Text null; with either constructor both booleans start as false.
        /// </summary>
        public CommandLineParameterAttribute()
        {
            IsRequired = false;
            AllowMultiple = false;
        }

        public string Text
        {
            get
            {
                return text;
            }
        }

        public CommandLineParameterAttribute(string text)
        {
            this.text = text;
        }

        public bool AllowMultiple
        {
            get;
            set;
        }

        public bool IsRequired
        {
            get;
            set;
        }

        public string Usage
        {
            get;
            set;
        }

        /// <summary>
        /// Text converted to the property type by ConvertAndSetArgument; for a bool, empty text
        /// means true.
        /// </summary>
        public string DefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// Name of a non-public field on the command type whose value becomes the default; it takes
        /// precedence over DefaultValue.
        /// </summary>
        public string DefaultValueField
        {
            get;
            set;
        }

        public string Example
        {
            get;
            set;
        }

        /// <summary>
        /// Any non-null value marks the parameter as advanced, hiding it from usage unless -? is
        /// given, and supplies the third usage column.
        /// </summary>
        public string AdvancedUsage
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Adds existence and writability checks that Validate performs after configuration, on paths
    /// first passed through PathUtils.GetPathFromUri.
    /// </summary>
    public class CommandLineFileParameterAttribute : CommandLineParameterAttribute
    {
        public bool MustExist
        {
            get;
            set;
        }

        public bool MustBeWritable
        {
            get;
            set;
        }

        public CommandLineFileParameterAttribute(string text)
            : base(text)
        {
            MustExist = false;
            MustBeWritable = false;
        }
    }


    /// <summary>
    /// Splits raw arguments into named switches and their values, collected in a
    /// NameValueCollection keyed by switch name.
    /// </summary>
    [DebuggerStepThrough]
    public class CommandLineArguments
    {        

        public ArgsCollection Parameters
        {
            get
            {
                return parameters;
            }


        }

        /// <summary>
        /// True when every named switch is present, including bare flags, whose value is empty text
        /// rather than null; an empty name list gives true.
        /// </summary>
        public bool DefinesAll(params string[] args)
        {
            foreach (string s in args)
            {
                if (this[s] == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts distinct names, including the empty key once any bare value has been seen.
        /// </summary>
        public int Count
        {
            get
            {

                return parameters.Count;
            }
        }

        private ArgsCollection parameters = new ArgsCollection();
        /// <summary>
        /// Splits on a leading -, -- or / and on = or :, keeping at most three pieces: -out:c:\x
        /// gives an empty piece, out and c:\x, with the later colon left in the value.
        /// </summary>
        private System.Text.RegularExpressions.Regex spliter = new System.Text.RegularExpressions.Regex(@"^-{1,2}|^/|=|:", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);  
        /// <summary>
        /// Strips one optional quote from each end of a value, so "a b" becomes a b.
        /// </summary>
        private System.Text.RegularExpressions.Regex remover = new System.Text.RegularExpressions.Regex(@"^['""]?(.*?)['""]?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Walks the arguments once and keeps a switch seen without a value as pending until the
        /// next argument settles it. A bare value fills the pending switch, while another switch or
        /// the end of the list leaves it with empty text. For example, -x 1 -y -z:2 gives x=1, y as
        /// empty text and z=2.
        /// </summary>
        public CommandLineArguments(string[] args)  
        {
            string currentParamName = null;
            foreach (string arg in args)
            {
                // Only arguments starting with - or / are split, so other text stays one bare
                // value even if it contains a colon.
                String[] strArray = (arg.StartsWith("-") || arg.StartsWith("/")) ? spliter.Split(arg, 3) : new String[] { arg };
                switch (strArray.Length)
                {
                    case 1:
                        // A bare value right after "-name" becomes that switch's value, and a
                        // repeated switch collects one more value each time.
                        if (currentParamName != null)
                        {
                            strArray[0] = remover.Replace(strArray[0], "$1");
                            this.parameters.Add(currentParamName, strArray[0]);
                            currentParamName = null;
                        }
                        // Every bare value, whether consumed or not, also overwrites the empty
                        // key, which ends up holding the last one.
                        parameters[string.Empty] = strArray[0];
                        break;
                    case 2:
                        if (currentParamName != null)
                        {
                            // The pending switch got no value, so it is stored as a flag before
                            // the new name becomes pending.
                            this.parameters.Add(currentParamName, string.Empty);
                        }                        
                        currentParamName = strArray[1];
                        break;
                    case 3:
                        if (currentParamName != null)
                        {
                            this.parameters.Add(currentParamName, string.Empty);
                        }                        
                        currentParamName = strArray[1];
                        strArray[2] = remover.Replace(strArray[2], "$1");
                        parameters.Add(currentParamName, strArray[2]);
                        currentParamName = null;
                        break;
                }
            }
            // A switch still pending at the end is stored with empty text, so a trailing -verbose
            // counts as given.
            if (currentParamName != null)
            {
                this.parameters.Add(currentParamName, string.Empty);
            }
        }



        /// <summary>
        /// Returns null for an absent switch and empty text for a bare flag; several values come
        /// back joined with commas by NameValueCollection.
        /// </summary>
        public string this[string param]
        {
            get
            {
                return (parameters[param]);
            }
        }

        // Helper Classes
        public class ArgsCollection : NameValueCollection    
        {
            /// <summary>
            /// Compares names with string ==, so the match is ordinal and case-sensitive.
            /// </summary>
            public bool ContainsKey(string parameter)
            {
                return null != Array.Find(AllKeys, m => m == parameter);                                    
            }
        }
    }




}
