/*
 * Checks Pair equality and hashing, and the Util text helpers, against small hand-made inputs.
 */
using System;
using Garnoza.Extras;
using Xunit;

namespace CodeGen.Tests
{
    public class ExtrasTests
    {
        /// <summary>
        /// Holds the same values as Pair(1, "a"), so only the type differs in the Equals check.
        /// </summary>
        class DerivedPair : Pair<int, string>
        {
            public DerivedPair() : base(1, "a") { }
        }

        [Fact]
        public void PairsEqualOverBothMembersAndExactType()
        {
            Assert.True(new Pair<int, string>(1, "a") == new Pair<int, string>(1, "a"));
            Assert.True(new Pair<int, string>(1, "a") != new Pair<int, string>(1, "b"));
            Assert.False(new Pair<int, string>(1, "a").Equals((object)new DerivedPair()));
            Assert.Equal(new Pair<int, string>(1, "a").GetHashCode(), new Pair<int, string>(1, "a").GetHashCode());
            // A null member must still hash, and the same way each time.
            Assert.Equal(new Pair<string, string>(null, "a").GetHashCode(), new Pair<string, string>(null, "a").GetHashCode());
        }

        [Fact]
        public void TextHelpers()
        {
            Assert.Equal("foo", Util.MemberName("Foo"));
            // Only a leading capital is lowered; an already lowercase name gets an underscore
            // instead.
            Assert.Equal("_foo", Util.MemberName("foo"));
            Assert.Throws<ArgumentNullException>(() => Util.MemberName(""));
            Assert.Equal(new[] { "a", "b", "c" }, Util.GetLines("a\r\nb\n\nc"));
            // Each @ is removed and whitespace-only lines are dropped; kept lines keep leading
            // spaces and each ends with Environment.NewLine.
            Assert.Equal("a" + Environment.NewLine + " bc" + Environment.NewLine, Util.RemoveEmptyLinesAndAt("@a\n\n  \n b@c"));
        }
    }
}
