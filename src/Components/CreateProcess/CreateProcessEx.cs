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

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool WaitForDebugEvent(byte[] lpDebugEvent, uint dwMilliseconds);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool ContinueDebugEvent(int dwProcessId, int dwThreadId, uint dwContinueStatus);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hObject);

		private const uint DBG_EXCEPTION_NOT_HANDLED = 0x80010001;
		private const int CREATE_PROCESS_DEBUG_EVENT = 3;
		private const int EXIT_PROCESS_DEBUG_EVENT = 5;
		private const int LOAD_DLL_DEBUG_EVENT = 6;

		/// <summary>
		/// Both parameters are passed unchanged to CreateProcess; the result is only written to the
		/// debug output. The calling thread is then the child's debugger and returns when the child
		/// exits.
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
			CloseHandle(processInformation.hThread);
			CloseHandle(processInformation.hProcess);
			// A debuggee stops at every debug event until its debugger continues it; exceptions go
			// back to the child's own handlers. DEBUG_EVENT starts with the event code, process id
			// and thread id, and the file handle of a process or DLL load event opens its data.
			var debugEvent = new byte[256];
			while (res && WaitForDebugEvent(debugEvent, uint.MaxValue))
			{
				var debugEventCode = BitConverter.ToInt32(debugEvent, 0);
				if (debugEventCode == CREATE_PROCESS_DEBUG_EVENT || debugEventCode == LOAD_DLL_DEBUG_EVENT)
					CloseHandle(IntPtr.Size == 8 ? new IntPtr(BitConverter.ToInt64(debugEvent, 16)) : new IntPtr(BitConverter.ToInt32(debugEvent, 12)));
				ContinueDebugEvent(BitConverter.ToInt32(debugEvent, 4), BitConverter.ToInt32(debugEvent, 8), DBG_EXCEPTION_NOT_HANDLED);
				if (debugEventCode == EXIT_PROCESS_DEBUG_EVENT) break;
			}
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
