using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BusinessIntelligenceCollection.Collection;
using Xunit;

namespace BusinessIntelligenceCollection.Tests
{
    public class HttpPostTests : IDisposable
    {
        const string FlaggedMac = "00AABBCCDDEE";

        readonly BITrackingManager _manager = BusinessIntelligenceWin32Dispatcher.Context.GetInstance(TrackingManagerID.Service_GiftBox);
        readonly string _folder = RecordingTests.TempFolder();
        readonly Process _server;

        public HttpPostTests()
        {
            File.WriteAllText(Path.Combine(_folder, "flagged.txt"), FlaggedMac + "\n");
            _server = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "BIServer.dll"), FreePort().ToString(), Path.Combine(_folder, "flagged.txt") },
                RedirectStandardOutput = true,
            });
            for (int i = 0; i < 2; i++)
            {
                string[] setting = _server.StandardOutput.ReadLine().Split('=', 2);
                Environment.SetEnvironmentVariable(setting[0], setting[1]);
            }
            _server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);

            _manager.Enable(false);
            Assert.True(RecordingTests.Init(_manager, _folder, RecordingTests.TrackID("TRACK-42")));
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
            Environment.SetEnvironmentVariable("BI_URL_CODE", null);
            Environment.SetEnvironmentVariable("BI_PUBLIC_KEY_CODE", null);
            _manager.Enable(false);
            Directory.Delete(_folder, true);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        bool WebTransferInit(string uuid) => _manager.WebTransferInit(uuid, "BR14", (int)BITrackingProductTypes.PRODUCT_TYPE_NOTEBOOK, new DateTime(2024, 5, 1), "ALUCHK");

        Task<BIErrorCode> Post(string mac)
            => _manager.BISendEventExtHTTPPostAsync(BI_SUBJECTS.ALU_WIN32_2, mac, BI_BEHAVIOR.InfoLog, BI_PAGES.UNKNOWN, "3", "0123456789", 1);

        [Fact]
        public async Task Post_FlaggedMacIsCheckFailed_OtherIsSuccess()
        {
            Assert.True(WebTransferInit(RecordingTests.Serial));

            Assert.Equal(BIErrorCode.CheckFailed, await Post(FlaggedMac));
            Assert.Equal(BIErrorCode.Success, await Post("00AABBCCDDEF"));
        }

        [Fact]
        public async Task Post_AfterWebTransferInitWithEmptyUuid_IsUninit()
        {
            Assert.False(WebTransferInit(""));

            Assert.Equal(BIErrorCode.Uninit, await Post(FlaggedMac));
        }

        [Fact]
        public async Task Post_ToAPortWhereNothingListens_IsInternetIoError()
        {
            Assert.True(WebTransferInit(RecordingTests.Serial));
            using (var helper = new CryptoURLHelper())
                Environment.SetEnvironmentVariable("BI_URL_CODE", helper.CreateCode($"http://127.0.0.1:{FreePort()}/"));

            Assert.Equal(BIErrorCode.InternetIoError, await Post(FlaggedMac));
        }
    }
}
