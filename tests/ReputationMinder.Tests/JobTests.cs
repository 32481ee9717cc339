using Xunit;

namespace ReputationMinder.Tests
{
    public class JobTests
    {
        [Fact]
        public void ContentHashIsUppercaseMd5OfTheContent()
        {
            var page = new SlimResponse { Content = "abc" };
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", page.ContentHash);
        }
    }
}
