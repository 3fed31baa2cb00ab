using PELTELOR.ElreVia._PlotLib;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 087, the plot library: the converter that turns the recorded values into the numbers that a
    /// graph plots (the CAM editor's graphs take it for their axes).
    /// </summary>
    public class Part087_PlotLib
    {
        [Fact]
        public void ValuesOfTheConfiguredTypeAreStillPlottedAfterAValueThatCannotBe()
        {
            PlotLibTypeConverter converter = new PlotLibTypeConverter(typeof(double));
            Assert.Equal(2.5f, converter.ConvertToNumber(2.5));
            // A text has no number: it plots as 0.
            Assert.Equal(0f, converter.ConvertToNumber("n/a"));
            Assert.Equal(1.5f, converter.ConvertToNumber(1.5));
        }
    }
}
