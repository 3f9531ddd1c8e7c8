// Stand-in for RunspaceInvoke of Windows PowerShell 5.1, which PowerShellStandard.Library lacks.
// Only the members FsDeviceUtil calls; it runs the script with the powershell program of this
// machine and hands back each line of its output.
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace System.Management.Automation
{
    public class RunspaceInvoke : IDisposable
    {
        public Collection<PSObject> Invoke(string script)
        {
            var results = new Collection<PSObject>();
            var info = new ProcessStartInfo("powershell", "-NoProfile -Command \"" + script.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };
            using (var process = Process.Start(info))
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    results.Add(new PSObject(line));
                }
                process.WaitForExit();
            }
            return results;
        }

        public void Dispose()
        {
        }
    }
}
