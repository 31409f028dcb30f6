/*
 * Describes an object to build by reflection: a type inherited from CustomType plus property
 * settings serialized as "Set" elements with a "name" attribute. CreateAndConfigure builds an
 * instance with the parameterless constructor and passes it to Configure. Configure checks that
 * the object fits Type and then sets each named public property in list order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
	public class CustomInstance : CustomType
	{
		private PropertySettingList properties;
		
		public CustomInstance()
			: base()
		{
		}

		public CustomInstance(string typeString)
			: base(typeString)
		{
		}

		public CustomInstance(Type type)
			: base(type)
		{
		}
		
		[XmlElement("Set")]
		public PropertySettingList Properties
		{
			get { return properties; }
			set { properties = value; }
		}
		public class PropertySetting
		{
			private string name;
			private object value;
			
			[XmlAttribute("name")]
			public string Name
			{
				get { return name; }
				set { name = value; }
			}
			public object Value
			{
				get { return value; }
				set { this.value = value; }
			}
		}
		
		public class PropertySettingList : List<PropertySetting>
		{
		}

		public void Configure (object o)
		{
			this.Configure(o, Console.Error);
		}

		/// <summary>
		/// Type also reads null when loading failed, so that case throws here too. A setting whose
		/// name matches no property of Type is skipped without a message.
		/// </summary>
		public void Configure (object o, TextWriter errorOutput)
		{
			if (this.Type == null)
			{
				throw new ArgumentNullException("Type is not initialized");
			}
			
			if (o == null)
			{
				throw new ArgumentNullException("o");
			}
			
			if (! this.Type.IsAssignableFrom(o.GetType()))
			{
				throw new ApplicationException(string.Format("Object must be a {0}", this.Type));
			}

			if (this.Properties == null)
			{
				return;
			}
			
			foreach (PropertySetting ps in this.Properties)
			{
				try
				{
					var pi= this.Type.GetProperty(ps.Name);
					
					if (pi == null)
					{
						continue;
					}
					
					pi.SetValue(o, ps.Value, null);
				}
				catch (Exception ex)
				{
					// A failed setting, for example one whose value has the wrong type, is logged
					// as the setting, a colon and the message, then the full exception on a new
					// line. The loop then goes on to the next setting.
					errorOutput.WriteLine(string.Format("{1}:{2}{0}{3}", Environment.NewLine, ps, ex.Message, ex.ToString()));
				}
			}
		}
		
		public object CreateAndConfigure ()
		{
			// Returns null when no type is set or the type could not be loaded.
			if (this.Type == null)
			{
				return null;
			}
			
			var o = Activator.CreateInstance(this.Type);
			
			this.Configure(o);
			
			return o;
		}
	}
}
