/*
 * Tells whether this process runs as an x86_64 binary, and whether the machine's CPU brand string
 * reports an Intel processor.
 */
using System;
using Foundation;
using AppKit;

namespace ShogidokoroMac {
	static class CPUUtil {
		public static bool IsIntelApplication() {
			return (NSRunningApplication.CurrentApplication.ExecutableArchitecture == (nint)NSBundleExecutableArchitecture.X86_64);
		}

		public static bool IsIntelCPU() {
			// Runs sysctl and searches its output for "Intel", so a CPU whose brand string lacks
			// that word returns false.
			return TaskUtil.ExecuteCommand( "/usr/sbin/sysctl", "-n machdep.cpu.brand_string", "" ).IndexOf("Intel") != -1;
		}
	}
}
