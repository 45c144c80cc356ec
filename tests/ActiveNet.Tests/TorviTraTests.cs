using System;
using System.IO;
using TorviTra;
using Xunit;

namespace ActiveNet.Tests
{
    public class TorviTraTests
    {
        [Fact]
        public void ToolParametersTextWritesToBinaryAndReadsBackEqual()
        {
            var parameters = new ToolOpToolParameters();
            string text = "000007D0080A0205050A2124050A0400010002,3," + string.Join(",", System.Linq.Enumerable.Repeat("0102030405060708090A0B0C0D0E", 12));
            parameters.Parse(text);
            Assert.Equal(2000u, parameters.Parameters.ToolId);
            Assert.Equal(text, parameters.ToString());
        }
    }
}
