/*
 * Checks CacheUtil: a value stored with a lifetime of 1 reads back and converts to int, one stored
 * with 0 already counts as gone, and reading an absent key as string gives an empty string.
 */
using torsatra.Common.Util;
using Xunit;

namespace Extractor.Tests
{
    public class CommonUtilTests
    {
        [Fact]
        public void CacheKeepsAValueUntilItExpires()
        {
            CacheUtil.Set("tests.kept", "42", 1);
            CacheUtil.Set("tests.expired", "1", 0);

            Assert.True(CacheUtil.IsKeyExists("tests.kept"));
            Assert.Equal(42, CacheUtil.Get<int>("tests.kept"));
            Assert.False(CacheUtil.IsKeyExists("tests.expired"));
            Assert.Equal("", CacheUtil.Get<string>("tests.missing"));
        }
    }
}
