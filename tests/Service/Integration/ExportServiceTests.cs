using Calmeria.Service.Integration.Export;
using Xunit;

namespace Backend.Tests.Service.Integration
{
    public class ExportServiceTests
    {
        [Fact]
        public void ANegativeHourValueAsLongAsTheFieldKeepsTheFixedWidth()
        {
            // A four-character value goes into a field of width 3. It is cut to 3 characters but
            // keeps its minus sign.
            var value = new ExportService().ApplyFieldFormat("-750", 3, 0, "0", null, "F:0");

            Assert.Equal(3, value.Length);
            Assert.StartsWith("-", value);
        }
    }
}
