using System;
using System.Xml.Serialization;

namespace Quarizo.Apollo {
	/// <summary>
	/// Information about a PE file.
	/// </summary>
	public partial class PEInfo {

		/// <summary>
		/// Standard subsystem types available as a PE file.
		/// </summary>
		public enum SubsystemType : int {
			/// <summary>
			/// Members have no explicit values, so they number from 0 in declaration order;
			/// inserting or reordering changes the numeric values.
			/// </summary>
			Unknown,
			//These are the Subsystem types...
			Native,
			Windows_GUI,
			Windows_CUI,
			OS2_CUI,
			POSIX_CUI,
			Native_Win9x_Driver,
			Windows_CE_GUI,
			EFI_Application,
			EFI_Boot_Service_Driver,
			EFI_Runtime_Driver,
			EFI_ROM,
			XBOX,
			Undefined
		}

		/// <summary>
		/// Standard Portable Executable simple types available for Windows
		/// </summary>
		public enum PEType {
			/// <summary>
			/// Basic Executable
			/// </summary>
			/// <remarks>IMAGE_FILE_EXECUTABLE_IMAGE</remarks>
			Executable,
			/// <summary>
			/// Library 
			/// </summary>
			/// <remarks>IMAGE_FILE_DLL</remarks>
			Dll,
			/// <summary>
			/// Invalid And Not Executable For Windows
			/// </summary>
			/// <remarks>IMAGE_FILE_UP_SYSTEM_ONLY</remarks>
			Invalid,
		}

		/// <summary>
		/// Information about the exports for this file.
		/// </summary>
		public class ExportInfo {
			public DateTime? ExportsTimeStamp {
				get;
				set;
			}

			public long? NumberOfFunctions {
				get;
				set;
			}

			public long? NumberOfNames {
				get;
				set;
			}

			public String DllName {
				get;
				set;
			}

			public ItemBase.StringList ExportedFunctions {
				get;
				set;
			}
		}

		/// <summary>
		/// Used for Non-Microsoft assembly jump analysis.
		/// </summary>
		/// <example>
		/// 0		DEP (Depth) The number of jumps so far away from entry-point, 0 being
		///					contained within the Entry Point section
		/// 00		Code opcode and arg bytes of the instructions at the entry point
		/// </example>
		public class EPJumpCodeInfo {
			[XmlElement("Depth")]
			public int Depth {
				get;
				set;
			}

			[XmlElement("Opcodes")]
			public String Opcodes {
				get;
				set;
			}
		}

		/// <summary>
		/// Checksum For A PE File.
		/// </summary>
		public class PEChecksumInfo {
			/// <summary>
			/// The checksum value found inside the PE File.
			/// </summary>
			public long PEFileRaw {
				// These are not nullable, so a checksum that was never read is written as 0, which
				// looks the same as a real zero checksum.
				get;
				set;
			}

			/// <summary>
			/// The checksum value read by the Win32 API, expected result to match the supplied assembly format
			/// </summary>
			public long PEFileAPI {
				get;
				set;
			}

			/// <summary>
			/// The checksum value that the Win32 API computed for calculation.
			/// </summary>
			public long PEComputedAPI {
				get;
				set;
			}
		}
	}
}
