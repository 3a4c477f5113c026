namespace ZalbeLio.Components.CreateProcess
{
	using System;
	using System.Runtime.InteropServices;
	using ZalbeLio.Helpers;

	/// <summary>
	/// Starts a process under the Win32 debug API for this process only.
	/// </summary>
	public static class CreateProcessEx
	{
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool CreateProcess(
			string lpApplicationName,
			string lpCommandLine,
			ref SECURITY_ATTRIBUTES lpProcessAttributes,
			ref SECURITY_ATTRIBUTES lpThreadAttributes,
			bool bInheritHandles,
			uint dwCreationFlags,
			IntPtr lpEnvironment,
			string lpCurrentDirectory,
			[In] ref STARTUPINFO lpStartupInfo,
			out PROCESS_INFORMATION lpProcessInformation);

		/// <summary>
		/// Both parameters are passed unchanged to CreateProcess; the result is only written to the
		/// debug output.
		/// </summary>
		public static void CreateProcessWithDebug(string aExecuteable, string aParams)
		{
			// The shown-window value 1 takes effect only when the startup flags request it.
			var startupInfo = new STARTUPINFO { wShowWindow = 1 };
			var pSec = new SECURITY_ATTRIBUTES();
			var tSec = new SECURITY_ATTRIBUTES();
			// Win32 needs the structure size in its length field before the call.
			pSec.length = Marshal.SizeOf(pSec);
			tSec.length = Marshal.SizeOf(tSec);
			var res = CreateProcess(aExecuteable, aParams, ref pSec, ref tSec, false, Convert.ToUInt32(ProcessCreationFlags.DEBUG_ONLY_THIS_PROCESS), IntPtr.Zero, null, ref startupInfo, out var processInformation);
			HelperFunctions.DebugLine(res.ToString());
		}
	}

	[Flags]
	public enum ProcessCreationFlags : uint
	{
		DEBUG_ONLY_THIS_PROCESS = 0x00000002
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SECURITY_ATTRIBUTES
	{
		public int length;
		public IntPtr lpSecurityDescriptor;
		public bool bInheritHandle;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct STARTUPINFO
	{
		public int cb;
		public string lpReserved;
		public string lpDesktop;
		public string lpTitle;
		public int dwX;
		public int dwY;
		public int dwXSize;
		public int dwYSize;
		public int dwXCountChars;
		public int dwYCountChars;
		public int dwFillAttribute;
		public int dwFlags;
		public short wShowWindow;
		public short cbReserved2;
		public IntPtr lpReserved2;
		public IntPtr hStdInput;
		public IntPtr hStdOutput;
		public IntPtr hStdError;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct PROCESS_INFORMATION
	{
		public IntPtr hProcess;
		public IntPtr hThread;
		public int dwProcessId;
		public int dwThreadId;
	}
}
