/*
 * Builds the data-format registry. The static constructor runs InitDataFormatRegistry, which loads
 * every XSD format defined in this assembly at priority 0 and then adds priority -1 aliases whose
 * schema URIs swap one known host for another. AliasByURI makes that swap on the Schema string and
 * on the noNamespaceSchemaLocation user data of a clone. The published properties look up named
 * sets in DataFormat.Sets, which item classes join through their MemberOf attribute argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quarizo.Apollo
{
	public class FentaLioFormat : DataFormat
	{
        private static readonly string SvnSchemasTag;

		static FentaLioFormat()
		{
            SvnSchemasTag = Apollo.Properties.Settings.Default.SvnSchemasTag;
			InitDataFormatRegistry();
		}
		
		public static void InitializeKnownMimeTypesFromDataFormatsDatabase()
		{
			InitDataFormatRegistry();
		}

        /// <summary>
        /// The delegate handles one format at a time and returns null for a format with no Schema,
        /// or with no occurrence of currentString in either place. For example, with the first two
        /// hosts of SchemaHosts, a Schema made of the first host plus 2013/11/ becomes the second
        /// host plus 2013/11/ on the clone.
        /// </summary>
        private static IEnumerable<DataFormat> AliasByURI(IEnumerable<DataFormat> dataFormats, int priority, string currentString, string legacyString)
        {
            return DataFormat.Alias(dataFormats, priority, delegate(DataFormat df)
            {
                if (df.Schema == null)
                    return null;

                string noNameSpace = null;
                if (df.UserData != null)
                    noNameSpace = df.UserData["noNamespaceSchemaLocation"] as string;

                bool changed = false;
                // Both replacements go to the same clone, so a format whose Schema and
                // noNamespaceSchemaLocation both contain currentString yields one alias with both
                // rewritten.
                DataFormat trimmed = (DataFormat)df.Clone();
                if (df.Schema.Contains(currentString))
                {
                    trimmed.Schema = df.Schema.Replace(currentString, legacyString);
                    changed = true;
                }

                if (noNameSpace != null && noNameSpace.Contains(currentString))
                {
                    trimmed.UserData.Update("noNamespaceSchemaLocation", noNameSpace.Replace(currentString, legacyString));
                    changed = true;
                }

                // Only return a trimmed version if there was a change
                if (!changed)
                    return null;
                return trimmed;
            });
        }

        /// <summary>
        /// The schema bases the item classes and ItemBase name; a list written under any of them
        /// finds its item type through the aliases made below.
        /// </summary>
        private static readonly string[] SchemaHosts =
        {
            "http://schemas.quarizo.com/", "http://schemas.vendor.example/", "http://schemas.quarizo.example/"
        };

		private static void InitDataFormatRegistry()
		{
            // ToList runs the loading query once, so every alias pass below works on the same list
            // instead of enumerating AddFromAssembly's result again for each pair.
            List<DataFormat> loaded = LoadXsdDataFormats(0, typeof(FentaLioFormat).Assembly.Location).ToList();
            foreach (string current in SchemaHosts)
            {
                // Every ordered pair of distinct hosts is visited, which is six passes for three
                // hosts, so a format whose schema names one host is aliased under each of the
                // other two.
                foreach (string legacy in SchemaHosts.Where(h => h != current))
                {
                    AliasByURI(loaded, -1, current, legacy);
                }
            }
		}	
		/// <summary>
		/// The set key is the same string that item classes give as MemberOf in their XsdDataFormat
		/// attribute.
		/// </summary>
		[Publish]
		public static DataFormatList ResultDataOnly
		{
			get { return DataFormat.Sets["ResultDataOnly"]; }
		}

        [Publish]
        public static DataFormatList DiffRecognized
        {
            get { return DataFormat.Sets["DiffRecognized"]; }
        }

        [Publish]
        public static DataFormatList TimeLineRecognized
        {
            get { return DataFormat.Sets["TimeLineRecognized"]; }
        }
		
        /// <summary>
        /// Keeps only formats whose SchemaType is "xsd". InitDataFormatRegistry passes 0 here, so
        /// the aliases it adds at -1 get a lower number than the loaded formats.
        /// </summary>
        public static IEnumerable<DataFormat> LoadXsdDataFormats(int basePriority, string assemblyPath)
        {
            return DataFormat.Sets.AddFromAssembly(assemblyPath, typeof(DataFormat).FullName, "Known", basePriority, df => df.SchemaType == "xsd");
        }
	}
}
