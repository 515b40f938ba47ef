using System;
using Obbelix.Helpers;
using Xunit;

namespace Obbelix.Tests
{
    public class Library006013Tests
    {
        [Fact]
        public void VersionInfo_ParsesFullForm()
        {
            var v = VersionInfo.Parse("xx 012-03.004-05.06");
            Assert.NotNull(v);
            Assert.Equal(12, v.Product);
        }
    }
}
