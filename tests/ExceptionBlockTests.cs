/*
 * Checks how ExceptionBlock values order among themselves and that AddEntry stores an entry.
 */
using System.Collections.Generic;
using Xunit;

public partial class ComputedValueHost
{
    public class ExceptionBlockTests
    {
        [Fact]
        public void BlocksSortByRankThenByOrderDescending()
        {
            ExceptionBlock first = new ExceptionBlock(3, 0);
            ExceptionBlock second = new ExceptionBlock(1, 0);
            ExceptionBlock third = new ExceptionBlock(5, 1);
            List<ExceptionBlock> blocks = new List<ExceptionBlock> { third, second, first };
            blocks.Sort((left, right) => left.CompareTo(right));
            // Blocks whose second argument is 0 come before the one with 1, and between those two,
            // 3 on the first argument comes before 1.
            Assert.Equal(new[] { first, second, third }, blocks);
            // Any block compares greater than null.
            Assert.Equal(1, first.CompareTo(null));
        }

        [Fact]
        public void AddEntryAddsToTheEntries()
        {
            ExceptionBlock block = new ExceptionBlock(0, 0);
            block.AddEntry(1, 10, 20);
            Assert.Single(block.GetEntries());
        }
    }
}
