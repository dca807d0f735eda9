/*
 * Pins StringExtensions: All fails if any value is empty or null, Last4 gives an empty string
 * below four characters, and IsValidRegex rejects an unbalanced or empty pattern.
 */
using Xunit;

namespace JaltaZo.Tests;

public class StringExtensionsTests
{
    [Fact]
    public void AllFailsOnOneEmptyValue()
    {
        Assert.True(new[] { "021000021", "123456789", "1001" }.All());
        Assert.False(new[] { "021000021", "", "1001" }.All());
        Assert.False(StringExtensions.All(new[] { "021000021", "123456789", null }));
    }

    [Fact]
    public void Last4GivesTheLastFourOrNothingWhenShorter()
    {
        Assert.Equal("6789", "123456789".Last4());
        Assert.Equal("", "123".Last4());
    }

    [Fact]
    public void IsValidRegexRefusesABrokenPattern()
    {
        Assert.True("^(?<routing>[0-9]+)\\s*(?<account>[0-9\\-]+)$".IsValidRegex());
        Assert.False("^(?<routing>[0-9]+".IsValidRegex());
        Assert.False("".IsValidRegex());
    }
}
