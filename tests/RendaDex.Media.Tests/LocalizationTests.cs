/*
 * Checks that LocalizationManager starts in zh and returns shipped texts by key, including a
 * format string filled by string.Format. An unknown key yields an empty string, and Languages
 * lists code|name entries with the default one marked.
 */
using RendaDex.Media.Localization;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void Reads_the_shipped_texts_in_the_default_language()
        {
            Assert.Equal("zh", LocalizationManager.LocalLanguage);
            Assert.Equal("没有节目", LocalizationManager.Get("NoProgram"));
            Assert.Equal("收到来自 127.0.0.1 的消息", string.Format(LocalizationManager.Get("fmtPluginListenReceiveFrom"), "127.0.0.1"));
            Assert.Equal("", LocalizationManager.Get("no such key"));
            Assert.Contains("zh|中文|default", LocalizationManager.Languages);
            Assert.Contains("en|English", LocalizationManager.Languages);
        }
    }
}
