using System;
using Buffers;
using GalveTec.Common;
using Xunit;

namespace GalveTec.Tests
{
    /// <summary>
    /// The receive buffers of the track link and ChunkProcessor's pairing-message join. The texts
    /// they look for are hidden, so each test puts made-up markers in those slots.
    /// </summary>
    [Collection("StringTable")]
    public class BuffersTests
    {
        // Terminator, OK marker, frame markers (start, header, pairing block, car/handset separator)
        private const int Terminator = 1360, OkMarker = 1537, FrameStart = 1686, FrameHeader = 1673, PairingBlock = 1674, PairingSeparator = 1684;

        private static TextMarkers Markers()
        {
            return TextMarkers.Use((Terminator, "$$"), (OkMarker, "OK"), (FrameStart, "<"), (FrameHeader, "<H"),
                (PairingBlock, "<E"), (PairingSeparator, "=>"));
        }

        [Fact]
        public void LineBufferCutsWholeLinesFromPartialInput()
        {
            using (Markers())
            {
                var buffer = new LineBuffer();
                buffer.Send("ab");
                Assert.False(buffer.TryReceive(out _));
                buffer.Send("c$$de$$f");
                Assert.True(buffer.TryReceive(out string first));
                Assert.True(buffer.TryReceive(out string second));
                Assert.False(buffer.TryReceive(out _));
                buffer.Send("$$");
                Assert.True(buffer.TryReceive(out string third));
                Assert.Equal(new[] { "abc", "de", "f" }, new[] { first, second, third });
            }
        }

        [Fact]
        public void SanitizingBufferReturnsTheBlockUpToTheOkLineAndKeepsWhatFollows()
        {
            using (Markers())
            {
                var buffer = new SanitizingLineBuffer();
                buffer.Send("Coche 1,A$$OK");
                Assert.False(buffer.TryReceive(out _));
                // The rest of the first block and the next block up to its OK line arrive in one chunk.
                buffer.Send(",1$$Coche 2,B$$OK");
                Assert.True(buffer.TryReceive(out string first));
                Assert.Equal("Coche 1,A$$OK,1$$", first);
                Assert.False(buffer.TryReceive(out _));
                buffer.Send(",2$$");
                Assert.True(buffer.TryReceive(out string second));
                Assert.Equal("Coche 2,B$$OK,2$$", second);
            }
        }

        [Fact]
        public void FramedBufferDropsJunkCutsHeaderLinesAndWaitsForTheWholePairingBlock()
        {
            using (Markers())
            {
                var buffer = new FramedBuffer();
                buffer.Send("junk<Hab$$<Ecar=>");
                Assert.True(buffer.TryReceive(out string header));
                Assert.Equal("<Hab", header);
                Assert.False(buffer.TryReceive(out _));
                buffer.Send("hand,$$");
                Assert.True(buffer.TryReceive(out string block));
                Assert.Equal("<Ecar=>hand,$$", block);
                Assert.Equal(0, buffer.BufferLength);
            }
        }

        [Fact]
        public void ChunkProcessorJoinsThePairingMessageFromChunks()
        {
            ChunkProcessor.ResetCadenaTemp();
            string car = new string('C', 50), handset = new string('M', 50);
            Assert.Equal("", ChunkProcessor.CadenaOKEMPA("noise &EMPA,07," + car.Substring(0, 40)));
            // Past 100 characters, but the handset part is still arriving.
            Assert.Equal("", ChunkProcessor.CadenaOKEMPA(car.Substring(40) + " -, " + handset.Substring(0, 45)));
            string joined = ChunkProcessor.CadenaOKEMPA(handset.Substring(45) + ",\r\n");
            Assert.Equal("&EMPA,07," + car + " -, " + handset + ",", joined);
            Assert.True(ChunkProcessor.EsCadenaEMPACompleta(joined));
        }

        [Fact]
        public void ChunkProcessorClosesThePairingMessageWhenItsLineEndArrives()
        {
            ChunkProcessor.ResetCadenaTemp();
            Assert.Equal("", ChunkProcessor.CadenaOKEMPA("&EMPA,07,C-M,"));
            Assert.Equal("&EMPA,07,C-M,", ChunkProcessor.CadenaOKEMPA("\r\n"));
        }

        [Theory]
        [InlineData(20)]
        [InlineData(200)]
        public void ChunkProcessorRefusesAShortOrUnnumberedPairingMessage(int length)
        {
            // Long enough only in the second case, whose two characters after &EMPA are no digits.
            string cadena = "&EMPA," + (length > 109 ? "x1" : "07") + "," + new string('C', length) + "-,";
            Assert.False(ChunkProcessor.EsCadenaEMPACompleta(cadena));
        }
    }
}
