/*
 * Runs the program's real entry point end to end against small stats XML files written into a
 * per-test temp directory. Each run captures the console text and the exit code. The test then
 * reads back the CSV that was produced, or checks that no CSV exists. The cases cover two good
 * inputs, a missing input, a wrong argument count and a bad stat. Because exitCode is static and
 * Main sets the process-wide Environment.ExitCode, every test goes through RunMain, which copies
 * that code and then resets it.
 */
using System;
using System.IO;

using Solvitra.Ros;
using Xunit;

// Main's tests redirect Console, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stats_Uploader.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty directory and
        /// names like out.csv never meet a file left by another test.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        // The process exit code Main set on its last run; RunMain puts the test host's back to 0.
        private static int exitCode;

        /// <summary>
        /// Callers pass only the stat elements; this wraps them in the stats root element.
        /// </summary>
        private string WriteXml(string fileName, string stats)
        {
            string path = Path.Combine(dir, fileName);
            File.WriteAllText(path, "<stats>" + stats + "</stats>");
            return path;
        }

        // Runs the program's real Main and returns what it printed.
        private static string RunMain(params string[] args)
        {
            // The current writer is kept so the finally block can put it back even if Main throws;
            // otherwise later output would go into a discarded StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Invoke takes Main's parameter list, so the string array is wrapped as the single
                // argument; passed bare, its strings would be read as separate parameters.
                typeof(MetadataParser).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
                // Main signals failure through Environment.ExitCode, so the value is copied here
                // and then zeroed so the test host does not exit with it.
                exitCode = Environment.ExitCode;
                Environment.ExitCode = 0;
            }
            return output.ToString();
        }

        [Fact]
        public void Convert_WritesOneRowPerProfileStatFromBothInputs()
        {
            // Only the stat with profile="true" should produce a row; a missing profile attribute
            // and profile="false" are both dropped.
            string first = WriteXml("first.xml",
                "<stat Name=\"a\" Type=\"int\" profile=\"true\" Default=\"5\"/>" +
                "<stat Name=\"NO_PROFILE\" Type=\"int\"/>" +
                "<stat Name=\"NOT_PROFILE\" Type=\"int\" profile=\"false\"/>");
            string second = WriteXml("second.xml",
                "<stat Name=\"A\" Type=\"float\" profile=\"true\"/>");
            string csv = Path.Combine(dir, "out.csv");

            // Arguments are first input, second input, output CSV and platform, in that order.
            RunMain(first, second, csv, "PC");
            Assert.Equal(0, exitCode);

            string[] lines = File.ReadAllLines(csv);
            Assert.Equal("Id,Name,Type,Group,Default,Min,Max,MaxVelocitySeconds,MaxVelocityDelta,UserData,Comment", lines[0]);
            // Jenkins one-at-a-time of "a" (and so of "A") is 0xCA2E9442, written sign-extended.
            Assert.Equal("-902917054,a,int,8,5,,,,,STAT_FLAG_NEVER_SHOW,", lines[1]);
            // "A" gets the same Id as "a" because the hash ignores case, and a stat with no
            // Default is written with 0.
            Assert.Equal("-902917054,A,float,8,0,,,,,STAT_FLAG_NEVER_SHOW,", lines[2]);
            Assert.Equal(3, lines.Length);

            // A missing first input is tolerated; the rerun overwrites the CSV with only the
            // second file's row.
            RunMain(Path.Combine(dir, "missing.xml"), second, csv, "PC");

            lines = File.ReadAllLines(csv);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("-902917054,A,", lines[1]);

            string none = Path.Combine(dir, "none.csv");
            // With neither input readable, Main exits with 1 and creates no file.
            RunMain(Path.Combine(dir, "missing.xml"), Path.Combine(dir, "missing.xml"), none, "PC");
            Assert.Equal(1, exitCode);
            Assert.False(File.Exists(none));
        }

        [Fact]
        public void Usage_WrongArgumentCountPrintsUsageAndWritesNoFile()
        {
            string input = WriteXml("in.xml", "<stat Name=\"A\" Type=\"int\" profile=\"true\"/>");
            string csv = Path.Combine(dir, "out.csv");

            // Only three arguments are given, one short of the four Main needs.
            string output = RunMain(input, input, csv);

            Assert.Contains("Usage:", output);
            Assert.Contains("<platform>", output);
            Assert.DoesNotContain("-in ", output);
            Assert.DoesNotContain("-out ", output);
            Assert.Equal(1, exitCode);
            Assert.False(File.Exists(csv));
        }

        [Fact]
        public void BadStat_EmptyNameReportsTheFileAndWritesNoCsv()
        {
            string input = WriteXml("bad.xml", "<stat Name=\"\" Type=\"int\" profile=\"true\"/>");
            string csv = Path.Combine(dir, "out.csv");

            // The second input is missing, but the parse error in the first file alone is enough
            // to stop the CSV being written.
            string output = RunMain(input, Path.Combine(dir, "missing.xml"), csv, "PC");

            Assert.Contains("Error parsing file " + input, output);
            Assert.Equal(1, exitCode);
            Assert.False(File.Exists(csv));
        }
    }
}
