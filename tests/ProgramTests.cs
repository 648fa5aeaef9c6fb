/*
 * Runs the built Generate_Diagrams program in a separate dotnet process against X.brd in a fresh
 * temporary directory, with EAGLE_EXE set to a chosen executable. One test seeds lock files and a
 * stale PDF, then checks that the locks are gone and both PDFs hold the expected drawing and
 * variant lines. The other test points EAGLE_EXE at a missing file and checks the exit code, the
 * message and the untouched lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Generate_Diagrams.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test and each theory row, so every run gets its own
        /// directory.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        private (int ExitCode, string Output) Run(string eagleExe, string variantName)
        {
            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Generate_Diagrams.dll"));
            startInfo.ArgumentList.Add(Path.Combine(dir, "X.brd"));
            startInfo.ArgumentList.Add(variantName);
            startInfo.Environment["EAGLE_EXE"] = eagleExe;
            using var proc = Process.Start(startInfo);
            // Standard output is read to the end before WaitForExit, so a full pipe cannot stall
            // the child.
            var output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            return (proc.ExitCode, output);
        }

        [Theory]
        [InlineData("A", " (A)")]
        [InlineData("", "")]
        public void PrintsBothDiagramsAfterClearingLocksAndOldPdfs(string variantName, string variantString)
        {
            // For variant "A" the stale file is "X - Schematic (A).pdf"; for "" it is "X -
            // Schematic.pdf". Its content "old" lets the content assertion below prove that it was
            // replaced.
            foreach (var name in new[] { "X.brd", "X.sch", ".X.sch.lck", ".X.brd.lck", $"X - Schematic{variantString}.pdf" })
            {
                File.WriteAllText(Path.Combine(dir, name), "old");
            }
            // The path climbs four levels from the build output folder to the stub eagle
            // executable.
            var eagle = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/eagle"));

            Assert.Equal(0, Run(eagle, variantName).ExitCode);

            Assert.False(File.Exists(Path.Combine(dir, ".X.sch.lck")));
            Assert.False(File.Exists(Path.Combine(dir, ".X.brd.lck")));
            Assert.Equal($"drawing: {dir}/X.sch\nvariant: {variantName}\n",
                File.ReadAllText(Path.Combine(dir, $"X - Schematic{variantString}.pdf")));
            Assert.Equal($"drawing: {dir}/X.brd\nvariant: {variantName}\n",
                File.ReadAllText(Path.Combine(dir, $"X - Assembly Diagram{variantString}.pdf")));
        }

        [Fact]
        public void MissingEagleExitsBeforeTouchingTheBoard()
        {
            File.WriteAllText(Path.Combine(dir, ".X.sch.lck"), "");

            var (exitCode, output) = Run(Path.Combine(dir, "eagle"), "A");

            Assert.Equal(254, exitCode);
            Assert.Contains("Eagle not found @", output);
            // The lock file surviving shows the program exited before clearing any locks.
            Assert.True(File.Exists(Path.Combine(dir, ".X.sch.lck")));
        }
    }
}
