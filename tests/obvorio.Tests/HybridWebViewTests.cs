/*
 * Checks that HybridWebView hands invoked data only to the callback registered last, skips null
 * data, and stops after Cleanup.
 */
using System.Collections.Generic;

using Xunit;

namespace obvorio.Tests
{
    public class HybridWebViewTests
    {
        [Fact]
        public void Callback_gets_the_data_until_it_is_replaced_or_cleaned_up()
        {
            var web = new HybridWebView();
            var first = new List<string>();
            var second = new List<string>();

            // Invoking before any registration must neither throw nor reach a later callback.
            web.InvokeAction("no callback yet");
            web.RegisterAction(first.Add);
            web.InvokeAction("one");
            web.InvokeAction(null);
            web.RegisterAction(second.Add);
            web.InvokeAction("two");
            web.Cleanup();
            web.InvokeAction("three");

            Assert.Equal(new[] { "one" }, first);
            Assert.Equal(new[] { "two" }, second);
        }
    }
}
