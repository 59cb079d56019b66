/*
 * Checks that an ArrayElement reads, writes and converts one slot of an array, and that a
 * ForwardingValue around one gives the same results, including field writes into struct elements.
 */
using System;
using System.Reflection;
using Xunit;

public partial class ComputedValueHost
{
    public class AccessorTests
    {
        private struct Point
        {
            public int X;
        }

        [Fact]
        public void ArrayElementConvertsOnWrite()
        {
            int[] numbers = new int[2];
            ArrayElement element = new ArrayElement(numbers, 1);
            // A long goes in and the int[] holds 7, so the write converts to the element type, and
            // reads give back an int.
            element.WriteObject(7L);
            Assert.Equal(7, numbers[1]);
            Assert.Equal(7, element.ReadObject());
            Assert.Equal(typeof(int), element.GetValueType());
        }

        [Fact]
        public void ArrayElementThrowsForAValueOutOfTheElementRange()
        {
            ArrayElement element = new ArrayElement(new byte[1], 0);
            // 300 lies outside a byte's range of 0 to 255, so the write throws rather than keeping
            // the low bits.
            Assert.Throws<OverflowException>(() => element.WriteObject(300));
        }

        [Fact]
        public void ArrayElementCloneWritesTheSameSlot()
        {
            string[] names = new string[3];
            // The copy still refers to names[2], so writing through it changes the original array.
            new ArrayElement(names, 2).Clone().WriteObject("b");
            Assert.Equal("b", names[2]);
        }

        [Fact]
        public void ArrayElementWritesAFieldOfAStructElement()
        {
            Point[] points = new Point[1];
            FieldInfo field = typeof(Point).GetField("X");
            ArrayElement element = new ArrayElement(points, 0);
            // A Point is read as a boxed copy, so X reaches points[0] only because the box is
            // written back.
            element.WriteField(field, 5);
            Assert.Equal(5, points[0].X);
            Assert.Equal(5, element.ReadField(field));
        }

        [Fact]
        public void ForwardingValuePassesEverythingToItsTarget()
        {
            Point[] points = new Point[1];
            FieldInfo field = typeof(Point).GetField("X");
            ForwardingValue reference = new ForwardingValue(new ArrayElement(points, 0));
            reference.WriteField(field, 3);
            Assert.Equal(3, reference.ReadField(field));
            // Writing a whole Point through the clone replaces the element, turning the earlier X
            // of 3 into 9.
            reference.Clone().WriteObject(new Point { X = 9 });
            Assert.Equal(9, points[0].X);
            Assert.Equal(9, ((Point)reference.ReadObject()).X);
            Assert.Equal(typeof(Point), reference.GetValueType());
        }
    }
}
