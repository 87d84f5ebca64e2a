/*
 * Checks DeregisterApp's MainApp tag search: it must give the text inside the tag, or null when
 * the start or end tag is missing or the content is empty.
 */
using DeregisterApp;
using Xunit;

namespace Tests
{
    public class DeregisterAppTests
    {
        // The deregistration succeeds only when this gives "OK" for the server's reply.
        [Fact]
        public void GetXmlElementContentsGivesResponseContentOrNull()
        {
            MainApp app = new MainApp();

            // A stray end tag before the start tag must not count.
            Assert.Equal("OK", app.GetXmlElementContents("response", "</response><response>OK</response>"));
            Assert.Null(app.GetXmlElementContents("response", "<reply>OK</response></reply>"));
            Assert.Null(app.GetXmlElementContents("response", "<reply><response>OK</reply>"));
            Assert.Null(app.GetXmlElementContents("response", "<reply><response></response></reply>"));
        }
    }
}
