/*
 * Checks RegisterApp_v2's MainApp tag search: it must give the text inside the tag, or null when
 * the start or end tag is missing or the content is empty.
 */
using RegisterApp_v2;
using Xunit;

namespace Tests
{
    public class RegisterAppTests
    {
        // The registration succeeds only when this gives "OK" for the server's reply.
        [Fact]
        public void GetXmlElementContentsGivesResponseContentOrNull()
        {
            MainApp app = new MainApp();

            // The leading end tag is ignored because the end-tag search starts at the start tag.
            Assert.Equal("OK", app.GetXmlElementContents("response", "</response><reply><response>OK</response></reply>"));
            Assert.Null(app.GetXmlElementContents("response", "<reply>OK</response></reply>"));
            Assert.Null(app.GetXmlElementContents("response", "<reply><response>OK</reply>"));
            Assert.Null(app.GetXmlElementContents("response", "<reply><response></response></reply>"));
        }
    }
}
