/*
 * Implements a 64-bit integer value with arithmetic, bitwise and comparison operations, two
 * accessors that read and write through another value or an array slot, an ordered group of
 * exception ranges, and a byte cursor. Each static binary operation reads its operands through
 * ToUInt64 or ToInt64 and returns a new value whose integer tag records facts about the result.
 * Bit 8 in the tag of the right operand or divisor switches comparison, division and remainder to
 * unsigned arithmetic. Clones of the accessors refer to the same storage, so writing through a
 * copy changes the original target.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public partial class ComputedValueHost
{
    private sealed partial class Int64Value : NumericValue
    {
        /// <summary>
        /// Computes NOR as the AND of both complements. For example, 0x0F and 0xF0 give
        /// 0xFFFFFFFFFFFFFF00, which is non-zero with its top bit set, so the tag is 2.
        /// </summary>
        public static StackValue BitwiseNor(StackValue left, StackValue right)
        {
            ulong result = ~left.ToUInt64() & ~right.ToUInt64();
            Int64Value value = new Int64Value((long)result);
            // Bit 16 marks a zero result and bit 2 marks a result whose top bit is set. The two
            // bits exclude each other, and a positive result gets tag 0.
            int tag = 0;
            if (result == 0ul)
            {
                tag |= 16;
            }
            else if ((result >> 63) != 0ul)
            {
                tag |= 2;
            }
            value.SetTag(tag);
            return value;
        }

        /// <summary>
        /// These narrowing casts keep only the low bits of Number in C#'s default unchecked
        /// context, so 65537 gives 1 here.
        /// </summary>
        public override ushort ToUInt16()
        {
            return (ushort)Number;
        }

        public override byte ToByte()
        {
            return (byte)Number;
        }

        public override short ToInt16()
        {
            return (short)Number;
        }

        public override uint ToUInt32()
        {
            return (uint)Number;
        }

        public override ulong ToUInt64()
        {
            return (ulong)Number;
        }

        public override IntPtr ToIntPtr()
        {
            long value;
            // On a 32-bit process the value is cut to its low 32 bits first, because the IntPtr
            // constructor taking a long throws OverflowException when the value does not fit.
            if (IntPtr.Size != 4)
            {
                value = Number;
            }
            else
            {
                value = (int)Number;
            }
            return new IntPtr(value);
        }

        public override float ToSingle()
        {
            // Converting long to float keeps about 24 significant bits, so 2^24 + 1 rounds to
            // 2^24.
            return Number;
        }

        public override bool ToBoolean()
        {
            return Number != 0;
        }

        /// <summary>
        /// Reinterprets the source's unsigned bits as a signed long. No tag is set here.
        /// </summary>
        public static StackValue FromUInt64(StackValue source)
        {
            return new Int64Value((long)source.ToUInt64());
        }

        public static StackValue BitwiseNand(StackValue left, StackValue right)
        {
            // NAND is zero only when both operands are all ones, so bit 16 appears only in that
            // case.
            ulong result = ~left.ToUInt64() | ~right.ToUInt64();
            Int64Value value = new Int64Value((long)result);
            int tag = 0;
            if (result == 0ul)
            {
                tag |= 16;
            }
            else if ((result >> 63) != 0ul)
            {
                tag |= 2;
            }
            value.SetTag(tag);
            return value;
        }

        public static StackValue CompareValues(StackValue left, StackValue right)
        {
            int flags = 0;
            // An unsigned right operand makes the comparison unsigned. Left -1 against right 1
            // gives flags 2 when signed and 0 when unsigned, because 0xFFFFFFFFFFFFFFFF is greater
            // than 1. Flags 16 means equal and 2 means less; greater leaves 0.
            if ((right.GetTag() & 8) != 0)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                if (leftValue == rightValue)
                {
                    flags |= 16;
                }
                else if (leftValue < rightValue)
                {
                    flags |= 2;
                }
            }
            else
            {
                long leftValue = left.ToInt64();
                long rightValue = right.ToInt64();
                if (leftValue == rightValue)
                {
                    flags |= 16;
                }
                else if (leftValue < rightValue)
                {
                    flags |= 2;
                }
            }
            return new Int32Value(flags);
        }

        public static StackValue Modulo(StackValue dividend, StackValue divisor)
        {
            // An unsigned divisor makes the remainder unsigned. A zero divisor throws
            // DivideByZeroException.
            if ((divisor.GetTag() & 8) != 0)
            {
                return new Int64Value((long)(dividend.ToUInt64() % divisor.ToUInt64()));
            }
            return new Int64Value(dividend.ToInt64() % divisor.ToInt64());
        }

        public static StackValue Multiply(StackValue left, StackValue right)
        {
            ulong leftValue = left.ToUInt64();
            ulong rightValue = right.ToUInt64();
            ulong product = leftValue * rightValue;
            Int64Value result = new Int64Value((long)product);
            int tag = 0;
            // Bit 1 is set when the full signed product does not fit in 64 bits, and bit 4 when
            // the full unsigned product does not; 2^62 * 2 sets bit 1 only.
            if ((Int128)(long)leftValue * (long)rightValue != (long)product)
            {
                tag |= 1;
            }
            if ((UInt128)leftValue * rightValue != product)
            {
                tag |= 4;
            }
            // When the right operand is unsigned, the high 64 bits of the 128-bit product are also
            // rebuilt from 32-bit halves, and any non-zero high part sets bit 4.
            if ((right.GetTag() & 8) != 0)
            {
                // Trace 2^32 * 2^32: leftHigh and rightHigh are 1 and both lows are 0. The partial
                // sums stay 0 and high becomes 1, so the 2^64 product is flagged.
                ulong leftLow = leftValue & 0xFFFFFFFFul;
                ulong leftHigh = leftValue >> 32;
                ulong rightLow = rightValue & 0xFFFFFFFFul;
                ulong rightHigh = rightValue >> 32;
                ulong partial = leftLow * rightLow;
                partial = leftHigh * rightLow + (partial >> 32);
                ulong carry = partial >> 32;
                partial = (partial & 0xFFFFFFFFul) + leftLow * rightHigh;
                ulong high = carry + leftHigh * rightHigh + (partial >> 32);
                if (high != 0ul)
                {
                    tag |= 4;
                }
            }
            result.SetTag(tag);
            return result;
        }

        public override double ToDouble()
        {
            // Converting long to double keeps 53 significant bits, so values beyond 2^53 may
            // round.
            return Number;
        }

        public override StackValue Clone()
        {
            // Copying the tag preserves the unsigned marker and the result bits on the copy.
            Int64Value copy = new Int64Value(Number);
            copy.SetTag(GetTag());
            return copy;
        }

        public static StackValue Add(StackValue left, StackValue right)
        {
            ulong leftValue = left.ToUInt64();
            ulong rightValue = right.ToUInt64();
            ulong sum = leftValue + rightValue;
            Int64Value result = new Int64Value((long)sum);
            int tag = 0;
            // Signed overflow happens when both operands share a sign that the sum lacks. For
            // example, long.MaxValue + 1 sets bit 1 only.
            if (((leftValue ^ sum) & (rightValue ^ sum) & 0x8000000000000000ul) != 0ul)
            {
                tag |= 1;
            }
            // This gives the carry out of the top bit. When the top bits are equal, the carry is
            // that bit; when they differ, it is the inverse of the sum's top bit.
            // 0xFFFFFFFFFFFFFFFF + 1 gives 0 and sets bit 4 only.
            if (((leftValue ^ ((leftValue ^ rightValue) & (rightValue ^ sum))) & 0x8000000000000000ul) != 0ul)
            {
                tag |= 4;
            }
            result.SetTag(tag);
            return result;
        }

        public override long ToInt64()
        {
            return Number;
        }

        public static StackValue Divide(StackValue dividend, StackValue divisor)
        {
            long quotient;
            // Signedness follows the divisor's tag, and the unsigned quotient is stored as the
            // same 64 bits. A zero divisor throws DivideByZeroException.
            if ((divisor.GetTag() & 8) != 0)
            {
                quotient = (long)(dividend.ToUInt64() / divisor.ToUInt64());
            }
            else
            {
                quotient = dividend.ToInt64() / divisor.ToInt64();
            }
            return new Int64Value(quotient);
        }

        public static StackValue ShiftLeft(StackValue value, StackValue shift)
        {
            long number = value.ToInt64();
            // Masking to 63 means a count of 65 shifts by 1, so 1 shifted by 65 gives 2.
            int count = shift.ToInt32() & 63;
            return new Int64Value(number << count);
        }

        public Int64Value(long value)
        {
            Number = value;
        }
    }

    private sealed class ForwardingValue : AccessorBase
    {
        /// <summary>
        /// Every read and write is passed to this value, so the forwarder adds no storage of its
        /// own.
        /// </summary>
        private StackValue inner;

        public override void WriteObject(object value)
        {
            inner.WriteObject(value);
        }

        public override StackValue Clone()
        {
            // The clone shares the same inner value rather than copying it.
            return new ForwardingValue(inner);
        }

        public override object ReadObject()
        {
            return inner.ReadObject();
        }

        public override object ReadField(FieldInfo field)
        {
            return inner.ReadField(field);
        }

        public override void WriteField(FieldInfo field, object value)
        {
            inner.WriteField(field, value);
        }

        public override Type GetValueType()
        {
            return inner.GetValueType();
        }

        public ForwardingValue(StackValue target)
        {
            inner = target;
        }
    }

    private sealed class ExceptionBlock
    {
        private List<ExceptionScope> entries;

        /// <summary>
        /// Rank is the primary sort key and order breaks ties, as CompareTo shows.
        /// </summary>
        private int order, rank;

        public List<ExceptionScope> GetEntries()
        {
            return entries;
        }

        public int GetOrder()
        {
            return order;
        }

        public int CompareTo(ExceptionBlock other)
        {
            // A null argument sorts before any block.
            if (other == null)
            {
                return 1;
            }
            int result = rank.CompareTo(other.GetRank());
            if (result == 0)
            {
                // Ties are broken in reverse: with equal ranks, a block with order 3 sorts before
                // one with order 1.
                result = other.GetOrder().CompareTo(order);
            }
            return result;
        }

        public void AddEntry(byte kind, int start, int end)
        {
            entries.Add(new ExceptionScope(kind, start, end));
        }

        public int GetRank()
        {
            return rank;
        }

        public ExceptionBlock(int order, int rank)
        {
            entries = new List<ExceptionScope>();
            this.order = order;
            this.rank = rank;
        }
    }

    private sealed partial class ArrayElement : AccessorBase
    {
        private int index;

        private Array array;

        public override void WriteObject(object value)
        {
            // Array.SetValue does not narrow boxed primitives, so integral and char values are
            // converted to the element type first. Convert throws OverflowException when a value
            // is out of range, for example 300 into a byte array. Other element types receive the
            // value unchanged.
            switch (Type.GetTypeCode(GetValueType()))
            {
                case TypeCode.Char:
                    value = Convert.ToChar(value);
                    break;
                case TypeCode.SByte:
                    value = Convert.ToSByte(value);
                    break;
                case TypeCode.Byte:
                    value = Convert.ToByte(value);
                    break;
                case TypeCode.Int16:
                    value = Convert.ToInt16(value);
                    break;
                case TypeCode.UInt16:
                    value = Convert.ToUInt16(value);
                    break;
                case TypeCode.Int32:
                    value = Convert.ToInt32(value);
                    break;
                case TypeCode.UInt32:
                    value = Convert.ToUInt32(value);
                    break;
                case TypeCode.Int64:
                    value = Convert.ToInt64(value);
                    break;
                case TypeCode.UInt64:
                    value = Convert.ToUInt64(value);
                    break;
            }
            // The single-index SetValue requires a one-dimensional array.
            array.SetValue(value, index);
        }

        public override Type GetValueType()
        {
            return array.GetType().GetElementType();
        }

        public override object ReadObject()
        {
            return array.GetValue(index);
        }

        public override StackValue Clone()
        {
            // The clone addresses the same array and index, so it aliases the same element.
            return new ArrayElement(array, index);
        }

        public ArrayElement(Array target, int position)
        {
            array = target;
            index = position;
        }
    }

    private sealed partial class ByteReader
    {
        /// <summary>
        /// Starts at 0 and advances by one for each byte read.
        /// </summary>
        private int position;

        private byte[] buffer;

        public byte ReadByte()
        {
            // Reading past the end of the buffer throws IndexOutOfRangeException.
            return buffer[position++];
        }

        public ByteReader(byte[] bytes)
        {
            buffer = bytes;
        }
    }
}
