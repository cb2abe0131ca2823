/*
 * Tests the Solvitra.Ros pieces below Main: atString.atStringHash, the StatDefinition constructor,
 * and MetadataParser's ReadInXml then WriteToCsv path. Convert runs a stat list through that path
 * and splits each CSV row into columns. Tests can then index them as 0 Id, 1 Name, 2 Type, 3
 * Group, 4 Default, 9 UserData and 10 Comment. Row picks the single row with a given name.
 */
using System;
using System.IO;
using System.Linq;

using Solvitra.Ros;
using Xunit;

namespace Stats_Uploader.Tests
{
    public class RosTests
    {
        /// <summary>
        /// The cast to int turns the unsigned hash into the signed number the CSV holds, so
        /// 0xCA2E9442 becomes -902917054 before widening to long.
        /// </summary>
        private static long SignedHash(string text, uint initValue)
        {
            return (int)atString.atStringHash(text, initValue);
        }

        // Reads the stats through ReadInXml and returns the CSV rows WriteToCsv gives, header left out.
        private static string[][] Convert(string stats)
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "stats.xml");
            File.WriteAllText(path, "<stats>" + stats + "</stats>");
            MetadataParser parser = new MetadataParser();
            Assert.True(parser.ReadInXml(path, "PC"));

            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            // StreamWriter buffers, so it must be flushed before the stream's bytes are copied, or
            // the copy may be empty.
            Assert.True(parser.WriteToCsv(writer));
            writer.Flush();
            // Splitting on '\n' and trimming '\r' below works with either newline style;
            // RemoveEmptyEntries drops the blank piece after the last line break.
            string[] lines = new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd()
                .Split('\n', StringSplitOptions.RemoveEmptyEntries);
            return lines.Skip(1).Select(line => line.TrimEnd('\r').Split(',')).ToArray();
        }

        private static string[] Row(string[][] rows, string name)
        {
            // Single throws when the name is absent or appears twice, so every lookup also checks
            // the stat was written exactly once.
            return rows.Single(row => row[1] == name);
        }

        [Fact]
        public void AtStringHash_IsCaseAndSlashBlindOneAtATimeHash()
        {
            // The second line pins that a slash and a backslash hash alike regardless of case; the
            // third pins that text starting with a quote hashes as just the quoted part.
            Assert.Equal(0xCA2E9442u, atString.atStringHash("a", 0));
            Assert.Equal(atString.atStringHash("a/b", 0), atString.atStringHash("A\\B", 0));
            Assert.Equal(atString.atStringHash("ab", 0), atString.atStringHash("\"ab\"cd", 0));
        }

        [Fact]
        public void StatDefinition_ParsesTypedDefaultAndRefusesEmptyNameOrDefault()
        {
            // A "u32" type maps to Int64, so a default above int.MaxValue such as 4000000000 keeps
            // its value.
            StatDefinition definition = new StatDefinition(1, "CASH", 0, "u32", 0, "4000000000", "", "", "", "");
            Assert.Equal(StatDefinition.RosDataType.Int64, definition.Type);
            Assert.Equal(4000000000L, definition.DefaultValue);

            // An empty default string and an empty name are each refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new StatDefinition(1, "CASH", 0, "int", 0, "", "", "", "", ""));
            Assert.Throws<ArgumentException>(() => new StatDefinition(1, "", 0, "int", 0, "1", "", "", "", ""));
        }

        [Fact]
        public void ReadInXml_GroupFallsBackByOnlineAndNamePrefix()
        {
            // An explicit Group wins (4). Otherwise an online stat whose name starts with MPPLY_
            // gets 6, one starting with MPGEN_ gets 7, and any other online stat gets 0. That
            // includes the bare name MPPLY, which has no underscore. An offline stat gets 8.
            string[][] rows = Convert(
                "<stat Name=\"ONLINE\" Type=\"int\" profile=\"true\" online=\"true\"/>" +
                "<stat Name=\"MPPLY_KILLS\" Type=\"int\" profile=\"true\" online=\"true\"/>" +
                "<stat Name=\"MPGEN_CASH\" Type=\"int\" profile=\"true\" online=\"true\"/>" +
                "<stat Name=\"MPPLY\" Type=\"int\" profile=\"true\" online=\"true\"/>" +
                "<stat Name=\"OFFLINE\" Type=\"int\" profile=\"true\"/>" +
                "<stat Name=\"GIVEN\" Type=\"int\" profile=\"true\" online=\"true\" Group=\"4\"/>");

            Assert.Equal("0", Row(rows, "ONLINE")[3]);
            Assert.Equal("6", Row(rows, "MPPLY_KILLS")[3]);
            Assert.Equal("7", Row(rows, "MPGEN_CASH")[3]);
            Assert.Equal("0", Row(rows, "MPPLY")[3]);
            Assert.Equal("8", Row(rows, "OFFLINE")[3]);
            Assert.Equal("4", Row(rows, "GIVEN")[3]);
        }

        [Fact]
        public void ReadInXml_CharacterStatIsWrittenOncePerSlot()
        {
            // An online character stat becomes five rows, MP0 to MP4, with group slot+1. An
            // offline one becomes three rows, SP0 to SP2, with group slot+9. A userid stat also
            // adds a _NEXT row per slot, so the count is 5 + 3 + 2 × 5 = 18.
            string[][] rows = Convert(
                "<stat Name=\"RANK\" Type=\"int\" profile=\"true\" online=\"true\" characterStat=\"true\"/>" +
                "<stat Name=\"LEVEL\" Type=\"int\" profile=\"true\" characterStat=\"true\"/>" +
                "<stat Name=\"OWNER\" Type=\"userid\" profile=\"true\" online=\"true\" characterStat=\"true\"/>");

            Assert.Equal(5 + 3 + 10, rows.Length);
            for (int slot = 0; slot < 5; slot++)
            {
                string name = "MP" + slot + "_RANK";
                // The Id is the hash of the expanded slot name, not of the base name.
                Assert.Equal(new[] { SignedHash(name, 0).ToString(), name, "int", (slot + 1).ToString() }, Row(rows, name).Take(4));
                Assert.Equal((slot + 1).ToString(), Row(rows, "MP" + slot + "_OWNER")[3]);
                Assert.Equal((slot + 1).ToString(), Row(rows, "MP" + slot + "_OWNER_NEXT")[3]);
            }
            for (int slot = 0; slot < 3; slot++)
            {
                Assert.Equal((slot + 9).ToString(), Row(rows, "SP" + slot + "_LEVEL")[3]);
            }
        }

        [Fact]
        public void ReadInXml_MultihashDefaultsAndCommas()
        {
            string[][] rows = Convert(
                "<stat Name=\"BASE\" Multihash=\"_PART\" Type=\"int\" profile=\"true\"/>" +
                "<stat Name=\"TITLE\" Type=\"string\" profile=\"true\" Default=\"hello\"/>" +
                "<stat Name=\"EMPTY_TITLE\" Type=\"string\" profile=\"true\" Default=\"0\"/>" +
                "<stat Name=\"NOTE\" Type=\"int\" profile=\"true\" UserData=\"x,y\" Comment=\"c,d\"/>" +
                "<stat Name=\"DONE\" Type=\"bool\" profile=\"true\" Default=\"true\"/>" +
                "<stat Name=\"FAILED\" Type=\"bool\" profile=\"true\" Default=\"false\"/>" +
                "<stat Name=\"SEEN\" Type=\"bool\" profile=\"true\" Default=\"1\"/>");

            // A Multihash stat is named base plus suffix, and its Id is the suffix hashed with the
            // base's hash as seed.
            Assert.Equal(SignedHash("_PART", atString.atStringHash("BASE", 0)).ToString(), Row(rows, "BASE_PART")[0]);
            // A string default is stored as the hash of its text, while "0" stays 0.
            Assert.Equal(SignedHash("hello", 0).ToString(), Row(rows, "TITLE")[4]);
            Assert.Equal("0", Row(rows, "EMPTY_TITLE")[4]);
            // Commas inside UserData and Comment come out as semicolons, which keeps the plain
            // comma split in Convert aligned.
            Assert.Equal(new[] { "x;y", "c;d" }, Row(rows, "NOTE").Skip(9));
            // A bool default of "true" or "1" is written as 1, and "false" as 0.
            Assert.Equal(new[] { "1", "0", "1" }, new[] { "DONE", "FAILED", "SEEN" }.Select(name => Row(rows, name)[4]));
        }
    }
}
