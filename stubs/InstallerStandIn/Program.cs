// Stand-in for the real installer SOLRATRAInstallationManager.exe: prints the arguments it was
// started with, records them in SOLRATRAInstallationManager.args in the temp folder, and exits 0.
using System;
using System.IO;

namespace InstallerStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            string line = string.Join(" ", args);
            Console.WriteLine("SOLRATRAInstallationManager stand-in started with: " + line);
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "SOLRATRAInstallationManager.args"), line);
            return 0;
        }
    }
}
