using System.IO;
using Eds.ObjDir;
using Xunit;

namespace SysaTix.Tests.ObjDir
{
    public class EdsRuleTests
    {
        // An array with CompactSubObj is one section: it carries the entries' data type and
        // access, no subindex sections follow, and it reads back compact.
        [Fact]
        public void CompactArrayIsWrittenAsOneSectionAndReadBack()
        {
            string eds = ObjDirDocumentTests.Eds;
            string file = ObjDirDocumentTests.Temp("compact.eds", eds.Substring(0, eds.IndexOf("[2100sub0]")).Replace("SubNumber=2", "CompactSubObj=4\nDataType=0x0006\nAccessType=rw"));
            EdsReader.SetMessageWindow(null);
            ObjectDirectory od = new EdsReader(null).Read(file);
            Assert.Equal(4, od.FindObject(0x2100).CompactSubObj);

            Assert.True(new EdsWriter().Write(file, od, null, true));
            string written = File.ReadAllText(file);
            Assert.Contains("[2100]\r\nCompactSubObj=4\r\nParameterName=Limits\r\nObjectType=0x8\r\nDataType=0x0006\r\nAccessType=rw\r\n", written);
            Assert.DoesNotContain("[2100sub", written);
            Assert.Equal(4, new EdsReader(null).Read(file).FindObject(0x2100).CompactSubObj);
        }
    }
}
