/*
 * Checks that PlugInProvider finds exported plug-ins by scanning a folder of assemblies. A fresh
 * temporary folder gets a copy of this test assembly, whose SamplePlugIn is exported as
 * ISamplePlugIn, and a copy of RALMEFEN.GeneralPurposeResults.dll from the test host's base
 * directory. The provider must then list exactly one plug-in, named Sample, and the folder is
 * removed afterwards even when the assertion fails.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using AltaRo.Common;
using Xunit;

namespace AltaRo.Common.Tests
{
    public interface ISamplePlugIn
    {
        string Name { get; }
    }

    [Export(typeof(ISamplePlugIn))]
    public class SamplePlugIn : ISamplePlugIn
    {
        public string Name => "Sample";
    }

    public class PlugInProviderTests
    {
        [Fact]
        public void PlugInsAreComposedFromTheAssembliesOfAFolder()
        {
            // The "N" format writes the Guid as 32 digits without hyphens, so every run gets a
            // folder that no other run uses.
            var folder = Path.Combine(Path.GetTempPath(), "PlugIns" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                foreach (var file in new[] { typeof(SamplePlugIn).Assembly.Location, Path.Combine(baseDir, "RALMEFEN.GeneralPurposeResults.dll") })
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));

                // The provider is disposed when the using ends, which is still inside try, so it
                // is released before the folder is deleted.
                using (var provider = new PlugInProvider<ISamplePlugIn>(folder))
                    Assert.Equal(new[] { "Sample" }, provider.PluggedInClasses.Select(p => p.Name));
            }
            finally
            {
                // Passing true deletes the copied assemblies along with the folder.
                Directory.Delete(folder, true);
            }
        }
    }
}
