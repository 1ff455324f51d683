/*
 * Builder only gives PostBuildBase a do-nothing Run, so the tests reach the option parsing done in
 * its constructor: repeated list options add up, a repeated single option keeps its last value, an
 * unknown option is skipped without taking the next argument, and the platform name is mapped to
 * an upper-case tag.
 */
namespace Tests
{
    using audAssetPostBuilderCommon;
    using Xunit;

    public class PostBuildTests
    {
        private class Builder : PostBuildBase
        {
            public Builder(params string[] args)
                : base(args)
            {
            }

            public override void Run()
            {
            }
        }

        [Fact]
        public void OptionsAreRead()
        {
            Builder b = new Builder("-inputFile", "a.xml", "-inputFile", "b.xml", "-outputFile", "o.xml", "-typeFilter", "soundtype",
                "-projectSettings", "p1.xml", "-projectSettings", "p2.xml", "-xsl", "t.xsl", "-unknown", "-platform", "ps3");
            Assert.Equal(new[] { "a.xml", "b.xml" }, b.InputFiles);
            Assert.Equal(new[] { "o.xml" }, b.OutputFiles);
            Assert.Equal(new[] { "soundtype" }, b.TypeFilters);
            Assert.Equal("p2.xml", b.ProjectSettingsPath);
            Assert.Equal("t.xsl", b.XSLFile);
            Assert.Equal("PS3", b.Platform);
        }

        [Theory]
        [InlineData("xenon_dev", "XBOX360")]
        [InlineData("Xenon", "XBOX360")]
        [InlineData("pc", "PC")]
        public void PlatformIsMapped(string given, string expected)
        {
            Assert.Equal(expected, new Builder("-platform", given).Platform);
        }

        [Fact]
        public void OptionLastWithoutValueThrows()
        {
            // An option with no value after it makes the parser read past the end of the
            // arguments.
            Assert.Throws<System.IndexOutOfRangeException>(() => new Builder("-inputFile"));
        }
    }
}
