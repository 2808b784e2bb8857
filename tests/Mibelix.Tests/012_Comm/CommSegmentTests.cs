using Mibelix.Banco.Hbci;
using Xunit;

namespace Mibelix.Tests
{
    // 012 MibelixComm reads every vendor-server answer through MibelixSegment (025 file):
    // Elemente[0].SubElemente[2] is the Kennung, '?' escapes, "@n@" carries binary content.
    // (MibelixComm itself can't load under Mono: its fields name WPF types.)
    public class CommSegmentTests
    {
        [Fact]
        public void AnswerIsSplitAsMibelixCommReadsIt()
        {
            byte[] data = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(
                "ALFMSG:8:AIGET:7:info?:1.txt:@5@a:b+c:MSGEND+X'rest");
            MibelixSegment seg = new MibelixSegment(data);

            Assert.Equal(2, seg.Elemente.Count);
            MibelixElement el = seg.Elemente[0];
            Assert.Equal("AIGET", el.SubElemente[2].Value);
            Assert.Equal(7, el.SubElemente[3].IntValue);
            Assert.Equal("info:1.txt", el.SubElemente[4].Value);
            Assert.Equal("a:b+c", el.SubElemente[5].BinString);
            Assert.Equal("MSGEND", el.SubElemente[6].Value);
            Assert.Equal("X", seg.Elemente[1].SubElemente[0].Value);
            Assert.Equal("ALFMSG:8:AIGET:7:info?:1.txt:@5@a:b+c:MSGEND+X'", seg.ToString());
        }
    }
}
