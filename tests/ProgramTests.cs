/*
 * Runs the program's entry point and BinnaryLogger against an in-process listener and checks the
 * form posts it receives. The static constructor sends every web request to that listener, and
 * Received returns the posts made before a marker event, so each test reads only its own events.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading.Tasks;
using Hauberk.Utils;
using Xunit;

namespace UninstallHelper.Tests
{
    public class ProgramTests
    {
        private static readonly BlockingCollection<string> Events = new BlockingCollection<string>();

        static ProgramTests()
        {
            // Points Mono's emulated registry at a temporary folder, so the registry writes in
            // these tests land there.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", "/tmp/UninstallHelperTests");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:18642/");
            listener.Start();
            Task.Run(() => { while (true) Events.Add(TrackingServer.Receive(listener)); });
            // Because every request goes through this proxy, posts for any host reach the
            // listener, and RawUrl then holds the full target URL, as the expected strings show.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 18642);
        }

        // Sends a known last event; returns the lines that came before it.
        private static string Received()
        {
            new BinnaryLogger { AffId = "End", DestinationUrl = Program.UrlToSendAidData, AllowNoData = true }.SendData(new byte[0], true);
            string lines = "", line;
            // Stops at the marker line, which is dropped, or when no event arrives within 10
            // seconds.
            while (Events.TryTake(out line, 10000) && !line.Contains("affid=End"))
                lines += line + "\n";
            return lines;
        }

        [Theory]
        [InlineData("1b4e28ba-2d93-4f3b-8c6a-3e5d0f4a9c71", "http://tracking.example/frun.php affid=Delete&uid=1b4e28ba-2d93-4f3b-8c6a-3e5d0f4a9c71&program=PcDoctor&data=\n")]
        [InlineData(null, "")]
        [InlineData("not-a-guid", "")]
        public void MainSendsOneDeleteEventOnlyForAStoredGuid(string uniqueId, string expected)
        {
            using (var key = Program.SimpleRegistry.getSettingsKey(true))
            {
                key.DeleteValue("UniqueId", false);
                if (uniqueId != null)
                    key.SetValue("UniqueId", uniqueId);
            }
            typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            Assert.Equal(expected, Received());
        }

        [Fact]
        public void LoggerHoldsSmallOrEmptyDataAndSplitsAtMaxBufferSize()
        {
            BinnaryLogger logger = new BinnaryLogger { DestinationUrl = Program.UrlToSendAidData, MinBufferSize = 9, MaxBufferSize = 2 };
            logger.SendData(new byte[0], true);
            logger.SendData(new byte[] { 1, 2, 3 }, false);
            logger.SendData(new byte[] { 4, 5 }, true);
            // The empty flush is held because AllowNoData is false, and 3 bytes stay under
            // MinBufferSize 9. The last flush then posts 5 bytes as [1,2], [3,4] and [5].
            Assert.Matches("^.*data=AQI=\n.*data=AwQ=\n.*data=BQ==\n$", Received());
        }
    }
}
