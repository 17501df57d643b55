using System;
using System.Reflection;
using Microsoft.VisualBasic.Devices;

namespace RendaTor.Common
{
    /// <summary>
    /// Facts about the running application and machine, read without WMI so that they work on
    /// Windows and under Mono alike.
    /// </summary>
    public static class SystemInformation
    {
        public static string ApplicationVersion =>
            (Assembly.GetEntryAssembly() ?? typeof(SystemInformation).Assembly).GetName().Version.ToString(3);

        public static string OsVersion => Environment.OSVersion.Version.Major.ToString();

        public static string OsVersionMinor => Environment.OSVersion.Version.Minor.ToString();

        public static ulong PhysicalMemory => new ComputerInfo().TotalPhysicalMemory;

        /// <summary>
        /// PROCESSOR_IDENTIFIER is set by Windows; elsewhere the architecture stands in for it.
        /// </summary>
        public static string CpuInfoString =>
            $"{Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? (Environment.Is64BitOperatingSystem ? "x64" : "x86")}, {Environment.ProcessorCount} cores";
    }

    public class SystemInfo
    {
        public string AppVersion { get; set; }
    }

    public interface ISystemInformationProvider
    {
        SystemInfo GetSystemInfo();
    }

    public class SystemInformationProvider : ISystemInformationProvider
    {
        public SystemInfo GetSystemInfo() => new SystemInfo { AppVersion = SystemInformation.ApplicationVersion };
    }
}
