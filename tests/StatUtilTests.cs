/*
 * Checks that GetHashCodeInt64 splits "abcde" into "ab" and "cde" and packs their hashes into the
 * high and low halves.
 */
using SelnoNia.Util;
using Xunit;

namespace SelnoNia.Tests
{
    public class StatUtilTests
    {
        [Fact]
        public void KeepsTheFirstHalfsHashAboveANegativeSecondHalf()
        {
            // A negative low half would show any sign bits spilling into the high half.
            Assert.True("cde".GetHashCode() < 0);
            long hash = StatUtil.GetHashCodeInt64("abcde");
            Assert.Equal("ab".GetHashCode(), (int)(hash >> 32));
            Assert.Equal("cde".GetHashCode(), (int)hash);
        }
    }
}
