using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace VelmeBex.Licensing
{
    /// <summary>
    /// Identifies this device: a hash of the Windows machine id, the machine name and the processor count.
    /// </summary>
    public static class MachineFingerprintService
    {
        public static string Generate()
        {
            var source = string.Join("|", ReadMachineGuid(), GetMachineName(), Environment.ProcessorCount);
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
        }

        public static string GetMachineName()
        {
            return Environment.MachineName;
        }

        private static string ReadMachineGuid()
        {
            if (!OperatingSystem.IsWindows())
            {
                return string.Empty;
            }

            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string
                ?? string.Empty;
        }
    }
}
