/*
 * Checks that ColorFromUINT reads bytes from highest to lowest as alpha, red, green, blue, so
 * 0x80FF1234 gives alpha 0x80.
 */
using System;
using System.Windows.Media;
using MS.Internal.Annotations.Component;
using Xunit;

namespace StickyNoteBubble.Tests
{
    public class SNBInternalHelperTests
    {
        [Fact]
        public void ColorFromUINTTakesAlphaFromTheHighestByte()
        {
            Color color = SNBInternalHelper.ColorFromUINT(0x80FF1234);

            Assert.Equal(new byte[] { 0x80, 0xFF, 0x12, 0x34 }, new[] { color.A, color.R, color.G, color.B });
        }
    }
}
