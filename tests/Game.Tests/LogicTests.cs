using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
    // The network client as RemoteWebService uses it: a request goes out over HTTP to a server on
    // this machine, and the response is polled until done, then read for its status, headers and
    // body.
    public class LogicNetworkTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static UnityWebResponse Wait(UnityWebResponse response)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!response.isDone && DateTime.UtcNow < until)
                Thread.Sleep(10);
            Assert.True(response.isDone);
            return response;
        }

        [Fact]
        public void Request_SendsTheBodyUpToItsLength_ResponseGivesStatusHeadersAndBody()
        {
            int port = FreePort();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                byte[] received = null;
                string receivedLength = null;
                var serving = Task.Run(() =>
                {
                    var context = server.GetContext();
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    received = body.ToArray();
                    receivedLength = context.Request.Headers["x-DL"];
                    context.Response.StatusCode = 200;
                    context.Response.AddHeader("x-SRC", "0");
                    context.Response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    context.Response.Close();
                });

                var request = new UnityWebRequest("http://127.0.0.1:" + port + "/Info/GetServerAddress");
                // A MemoryStream's buffer is longer than what was written: only length bytes go.
                request.body = new byte[] { 10, 20, 30, 40, 0, 0, 0, 0 };
                request.length = 4;
                request.headers["x-DL"] = "2";
                var response = Wait(new UnityWebResponse(request));
                serving.Wait(TimeSpan.FromSeconds(10));

                Assert.Equal(new byte[] { 10, 20, 30, 40 }, received);
                Assert.Equal("2", receivedLength);
                Assert.Null(response.error);
                Assert.Equal(200, response.statusCode);
                Assert.Equal("0", response.headers["X-src"].ToString());
                Assert.Null(response.headers["x-DI"]);
                Assert.Equal(new byte[] { 1, 2, 3 }, response.bytes);
            }
        }

        [Fact]
        public void Response_ReportsAnErrorForAFailedStatusAndForNoServer()
        {
            int port = FreePort();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                var serving = Task.Run(() =>
                {
                    var context = server.GetContext();
                    context.Response.StatusCode = 503;
                    context.Response.Close();
                });
                var failed = Wait(new UnityWebRequest("http://127.0.0.1:" + port + "/x", UnityWebRequest.Method.HEAD).GetResponse());
                serving.Wait(TimeSpan.FromSeconds(10));
                Assert.Equal(503, failed.statusCode);
                Assert.NotNull(failed.error);
            }

            var unreachable = Wait(new UnityWebRequest("http://127.0.0.1:" + FreePort() + "/x").GetResponse());
            Assert.NotNull(unreachable.error);
            Assert.NotEqual(200, unreachable.statusCode);
        }

        // Currency and levels are kept only masked; a field never set holds 0 and must read 0.
        [Fact]
        public void Integrity_MaskedValuesReadBack_AndZeroStaysZero()
        {
            Assert.Equal(0, Integrity.decode(0));
            Assert.Equal(0, Integrity.encode(0));
            foreach (int value in new[] { 1, -1, 1000, int.MaxValue, int.MinValue })
                Assert.Equal(value, Integrity.decode(Integrity.encode(value)));
            Assert.NotEqual(1000, Integrity.encode(1000));
        }

        // The server checks a request's x-DI header as the session-keyed HMAC-SHA256 of the body's
        // first length bytes, and the client checks replies the same way.
        [Fact]
        public void SessionHash_IsTheKeyedHashOfTheSentBytes()
        {
            byte[] key = { 5, 6, 7 };
            byte[] buffer = { 1, 2, 3, 4, 0, 0 };
            Integrity.SessionHash.Key = key;
            byte[] expected;
            using (var hmac = new HMACSHA256(key))
                expected = hmac.ComputeHash(buffer, 0, 4);

            Assert.Equal(expected, Integrity.SessionHash.calculateHash(buffer, 4));
            Assert.True(Integrity.cmpHash(expected, Integrity.SessionHash.calculateHash(new byte[] { 1, 2, 3, 4 })));
            Assert.False(Integrity.cmpHash(expected, Integrity.SessionHash.calculateHash(buffer)));
        }
    }
}
