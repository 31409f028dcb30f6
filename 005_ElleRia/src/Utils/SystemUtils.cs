/*
 * Reports whether the machine's processor architecture is x64 by calling the native
 * GetNativeSystemInfo and reading the architecture code it fills in. Only AMD64 counts as 64-bit.
 * Intel maps to X86, while IA64 or any other code maps to Unknown, which Is64Bit treats as false.
 */
using System;
using System.Runtime.InteropServices;

namespace ElleRia.Utils
{
	public class SystemUtils
	{
		/// <summary>
		///     Processor Architecture enumeration
		/// </summary>
		private enum Platform
		{
			X86,
			X64,
			Unknown
		}
		internal const UInt16 PROCESSOR_ARCHITECTURE_INTEL		= 0;
		internal const UInt16 PROCESSOR_ARCHITECTURE_IA64		= 6;
		internal const UInt16 PROCESSOR_ARCHITECTURE_AMD64		= 9;
		internal const UInt16 PROCESSOR_ARCHITECTURE_UNKNOWN	= 65535;
		
		/// <summary>
		/// Field order and types follow the native SYSTEM_INFO layout that GetNativeSystemInfo
		/// fills; reordering fields would misplace wProcessorArchitecture and every later field.
		/// </summary>
		internal struct SYSTEM_INFO
		{
			public UInt16 wProcessorArchitecture;
			public UInt16 wReserved;
			public UInt32 dwPageSize;
			public IntPtr lpMinimumApplicationAddress;
			public IntPtr lpMaximumApplicationAddress;
			public UIntPtr dwActiveProcessorMask;
			public UInt32 dwNumberOfProcessors;
			public UInt32 dwProcessorType;
			public UInt32 dwAllocationGranularity;
			public UInt16 wProcessorLevel;
			public UInt16 wProcessorRevision;
		}

		[DllImport("kernel32.dll", EntryPoint="GetNativeSystemInfo")]
		internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

		public static bool Is64Bit() {
			return GetPlatform() == Platform.X64;
		}

		/// <summary>
		///     Gets platform on which we are running
		/// </summary>
		/// <returns>Platform</returns>
		private static Platform GetPlatform()
		{
			SYSTEM_INFO systemInfo = new SYSTEM_INFO();
			
			try
			{
				// GetNativeSystemInfo reports the hardware architecture even for a 32-bit process
				// running under WOW64.
				GetNativeSystemInfo(ref systemInfo);
			}
			catch (TypeLoadException)
			{
				// Mono off Windows has no kernel32 (DllNotFound/EntryPointNotFound, both TypeLoadException):
				// the OS bitness stands in for the architecture.
				return Environment.Is64BitOperatingSystem ? Platform.X64 : Platform.X86;
			}

			Platform platform;
			switch (systemInfo.wProcessorArchitecture)
			{
				case PROCESSOR_ARCHITECTURE_INTEL:
					platform = Platform.X86;
					break;
				case PROCESSOR_ARCHITECTURE_AMD64:
					platform = Platform.X64;
					break;
				default:
					platform = Platform.Unknown;
					break;
			}
			
			return platform;
		}
	}
}
