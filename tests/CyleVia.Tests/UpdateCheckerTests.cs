using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Lannedor.DotNetRuntimeUpdateCheker;
using Xunit;

namespace CyleVia.Tests
{
    public class UpdateCheckerTests
    {
        [Fact]
        public void NoPatchNewerThanTheRunningRuntimeIsInstalledHere()
        {
            // Under the test host the entry assembly is testhost.dll: give it this project's runtimeconfig.
            File.Copy(Path.ChangeExtension(typeof(UpdateCheckerTests).Assembly.Location, ".runtimeconfig.json"),
                      Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".runtimeconfig.json"), true);

            // This runs after the copy, so it reads the copied runtimeconfig.
            UpdateChecker.GetUsingRuntimeNames();

            // the framework named in the runtimeconfig, at the version that runs it
            var names = (List<(string name, Version ver)>)typeof(UpdateChecker)
                .GetField("UsingRuntimeNames", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The description is like ".NET 8.0.1", so the second word, "8.0.1", is the running
            // version.
            Version running = Version.Parse(RuntimeInformation.FrameworkDescription.Split(' ')[1]);
            Assert.Equal(new[] { ("Microsoft.NETCore.App", running) }, names);

            // None holds only while no newer patch of this runtime is installed on the machine
            // running the test.
            Assert.Equal(UpdateChecker.resultType.None, UpdateChecker.IsExistsNewerVerRuntime());
        }
    }
}
