/*
 * Reports whether the installed .NET runtimes include a newer patch release of the shared
 * frameworks the running app uses. GetUsingRuntimeNames reads the entry assembly's
 * .runtimeconfig.json and fills a static list with each framework name, paired with the version
 * parsed from RuntimeInformation.FrameworkDescription. IsExistsNewerVerRuntime then runs `dotnet
 * --list-runtimes` and counts installed runtimes that share a name, major and minor version with a
 * listed entry but have a higher build number. The list is shared static state, so
 * GetUsingRuntimeNames must run first; otherwise the check returns None.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using System;
using System.Runtime.InteropServices;

namespace Lannedor.DotNetRuntimeUpdateCheker
{
    internal class UpdateChecker
    {
        /// <summary>
        /// None means no newer patch was found or the check could not run, Partial means fewer
        /// matches than used frameworks, and All means at least as many matches as used frameworks.
        /// </summary>
        public enum resultType { None, Partial, All };
        static List<(string name, Version ver)> UsingRuntimeNames = new List<(string name, Version ver)>();

        public static void GetUsingRuntimeNames()
        {
            UsingRuntimeNames.Clear();

            // FrameworkDescription reads like ".NET 8.0.16", so the second space-separated token
            // is the runtime version; if it does not parse, the list stays empty.
            string[] parts = RuntimeInformation.FrameworkDescription.Split(' ');
            if (parts.Length < 2 || !Version.TryParse(parts[1], out Version ver))
                return;

            // The runtimeconfig file sits beside the entry assembly with the same base name, so
            // App.dll gives App.runtimeconfig.json.
            string jsonpath = Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".runtimeconfig.json");
            if (!File.Exists(jsonpath))
                return;
            using var document = JsonDocument.Parse(File.ReadAllText(jsonpath));
            var root = document.RootElement;
            if (!root.TryGetProperty("runtimeOptions", out var runtimeOptions))
                return;
            // An app on several shared frameworks has a "frameworks" array, and an app on a single
            // one has a "framework" object, handled below; when the array is present the single
            // form is not read.
            if (runtimeOptions.TryGetProperty("frameworks", out var frameworks))
            {
                // An entry is kept only when its own version string parses, but the version stored
                // with it is the running runtime's, not the file's.
                foreach (var framework in frameworks.EnumerateArray())
                    if (Version.TryParse(framework.GetProperty("version").GetString(), out _))
                        UsingRuntimeNames.Add((framework.GetProperty("name").GetString(), ver));
                return;
            }
            if (runtimeOptions.TryGetProperty("framework", out var framework2))
            {
                if (Version.TryParse(framework2.GetProperty("version").GetString(), out _))
                    UsingRuntimeNames.Add((framework2.GetProperty("name").GetString(), ver));
            }
        }


        /// <summary>
        /// Splits each output line, like the samples below, on spaces into name and version and
        /// ignores the bracketed path. Returns an empty list if dotnet cannot be started or prints
        /// nothing that parses.
        /// </summary>
        static List<(string name, Version ver)> GetInstalledDotnetRuntimes()
        {
            var result = new List<(string name, Version ver)>();
            var psi = new ProcessStartInfo
            {
                FileName = "dotnet",
                Arguments = "--list-runtimes",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            try
            {
                using var proc = Process.Start(psi);
                using var reader = proc.StandardOutput;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    //Microsoft.NETCore.App 8.0.16 [C:\Program Files\dotnet\shared\Microsoft.NETCore.App]
                    //Microsoft.WindowsDesktop.App 8.0.16 [C:\Program Files(x86)\Microsoft.NET\Shared\Microsoft.WindowsDesktop.App]
                    string[] parts = line.Split(' ');
                    if (parts.Length >= 2 && Version.TryParse(parts[1], out var version))
                        result.Add((parts[0], version));
                }
            }
            catch (Exception)
            {
                // Process.Startでdotnetがない場合は空リストを返す
            }
            return result;
        }


        public static resultType IsExistsNewerVerRuntime()
        {
            int Cnt;

            // The list is empty when GetUsingRuntimeNames was not called or found nothing.
            if (UsingRuntimeNames.Count == 0)
                return resultType.None;

            var dotnetRuntimes = GetInstalledDotnetRuntimes();
            if (dotnetRuntimes.Count == 0)
                return resultType.None;

            string[] parts = RuntimeInformation.FrameworkDescription.Split(' ');
            if (parts.Length < 2 || !Version.TryParse(parts[1], out Version appVersion))
                return resultType.None;
            
            Cnt = 0;
            foreach (var (name, ver) in UsingRuntimeNames)
            {
                // The name test uses Contains, so an installed name that contains a used name also
                // matches. Example: for used Microsoft.NETCore.App 8.0.10 with 8.0.16 and 9.0.1
                // installed, only 8.0.16 counts, because it shares 8.0 and build 16 > 10.
                var matches = dotnetRuntimes
                    .Where(r => r.name.Contains(name)
                                && r.ver.Major == ver.Major
                                && r.ver.Minor == ver.Minor
                                && r.ver.Build > ver.Build)
                    .OrderBy(r => r.ver)
                    .Select(r => r.ver)
                    .ToList();
                // Cnt sums matches over all names, so one framework with two newer patches adds
                // two.
                Cnt += matches.Count;
            }

            if (Cnt == 0)
                return resultType.None;
            // Example: with two used frameworks and a newer patch for only one, Cnt 1 < 2 gives
            // Partial; with one newer patch each, Cnt 2 gives All. Because of the summing, one
            // framework with two newer patches also gives All.
            if (Cnt < UsingRuntimeNames.Count)
                return resultType.Partial;
            return  resultType.All;
        }        
    }
}
