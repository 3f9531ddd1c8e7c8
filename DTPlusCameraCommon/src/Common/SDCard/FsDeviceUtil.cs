/*
 * Lists physical disk drives by running a PowerShell Get-WmiObject Win32_DiskDrive pipeline,
 * sorted by DeviceID. Each result is written to the console, and the method returns each drive's
 * DeviceID text, parsed from the result's string form.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace DTPlusCameraCommon.Common.SDCard
{
    class FsDeviceUtil
    {
        private const string DEVICEID_PARSE_MARKER = "DeviceID=";

        public static List<string> FetchFsDevices()
        {
            var retFsList = new List<string>();
            using (var runspace = new RunspaceInvoke())
            {
                foreach (var result in runspace.Invoke("Get-WmiObject Win32_DiskDrive | Select-Object -Property BytesPerSector, DeviceID, Model, Partitions, Size | Sort-Object DeviceID"))
                {
                    Console.WriteLine(result);
                    retFsList.Add(ParseDeviceID(result.ToString()));
                }
            }
            return retFsList;
        }

        private static string ParseDeviceID(string baseStr)
        {
            string retStr = "";

            // Copies the characters after "DeviceID=" up to the next ';'. For example, a result
            // printed as "@{BytesPerSector=512; DeviceID=X; ...}" gives "X". The do-while copies
            // at least one character, and a value with no ';' after it makes Substring throw.
            int pos = baseStr.IndexOf(DEVICEID_PARSE_MARKER) + DEVICEID_PARSE_MARKER.Length;
            do
            {
                retStr += baseStr.Substring(pos, 1);
                pos += 1;
            } while (!baseStr.Substring(pos, 1).Equals(";"));

            return retStr;
        }
    }
}
