using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
namespace Quarizo.Apollo {
	/// <summary>
	/// Information about a section within a PE File.
	/// </summary>
	public partial class PEInfo {
		/// <summary>
		/// Represents a section of a PE File.
		/// </summary>
		public class Section {

			/// <summary>
			/// Statistical representation of the entropy for this section.
			/// </summary>
			public class EntropyAveragevalue {
				/// <summary>
				/// XmlAttribute puts the average on the element tag, while CurveData is written as
				/// child elements.
				/// </summary>
				private float averageValue;
				/// <summary>
				/// The average entropy over the entirety of the section
				/// </summary>
				[XmlAttribute]
				public float AverageValue {
					get { return averageValue; }
					set { averageValue = value; }
				}

				/// <summary>
				/// The distribution of entropy over the entirety of the section
				/// </summary>
				private List<float> curveData;

				/// <summary>
				/// The sample count and spacing of the curve are not fixed here; they depend on
				/// whoever fills it.
				/// </summary>
				public List<float> CurveData {
					get { return curveData; }
					set { curveData = value; }
				}

				public EntropyAveragevalue() { }

				public EntropyAveragevalue(float average) {
					this.averageValue = average;
				}
			}

			/// <summary>
			/// The type of a PE file section.
			/// </summary>
			public enum SectionType {
				/// <summary>
				/// A default type, may contain code. Usually this means no type is parsed and set within the SectionInfo
				/// </summary>
				None,
				Resource
			}

			/// <summary>
			/// Known characteristics inside of a PE file.
			/// </summary>
			[Flags]
			public enum Characteristics {
				/// <summary>
				/// No characteristcs.
				/// </summary>
				None = 0x000,
				/// <summary>
				/// Readable by code execution.
				/// </summary>
				Read = 0x002,
				/// <summary>
				/// Writable by code execution.
				/// </summary>
				Write = 0x004,
				/// <summary>
				/// Executable by the CPU.
				/// </summary>
				Execute = 0x008,
				/// <summary>
				/// Is Executable Code
				/// </summary>
				Code = 0x010
			}

			private string name;
			/// <summary>
			/// The name of the section.
			/// </summary>
			public string Name {
				get { return name; }
				set { name = value; }
			}

			private SectionType type;
			/// <summary>
			/// The type of the section
			/// </summary>
			public SectionType Type {
				get { return type; }
				set { type = value; }
			}

			/// <summary>
			/// Nullable so an unknown size stays apart from zero. The constructor always sets a
			/// value.
			/// </summary>
			private long? sizehInBytes;
			/// <summary>
			/// The size of the section in bytes.
			/// </summary>
			public long? SizeInBytes {
				get { return sizehInBytes; }
				set { sizehInBytes = value; }
			}

			private Characteristics detectedCharacteristics;
			/// <summary>
			/// Any characteristics that are detected for this section.
			/// </summary>
			[TypeConverter(typeof(ExpandableObjectConverter))]
			public Characteristics DetectedCharacteristics {
				get { return detectedCharacteristics; }
				set { detectedCharacteristics = value; }
			}

			EntropyAveragevalue entropy;
			/// <summary>
			/// The entropy over the entire section.
			/// </summary>
			[TypeConverter(typeof(ExpandableObjectConverter))]
			public EntropyAveragevalue Entropy {
				get { return entropy; }
				set { entropy = value; }
			}

			public Section() { }

			public Section(string name, long size, SectionType type, Characteristics chars, EntropyAveragevalue entropy, params string[] signatures) {
				this.name = name;
				this.sizehInBytes = size;
				this.type = type;
				this.detectedCharacteristics = chars;
				this.entropy = entropy;
				// A null signatures array is passed straight to StringList, so StringList decides
				// what happens.
				this.DetectedSignatureKeys = new ItemBase.StringList(signatures);
			}

			/// <summary>
			/// All the signatures that match this specific section.
			/// </summary>
			public ItemBase.StringList DetectedSignatureKeys {
				get;
				set;
			}

		}


		/// <summary>
		/// Indicates a detected Entry point signature.
		/// </summary>
		public class EntryPointSignature {
			public enum DetectedType {
				/// <summary>
				/// Zero is the default, so an unset signature type reads as None.
				/// </summary>
				None = 0,
				Compiler,
				Packer,
				Installer,
			}

			private String name;

			/// <summary>
			/// The name of the detected Entry Point Signature.
			/// </summary>
			public String Name {
				get { return name; }
				set { name = value; }
			}

			private DetectedType type;

			/// <summary>
			/// The type of Entry Point Signature.
			/// </summary>
			public DetectedType Type {
				get { return type; }
				set { type = value; }
			}

			public override string ToString() {
				// Produces text such as "UPX [Packer]"; a null name gives an empty string before
				// the bracket.
				return String.Format("{0} [{1}]", this.Name, this.Type);
			}
		}
	}
}
