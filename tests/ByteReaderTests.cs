/*
 * Checks that a ByteReader returns bytes in array order and throws IndexOutOfRangeException once
 * none are left.
 */
using System;
using Xunit;

public partial class ComputedValueHost
{
    public class ByteReaderTests
    {
        [Fact]
        public void ReadsBytesInOrderAndThrowsPastTheEnd()
        {
            ByteReader reader = new ByteReader(new byte[] { 7, 9 });
            Assert.Equal(7, reader.ReadByte());
            Assert.Equal(9, reader.ReadByte());
            Assert.Throws<IndexOutOfRangeException>(() => reader.ReadByte());
        }
    }
}
