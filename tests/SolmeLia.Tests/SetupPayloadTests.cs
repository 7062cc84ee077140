/*
 * Loads the built installer assembly from the matching src output folder and checks its embedded
 * resources: a licence text opening with the agreement heading, and a payload zip holding both the
 * app and the service executables.
 */
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace SolmeLia.Tests;

public class SetupPayloadTests
{
    [Fact]
    public void Installer_carries_its_licence_text_and_a_payload_with_the_app_and_the_service()
    {
        // The installer built beside this test project, in the same configuration.
        var dir = AppContext.BaseDirectory.Replace(Path.Combine("tests", "SolmeLia.Tests"), Path.Combine("src", "SolmeLia.Setup"));
        var setup = Assembly.LoadFrom(Path.Combine(dir, "SOLMELIA.Setup.dll"));
        // MainWindow finds its resources by these suffixes.
        Stream Resource(string suffix) => setup.GetManifestResourceStream(
            Assert.Single(setup.GetManifestResourceNames(), n => n.EndsWith(suffix)))!;

        using (var licence = new StreamReader(Resource(".license.txt")))
            Assert.StartsWith("SOLMELIA LICENSE AGREEMENT", licence.ReadToEnd());

        using var payload = new ZipArchive(Resource(".payload.zip"));
        // Separators are turned into '/' so entries stored with backslashes still match.
        var entries = payload.Entries.Select(e => e.FullName.Replace('\\', '/')).ToList();
        Assert.Contains("app/SOLMELIA.exe", entries);
        Assert.Contains("svc/solmelia-svc.exe", entries);
    }
}
