/*
 * Keeps a type reference as a string for XML serialization and resolves it to a Type on demand.
 * Setting Type writes back a "FullName, AssemblyName" string. Reading Type reloads whenever the
 * cached type's assembly-qualified name does not start with the current string, so editing
 * TypeString replaces the cached type. A load failure is caught in the getter, stored, and
 * reported through GetLoadException and ToString.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using ElleRia.Utils;
using System.Reflection;

namespace ElleRia.Utils
{
	public class CustomType
	{
		private string typeString;
		private Type type;
		private Exception loadException;

		public CustomType()
		{
			this.ThrowOnTypeLoadError = true;
		}

		public CustomType(string typeString)
		{
			this.typeString = typeString;
			this.ThrowOnTypeLoadError = true;
		}

		public CustomType(Type type)
		{
			this.Type = type;
			this.ThrowOnTypeLoadError = true;
		}

		/// <summary>
		/// Leaves out version, culture and key: type Foo.Bar in assembly Foo.Lib gives "Foo.Bar,
		/// Foo.Lib".
		/// </summary>
		public static string GetTypeString (Type t)
		{
			AssemblyName an = t.Assembly.GetName();
			
			if (an == null)
			{
				return t.AssemblyQualifiedName;
			}
			else
			{
				string an2 = string.Format("{0}, {1}", t.FullName, an.Name);
				
				return an2;
			}
		}
		
		[XmlAttribute("type")]
		public string TypeString
		{
			get { return this.typeString; }
			set { this.typeString = value; }
		}
		
		public static Type LoadType (string typeString, bool throwOnError)
		{
			Type t = null;
			
			// A null or empty string either throws or returns null, depending on throwOnError.
			if (string.IsNullOrEmpty(typeString))
			{
				if (throwOnError)
				{
					throw new ArgumentNullException("typeString");
				}
				else
				{
					return t;
				}
			}
			else
			{
				return System.Type.GetType(typeString, throwOnError);
			}
		}
		
		
		public bool ThrowOnTypeLoadError
		{
			get; set;
		}
		
		protected virtual Type LoadMyType (bool throwOnError)
		{
			return LoadType(this.TypeString, throwOnError);
		}
		
		[XmlIgnore()]
		public virtual Type Type
		{
			get
			{
				try
				{
					// The prefix test keeps the cache for a short string: "Foo.Bar, Foo.Lib" is a
					// prefix of "Foo.Bar, Foo.Lib, Version=...", so no reload happens.
					if (this.type == null || !this.type.AssemblyQualifiedName.StartsWith(this.typeString))
					{
						if (this.typeString == null)
						{
							return null;
						}
						// With throwOnError false, a type that cannot be found comes back as null
						// with no stored exception, and the next read tries the load again.
						this.type = this.LoadMyType(ThrowOnTypeLoadError);
					}
				}
				catch (Exception ex)
				{
					this.loadException = ex;
					return null;
				}
				
				return this.type;
			}
			set
			{
				this.type = value;
				
				if (this.type == null)
				{
					this.typeString = null;
				}
				else
				{
					this.typeString = GetTypeString(this.type);
				}
			}
		}
		
		public Exception GetLoadException ()
		{
			return this.loadException;
		}
		
		public override string ToString()
		{
			if (this.loadException != null)
			{
				return string.Format("Error loading \"{0}\": {1}", this.typeString, loadException.Message);
			}
			else
			{
				// Reads the field rather than the Type property, so ToString never starts a load.
				// It falls back from the type name to the raw string to the default text.
				return string.Format("{0}", (this.type != null ? this.type.ToString() : null) ?? this.typeString ?? base.ToString());
			}
		}
	}
}
