/*
 * Reads the installation's stored identifier from the machine-wide PCDoctor settings key and, if
 * it parses as a GUID, sends one empty report tagged "Delete" through BinnaryLogger to the
 * configured URL. Main opens the settings key read-only, so nothing is created in the registry.
 * Every exception is swallowed, so the program exits quietly on any failure.
 */
using System;
using Hauberk.Utils;
using Microsoft.Win32;

namespace UninstallHelper
{
    class Program
    {
        private const string ApplicationName = "PcDoctor";
        public const string UrlToSendAidData = "http://tracking.example/frun.php";

        public class SimpleRegistry
        {
            public static RegistryKey getSettingsKey(bool writeble = true)
            {
                // The parent key is opened, or created when writable, only so that the child key
                // below can be created under it; the handle is closed straight away.
                RegistryKey rs = Registry.LocalMachine.OpenSubKey(@"Software\Hauberk Software", writeble);

                if (rs == null)
                {
                    if (writeble)
                        rs = Registry.LocalMachine.CreateSubKey(@"Software\Hauberk Software");
                }

                if (rs != null)
                    rs.Close();

                // In read-only mode a missing child key yields null rather than being created.
                RegistryKey main = Registry.LocalMachine.OpenSubKey(@"Software\Hauberk Software\PCDoctor", writeble) ?? (writeble ? Registry.LocalMachine.CreateSubKey(@"Software\Hauberk Software\PCDoctor") : null);

                return main;
            }
        }

        /// <summary>
        /// Null, empty or unparsable input all give Guid.Empty, e.g. "abc" returns Guid.Empty.
        /// </summary>
        public static Guid StringToGuid(string stringValue)
        {
            if (!string.IsNullOrEmpty(stringValue))
            {
                try
                {
                    return new Guid(stringValue);
                }
                catch (Exception)
                {
                }
            }

            return Guid.Empty;
        }

        static void Main(string[] args)
        {
            try
            {
                using (RegistryKey k = SimpleRegistry.getSettingsKey(false))
                if(k!=null)
                {
                    // If UniqueId is absent, GetValue returns null and ToString throws, which the
                    // outer catch absorbs.
                    Guid id = StringToGuid(k.GetValue("UniqueId").ToString());
                    if(id != Guid.Empty)
                    {
                        BinnaryLogger bl = new BinnaryLogger()
                        {
                            AffId = "Delete",
                            UniqueKey = id,
                            ProgramName = ApplicationName,
                            DestinationUrl = UrlToSendAidData,
                            AllowNoData = true,
                            MinBufferSize = 10,
                            MaxBufferSize = 50
                        };

                        bl.SendData(new byte[] { }, true);
                    }
                    k.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
