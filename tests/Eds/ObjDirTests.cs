/*
 * Reads object dictionary files written to the temp directory into an ObjectDirectory, and writes
 * them back with EdsWriter. The checks cover values, unknown keys, comments, messages and DCF-only
 * sections. Head and Body are joined into one file, and tests vary them with string replacements
 * before writing. EdsReader reports to a static message window, so each test installs its own
 * MessageList before reading.
 */
using System.IO;
using System.Text.RegularExpressions;
using Eds.CODB;
using Eds.ObjDir;
using Xunit;

namespace SysaTix.Tests.EdsLibrary
{
    // One class: the EDS reader reports to a static message window.
    public class ObjDirTests
    {
        /// <summary>
        /// VendorKey is a key that FileInfo does not know, so it lands in UnknownKeyValues and is
        /// written back unchanged.
        /// </summary>
        const string Head =
@"[FileInfo]
FileName=node.eds
FileVersion=1
FileRevision=2
EDSVersion=4.0
Description=Test node
CreationTime=09:30AM
CreationDate=01-15-2021
CreatedBy=Tester
ModificationTime=02:15PM
ModificationDate=02-16-2021
ModifiedBy=Tester
VendorKey=abc
";
        /// <summary>
        /// The sample has a 0x7 object 0x1000 that carries a ParameterValue, and a 0x9 object
        /// 0x1800 with one subindex whose default depends on the node id. It also has a 0x7 object
        /// 0x2000 that is preceded by a ";" comment line and has no ParameterName.
        /// </summary>
        const string Body =
@"[DeviceInfo]
VendorName=Test Vendor
VendorNumber=0x12345
ProductName=Test Node
ProductNumber=7
RevisionNumber=0x00010002
OrderCode=TN-1
BaudRate_250=1

[DummyUsage]
Dummy0007=1

[MandatoryObjects]
SupportedObjects=1
1=0x1000

[1000]
ParameterName=Device type
ObjectType=0x7
DataType=0x0007
AccessType=ro
DefaultValue=0x191
ParameterValue=0x20191

[OptionalObjects]
SupportedObjects=1
1=0x1800

[1800]
ParameterName=TPDO communication parameter
ObjectType=0x9
SubNumber=1

[1800sub1]
ParameterName=COB-ID used by TPDO
ObjectType=0x7
DataType=0x0007
AccessType=rw
DefaultValue=$NODEID+0x180

[ManufacturerObjects]
SupportedObjects=1
1=0x2000

;speed set point
[2000]
ObjectType=0x7
DataType=0x0006
AccessType=rw
DefaultValue=1500
";

        /// <summary>
        /// Writes the text under a fixed name in the temp directory, overwriting any earlier run,
        /// and returns the full path for the reader.
        /// </summary>
        static string Write(string name, string text)
        {
            string file = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void EdsReadsValuesUnknownKeysAndMissingRequiredKeys()
        {
            var messages = new MessageList();
            EdsReader.SetMessageWindow(messages);
            ObjectDirectory od = new EdsReader(null).Read(Write("node.eds", Head + Body));

            Assert.Equal(0x12345u, od.DeviceInfo.VendorNumber);
            Assert.True(od.DeviceInfo.GetBaudRate(DeviceInfo.BaudRate.k250));
            Assert.Equal("VendorKey", od.FileInfo.UnknownKeyValues[0].KeyName);
            // DCF keys in an EDS stay unknown keys.
            Assert.Equal("ParameterValue", od.FindObject(0x1000).UnknownKeyValues[0].KeyName);
            uint cobId;
            // The subindex default is "$NODEID+0x180"; evaluated with node id 5, it gives 0x180 +
            // 5 = 0x185.
            Assert.True(od.FindObject(0x1800).Items.Find(1).GetValueUInt32(5, out cobId));
            Assert.Equal(0x185u, cobId);
            Assert.Equal("speed set point", od.FindObject(0x2000).Comment);
            // ParameterName is required for a VAR: reported at the section line (59).
            Assert.Contains(messages.Messages, m => m.Key == 59 && m.Value.Contains("ParameterName"));
        }

        [Theory]
        [InlineData("$NODEID+0x180", 0x185L)]
        [InlineData("010", 8L)]
        [InlineData("-5", -5L)]
        public void ValueTextsEvaluateNodeIdAndNumberBases(string text, long expected)
        {
            long value;
            // Node id 5 is passed in: "$NODEID+0x180" gives 0x185, a leading 0 marks octal so
            // "010" gives 8, and "-5" stays negative.
            Assert.True(ObjectDirectory.TextToInt64(text, 5, out value));
            Assert.Equal(expected, value);
        }

        [Fact]
        public void WriteTakesSectionsFromCodbAndEdsDropsComments()
        {
            EdsReader.SetMessageWindow(new MessageList());
            ObjectDirectory od = new EdsReader(null).Read(Write("node2.eds", Head + Body));
            // A Codb built from a DeviceProfile already holds 0x1018, which the object directory
            // read above does not have.
            var codb = new Codb(new MessageList(), new DeviceProfile());
            Assert.NotNull(codb[0x1018]);

            string dcf = Path.Combine(Path.GetTempPath(), "node2_out.eds");
            Assert.True(new EdsWriter().Write(dcf, od, codb, false));
            string text = File.ReadAllText(dcf);
            // The object lists are written as a SupportedObjects count followed by numbered
            // entries, with CRLF line ends.
            Assert.Contains("[MandatoryObjects]\r\nSupportedObjects=1\r\n1=0x1000", text);
            Assert.Contains("[ManufacturerObjects]\r\nSupportedObjects=1\r\n1=0x2000", text);
            Assert.Contains(";speed set point\r\n[2000]", text);
            Assert.Contains("VendorKey=abc", text);

            // Reading the written file back shows that the node id expression is kept as text, not
            // replaced by its value.
            ObjectDirectory again = new EdsReader(null).Read(dcf);
            Assert.Equal("$NODEID+0x180", again.FindObject(0x1800).Items.Find(1).DefaultValue);

            // With the last argument true, comment lines such as ";speed set point" are left out
            // of the output.
            new EdsWriter().Write(dcf, od, codb, true);
            Assert.DoesNotContain(";speed set point", File.ReadAllText(dcf));
        }

        [Fact]
        public void InvalidObjectDeclarationIsReportedAndReadGoesOn()
        {
            var messages = new MessageList();
            EdsReader.SetMessageWindow(messages);
            // Adds a second optional entry whose hex value cannot be parsed. The read still yields
            // 0x1800 and reports a message that quotes the bad line.
            string text = Head + Body.Replace("SupportedObjects=1\n1=0x1800", "SupportedObjects=2\n1=0x1800\n2=0xZZ");
            ObjectDirectory od = new EdsReader(null).Read(Write("node_baddecl.eds", text));

            Assert.NotNull(od.FindObject(0x1800));
            Assert.Contains(messages.Messages, m => m.Value.Contains("2=0xZZ"));
        }

        [Fact]
        public void DcfWriteGivesVarNameAndLimitsOnce()
        {
            EdsReader.SetMessageWindow(new MessageList());
            // Adds VarName to 0x2000, and compact subobject keys with limits to 0x1800. With no
            // Codb given, the output is then checked to hold each of these keys exactly once.
            string text = Head + Body.Replace("DefaultValue=1500", "DefaultValue=1500\nVarName=speed")
                .Replace("SubNumber=1", "SubNumber=1\nCompactSubObj=1\nDataType=0x0007\nAccessType=rw\nLowLimit=1\nHighLimit=9");
            ObjectDirectory od = new EdsReader(null).Read(Write("node_varname.eds", text));

            string dcf = Path.Combine(Path.GetTempPath(), "node_varname_out.eds");
            Assert.True(new EdsWriter().Write(dcf, od, null, false));
            string written = File.ReadAllText(dcf);
            Assert.Single(Regex.Matches(written, "VarName=speed"));
            // The pattern ends in CRLF, so only a value of exactly 1 is counted.
            Assert.Single(Regex.Matches(written, "LowLimit=1\r\n"));
            Assert.Single(Regex.Matches(written, "HighLimit=9"));
        }

        [Fact]
        public void DcfReadsCommissioningLastEdsAndParameterValues()
        {
            var messages = new MessageList();
            EdsReader.SetMessageWindow(messages);
            // Turns the header into a DCF header by renaming the file to .dcf and adding LastEDS.
            // A DeviceComissioning section is placed before Body, and DcfReader yields a
            // DcfObjectDirectory.
            string text = Head.Replace("FileName=node.eds", "FileName=node.dcf\r\nLastEDS=node.eds") +
                "[DeviceComissioning]\r\nNodeID=5\r\nBaudrate=250\r\n\r\n" + Body;
            var od = (DcfObjectDirectory)new global::Eds.DcfReader(null).Read(Write("node.dcf", text));

            Assert.Equal(5, od.DeviceComissioning.NodeID);
            Assert.Equal("node.eds", od.FileInfo.LastEds);
            var device = (DcfObjectInfo)od.FindObject(0x1000);
            Assert.Equal("0x20191", device.ParameterValue);
            int value;
            // The value comes from the ParameterValue 0x20191, not from the DefaultValue 0x191.
            Assert.True(device.GetValueInt32(5, out value));
            Assert.Equal(0x20191, value);
        }
    }
}
