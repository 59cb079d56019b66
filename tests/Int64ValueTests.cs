/*
 * Checks the 64-bit arithmetic of Int64Value: results wrap to 64 bits, the tag holds each
 * operation's flags, and tag 8 on an operand selects unsigned handling.
 */
using System;
using Xunit;

public partial class ComputedValueHost
{
    public class Int64ValueTests
    {
        private static StackValue Unsigned(long value)
        {
            StackValue operand = new Int64Value(value);
            operand.SetTag(8);
            return operand;
        }

        [Fact]
        public void AddTakesOverflowAndCarryFromBit63()
        {
            // 0x7FFFFFFF + 1 = 0x80000000 fits in 64 bits, so no flag is set.
            StackValue sum = Int64Value.Add(new Int64Value(0x7FFFFFFF), new Int64Value(1));
            Assert.Equal(0x80000000L, sum.ToInt64());
            Assert.Equal(0, sum.GetTag());
            // long.MaxValue + 1 wraps to long.MinValue and sets 1; -1 + 1 gives 0 with a carry out
            // of bit 63, which sets 4.
            Assert.Equal(1, Int64Value.Add(new Int64Value(long.MaxValue), new Int64Value(1)).GetTag());
            Assert.Equal(4, Int64Value.Add(new Int64Value(-1), new Int64Value(1)).GetTag());
        }

        [Fact]
        public void MultiplyFlagsAProductThatDoesNotFit()
        {
            long power = 1L << 32;
            // 2^32 times 2^32 is 2^64, whose low 64 bits are 0, so flags 1 and 4 are both set,
            // giving 5.
            StackValue unsigned = Int64Value.Multiply(new Int64Value(power), Unsigned(power));
            Assert.Equal(0L, unsigned.ToInt64());
            Assert.Equal(5, unsigned.GetTag());
            // 2^62 times 2 is 2^63, one past long.MaxValue, so 1 is set; 2^31 times 2^31 is 2^62
            // and fits.
            Assert.Equal(1, Int64Value.Multiply(new Int64Value(1L << 62), new Int64Value(2)).GetTag());
            Assert.Equal(0, Int64Value.Multiply(new Int64Value(1L << 31), Unsigned(1L << 31)).GetTag());
        }

        [Fact]
        public void DivideAndModuloAreUnsignedWhenTheDivisorHasTag8()
        {
            Assert.Equal(0L, Int64Value.Divide(new Int64Value(-1), new Int64Value(2)).ToInt64());
            // Read unsigned, -1 is 2^64 - 1, and half of it is 2^63 - 1, which is long.MaxValue;
            // signed, -1 / 2 truncates to 0.
            Assert.Equal(long.MaxValue, Int64Value.Divide(new Int64Value(-1), Unsigned(2)).ToInt64());
            Assert.Equal(-1L, Int64Value.Modulo(new Int64Value(-1), new Int64Value(2)).ToInt64());
            // Signed, -1 % 2 keeps the dividend's sign, giving -1; unsigned, 2^64 - 1 is odd,
            // giving 1.
            Assert.Equal(1L, Int64Value.Modulo(new Int64Value(-1), Unsigned(2)).ToInt64());
        }

        [Fact]
        public void AZeroDivisorThrows()
        {
            Assert.Throws<DivideByZeroException>(() => Int64Value.Divide(new Int64Value(1), new Int64Value(0)));
            Assert.Throws<DivideByZeroException>(() => Int64Value.Modulo(new Int64Value(1), Unsigned(0)));
        }

        [Fact]
        public void ShiftLeftMasksTheCountOfAnInt32Value()
        {
            // The count 65 is cut to its low six bits, 1, so 1 shifts to 2.
            Assert.Equal(2L, Int64Value.ShiftLeft(new Int64Value(1), new Int32Value(65)).ToInt64());
        }

        [Fact]
        public void CompareValuesReturnsItsFlagsAsAnInt32Value()
        {
            Assert.Equal(2, Int64Value.CompareValues(new Int64Value(-1), new Int64Value(1)).ToInt32());
            // Unsigned, -1 is the largest value and exceeds 1, so neither the less flag 2 nor the
            // equal flag 16 is set.
            Assert.Equal(0, Int64Value.CompareValues(new Int64Value(-1), Unsigned(1)).ToInt32());
            Assert.Equal(16, Int64Value.CompareValues(new Int64Value(5), new Int64Value(5)).ToInt32());
        }

        [Fact]
        public void NandAndNorTagZeroWith16AndTheTopBitWith2()
        {
            StackValue nor = Int64Value.BitwiseNor(new Int64Value(0), new Int64Value(0));
            StackValue nand = Int64Value.BitwiseNand(new Int64Value(-1), new Int64Value(-1));
            Assert.Equal(-1L, nor.ToInt64());
            Assert.Equal(2, nor.GetTag());
            Assert.Equal(0L, nand.ToInt64());
            Assert.Equal(16, nand.GetTag());
            // -2 OR -4 is -2, and NOT -2 is 1: nonzero with bit 63 clear, so the tag is 0.
            Assert.Equal(0, Int64Value.BitwiseNor(new Int64Value(-2), new Int64Value(-4)).GetTag());
        }

        [Fact]
        public void ConversionsKeepTheLowBits()
        {
            Int64Value value = new Int64Value((1L << 32) + 300);
            // For 2^32 + 300 the low byte is 300 - 256 = 44, and the low 16 and 32 bits both hold
            // 300.
            Assert.Equal(44, value.ToByte());
            Assert.Equal(300, value.ToInt16());
            Assert.Equal(300, value.ToInt32());
            Assert.Equal(300u, value.ToUInt32());
            Assert.Equal(ushort.MaxValue, new Int64Value(-1).ToUInt16());
            Assert.Equal(ulong.MaxValue, new Int64Value(-1).ToUInt64());
            Assert.Equal(-1L, Int64Value.FromUInt64(new Int64Value(-1)).ToInt64());
            Assert.False(new Int64Value(0).ToBoolean());
            // The double keeps the full value, 4294967296 + 300.
            Assert.Equal(4294967596.0, value.ToDouble());
        }

        [Fact]
        public void CloneCopiesTheTag()
        {
            StackValue copy = Unsigned(7).Clone();
            Assert.Equal(7L, copy.ToInt64());
            Assert.Equal(8, copy.GetTag());
        }
    }
}
