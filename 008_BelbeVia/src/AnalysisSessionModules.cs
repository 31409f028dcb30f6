/*
 * Keeps a list of session modules and lets callers fetch one by its ModuleGenerator value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelbeVia
{
	public class AnalysisSessionModules : List<AnalysisSessionModule>
	{
		/// <summary>
		/// Gives the first module whose ModuleGenerator equals the key, or the default when none
		/// does.
		/// </summary>
		public AnalysisSessionModule this[string moduleGenerator]
		{
			get { return Find((AnalysisSessionModule sessionModule) => sessionModule.ModuleGenerator == moduleGenerator); }
		}
	}
}
