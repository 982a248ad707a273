/*
 * Checks that a XianShiPenDetect created before its feed file exists still raises GetKey with each
 * number later written to that file, in written order.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using HardwareInfo.Business;
using Xunit;

namespace HardwareInfo.Tests
{
    public class XianShiTests
    {
        [Fact]
        public void DetectRetriesUntilTheDriverAppearsThenRaisesEachKey()
        {
            using (var sandbox = new Sandbox())
            {
                var feed = sandbox.PathOf("pen.feed");
                sandbox.Set("STUB_PEN_FEED", feed);
                var keys = new BlockingCollection<int>();
                var detect = new XianShiPenDetect();
                detect.GetKey += (s, key) => keys.Add(key);
                // Pausing before the file is written means the detector starts while the feed is
                // absent.
                Thread.Sleep(1500);

                File.WriteAllText(feed, "1\n");
                Assert.Equal(1, Sandbox.Next(keys));
                // Appending keeps the first line, so only 7 then 12 should follow.
                File.AppendAllText(feed, "7\n12\n");
                Assert.Equal(new[] { 7, 12 }, new[] { Sandbox.Next(keys), Sandbox.Next(keys) });
                File.Delete(feed);
            }
        }
    }
}
