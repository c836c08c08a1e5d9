/*
 * Parses DeviceNet EDS text and checks the resulting DnEds model, the line-keyed messages the
 * parser reports, the text SaveText writes back, and the error marks the Standard checker sets on
 * nodes. Every test goes through Read, which gives its text to a new Reader under a fixed file
 * name. The sample text covers each section a test inspects, including a trailing "$" comment and
 * parameters continued over several lines.
 */
using System.Linq;
using Eds.DeviceNet;
using Eds.DeviceNet.Reader;
using Xunit;

namespace SysaTix.Tests.EdsLibrary
{
    // One class: the EDS parser allows only one instance at a time (static comment state).
    public class DeviceNetEdsTests
    {
        const string Eds =
@"$ test device
[File]
    DescText = ""Test device"";
    CreateDate = 04-03-2020;
    CreateTime = 10:20:30;
    Revision = 1.0;
[Device]
    VendCode = 1;
    VendName = ""Test Vendor"";
    ProdType = 12;
    ProdTypeStr = ""Communication Adapter"";
    ProdCode = 42;
    MajRev = 1;
    MinRev = 3;
    ProdName = ""Test Adapter"";   $ trailing comment
[Params]
    Param1 = 0, 6, ""20 0F 24 01 30 01"", 0x0002, 0xC7, 2,
             ""Mode"", """", ""Operating mode"",
             0, 2, 1;
    Param2 = 0,,, 0x0000, 0xC8, 4, ""Speed"", ""rpm"", ""Set speed"",
             0, 3000, 1500, 1, 1, 1, 0, 0, 0, 0, 0, 0;
[EnumPar]
    Param1 = ""Off"", ""On"", ""Auto"";
[Groups]
    Group1 = ""Setup"", 2, 1, 2;
[Assembly]
    Assem100 = ""Status"", ""20 04 24 64 30 03"", 2,,,,
               16, Param1;
";

        /// <summary>
        /// A new Reader is built for each call, and its messages go into the list the caller
        /// passes. A test that checks messages therefore keeps its own list; the key of each
        /// message is a line number, as the syntax test shows.
        /// </summary>
        static DnEds Read(string text, MessageList messages)
        {
            return new Reader().Read(text, "test.eds", messages);
        }

        [Fact]
        public void ParseGivesSectionsParamsEnumsAssembliesAndGroups()
        {
            var messages = new MessageList();
            DnEds eds = Read(Eds, messages);

            Assert.Empty(messages.Messages);
            Assert.Equal("Test device", eds.FileSection.DescText);
            Assert.Equal("04-03-2020", eds.FileSection.CreateDate);
            // The expected key is built from five parts in this order: vendor code, product type,
            // product code, major revision and minor revision, all taken from the Device section.
            Assert.Equal(new ElectronicKey(1, 12, 42, 1, 3), new ElectronicKey(eds));
            Assert.Equal("Test Adapter", eds.DeviceSection.ProdName);
            Assert.True(Pool.IsLinear(eds));

            ParamNode mode = eds.ParamsSection.FindParam("Param1");
            Assert.Equal("Mode", mode.ParameterName);
            Assert.Equal(new[] { "Off", "On", "Auto" }, mode.EnumEntry.Elements.Cast<EnumEntry.Element>().Select(e => e.Text));
            // ParamNodes keeps file order, so index 1 is Param2, and its maximum is kept as the
            // text "3000".
            Assert.Equal("3000", eds.ParamsSection.ParamNodes[1].MaximumValue);

            GroupEntry group = eds.GroupsSection.Groups[0];
            Assert.Equal("Setup", group.Name);
            Assert.Equal(2, group.Members.Count);

            AssemNode assem = eds.AssemblySection.AssemNodes[0];
            Assert.Equal(100, assem.Number);
            Assert.Equal("Status", assem.Name);
            Assert.Equal("Param1", assem.Members[0].Reference);
        }

        [Fact]
        public void SyntaxErrorIsReportedWithItsLine()
        {
            var messages = new MessageList();
            // The stray second value after VendCode sits on the fourth line, so the first message
            // has key 4. Lines are counted from 1, with "\n" as the break.
            Read("[File]\n    DescText = \"x\";\n[Device]\n    VendCode = 1 2;\n", messages);
            Assert.Equal(4, messages.Messages[0].Key);
        }

        [Fact]
        public void SavedTextReadsBackToTheSameEds()
        {
            DnEds eds = Read(Eds, new MessageList());
            eds.DeviceSection.ProdName = "Renamed";
            string saved = eds.SaveText();

            var messages = new MessageList();
            DnEds again = Read(saved, messages);
            Assert.Empty(messages.Messages);
            Assert.Equal("Renamed", again.DeviceSection.ProdName);
            // Saving the reread model gives the same text again, so SaveText output stays stable
            // over a read and save. The trailing comment comes back without the space after "$".
            Assert.Equal(saved, again.SaveText());
            Assert.Contains("$trailing comment", saved);
        }

        [Fact]
        public void CheckAgainstEdsSpecFlagsOnlyWrongNodes()
        {
            DnEds eds = Read(Eds, new MessageList());
            Standard.CheckEds(eds.Ast);
            // The sections are reached through the static MyAST members rather than through eds.
            // This test therefore reads the parser's shared tree state, which is why only one
            // parse may run at a time.
            for (MyAST section = MyAST.Root; section != null; section = section.getNextSibling())
                Assert.False(section.HasAnyErrors, section.getText());

            // A string where an integer belongs and a removed ProdName give two kinds of mark. The
            // value node under Device.MajRev gets ExpectingInt, and the Device section itself gets
            // Expecting.
            eds = Read(Eds.Replace("MajRev = 1;", "MajRev = \"one\";").Replace("    ProdName = \"Test Adapter\";", ""), new MessageList());
            Standard.CheckEds(eds.Ast);
            Assert.Equal(ChkMsg.MsgId.ExpectingInt, MyAST.Find("Device.MajRev").getFirstChild().GetErrorId(0));
            Assert.Equal(ChkMsg.MsgId.Expecting, MyAST.Find("Device").GetErrorId(0));
        }
    }
}
