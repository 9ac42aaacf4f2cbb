/*
 * xUnit facts check that mValidator.Validate refuses missing or wrong codes and that CleanInput
 * keeps only letters and digits, lowercased.
 */
using ElveNo;
using Xunit;

namespace AbpiMdApp.Tests
{
    public class ValidatorTests
    {
        [Fact]
        public void EmptyBlankAndWrongCodesAreRefused()
        {
            Assert.False(mValidator.Validate("doctor@example.org", null));
            Assert.False(mValidator.Validate("doctor@example.org", ""));
            Assert.False(mValidator.Validate("doctor@example.org", "   "));
            Assert.False(mValidator.Validate("doctor@example.org", "ABCDE - FGHIJ - KLMNO"));
        }

        [Fact]
        public void CleanInputKeepsLettersAndDigitsLowerCased()
        {
            // Spaces, hyphens, the tab, slash and plus are all dropped, leaving ten characters.
            Assert.Equal("abcde12xyz", mValidator.CleanInput(" AbCdE - 12 -\txY/+Z "));
        }
    }
}
