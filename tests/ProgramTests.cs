/*
 * Runs the built StickyStudio.exe under mono with a mode argument, as a user would start it, and
 * checks the report file that mode writes into a test-output folder beside the test binaries. Each
 * run deletes that folder first, so a report left by an earlier run cannot satisfy a later
 * assertion. The registry test gives the program a private HOME holding a Mono registry file, so
 * the font list it reads contains only the two entries the test writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace StickyStudio.Tests
{
    /// <summary>
    /// Runs the built program in its test modes, as a user starts it.
    /// </summary>
    public class ProgramTests
    {
        private static readonly string Output = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-output");

        private static void Run(string mode, string home = null)
        {
            if (Directory.Exists(Output)) Directory.Delete(Output, true);
            // The exe path is quoted so a base directory with spaces stays one argument;
            // UseShellExecute must be false for the EnvironmentVariables change below to take
            // effect.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StickyStudio.exe") + "\" " + mode) { UseShellExecute = false };
            if (home != null) start.EnvironmentVariables["HOME"] = home;
            // WaitForExit returns false after two minutes, and the assertion then fails and names
            // the mode.
            using (Process program = Process.Start(start))
                Assert.True(program.WaitForExit(120000), mode + " did not finish");
        }

        [Fact]
        public void SelfTestWritesItsResult()
        {
            Run("--self-test");
            Assert.StartsWith("PASS", File.ReadAllText(Path.Combine(Output, "result.txt")));
        }

        [Fact]
        public void FontStressPassesEveryCase()
        {
            Run("--font-stress");
            // The font-stress report must contain this exact tally.
            Assert.Contains("100/100 passed", File.ReadAllText(Path.Combine(Output, "font-stress.txt")));
        }

        [Fact]
        public void FontsNamedInTheUserRegistryAreLoadedAndMissingOnesSkipped()
        {
            // A random folder under the temp path keeps the registry written here apart from the
            // real user's and from other runs.
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string key = Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/windows nt/currentversion/fonts");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Missing (TrueType)\" type=\"string\">" + Path.Combine(home, "missing.ttf") +
                "</value><value name=\"TuinDoom (TrueType)\" type=\"string\">" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TuinDoom.ttf") + "</value></values>");
            Run("--font-stress", home);
            // The exact line for case 81 must appear, which requires the run to get past the
            // missing file's entry.
            Assert.Contains("PASS 81 TuinDoom / whole note", File.ReadAllLines(Path.Combine(Output, "font-stress.txt")));
        }
    }
}
