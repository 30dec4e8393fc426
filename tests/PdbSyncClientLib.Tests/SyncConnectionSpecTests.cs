/*
 * Checks that SyncConnectionSpec parses and writes back its four forms (a braced list of master
 * URIs, one URI, a bare name and a connection string) and refuses malformed text. It also checks
 * how SelectMasterAsync picks among masters served by a local HttpListener.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

using Xunit;

namespace PdbSyncClientLib.Tests
{
    public class SyncConnectionSpecTests
    {
        [Fact]
        public void ParsesEachFormAndWritesItBack()
        {
            SyncConnectionSpec masters = SyncConnectionSpec.Parse("{http://a/}{http://b/}");
            Assert.Equal(new[] { "http://a/", "http://b/" }, masters.Uris.Select(u => u.ToString()));
            Assert.Equal("{http://a/}{http://b/}", masters.ToString());

            SyncConnectionSpec one = SyncConnectionSpec.Parse("https://master.example/sync/");
            Assert.True(one.IsRemote);
            Assert.Equal("https://master.example/sync/", one.ToString());

            SyncConnectionSpec named = SyncConnectionSpec.Parse("LocalSync");
            Assert.False(named.IsRemote);
            Assert.Equal("LocalSync", named.ToString());

            string connectionString = "Data Source=dbserver;Initial Catalog=Sync;User ID=sync;Password=pw";
            SyncConnectionSpec full = SyncConnectionSpec.Parse(connectionString);
            // The connection string need not come back verbatim; the test requires only that
            // writing and reparsing give the same text and that the data source survives.
            Assert.Equal(full.ToString(), SyncConnectionSpec.Parse(full.ToString()).ToString());
            Assert.Contains("Data Source=dbserver", full.ToString());
        }

        [Theory]
        [InlineData("")]
        [InlineData("{http://a/}{http://b/")]
        [InlineData("{not a uri}")]
        [InlineData("{}")]
        [InlineData("http://bad host/")]
        public void RefusesMalformedSpecs(string text)
        {
            // The refused cases are empty text, an unclosed second brace, a braced non-URI, empty
            // braces, and a URI whose host contains a space.
            Assert.False(SyncConnectionSpec.TryParse(text, out SyncConnectionSpec spec));
            Assert.Null(spec);
            Assert.ThrowsAny<Exception>(() => new SyncConnectionSpec(text));
        }

        /// <summary>
        /// Answers TestConnection under /{name}/: "slow" after half a second, "error" with an
        /// _Error, anything else at once.
        /// </summary>
        static HttpListener StartMasters(out string root)
        {
            // Binding to port 0 makes the system pick a free port; its number is read and the port
            // released so that HttpListener, which cannot choose one itself, can use it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            root = $"http://127.0.0.1:{port}/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(async () =>
                    {
                        string path = context.Request.Url.AbsolutePath;
                        if (path.StartsWith("/slow/"))
                        {
                            await Task.Delay(500);
                        }
                        // Only paths starting with /error/ get a non-null _Error; slow and all
                        // other paths get a null one.
                        byte[] body = Encoding.UTF8.GetBytes(path.StartsWith("/error/") ? "{\"_Error\":\"down\"}" : "{\"_Error\":null}");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    });
                }
            });
            return listener;
        }

        [Fact]
        public async Task SelectMasterPrefersTheFirstAndPassesOverErrors()
        {
            HttpListener listener = StartMasters(out string root);
            try
            {
                SyncConnectionSpec preferred = SyncConnectionSpec.Parse($"{{{root}slow/}}{{{root}fast/}}");
                // The slow master is chosen although the fast one answers 500 ms sooner, so the
                // choice follows list order rather than speed.
                Assert.Equal($"{root}slow/", (await preferred.SelectMasterAsync()).ToString());

                SyncConnectionSpec failing = SyncConnectionSpec.Parse($"{{{root}error/}}{{{root}slow/}}");
                Assert.Equal($"{root}slow/", (await failing.SelectMasterAsync()).ToString());

                // The test expects nothing to answer on port 1, so no master answers without an
                // error, and selection must throw.
                SyncConnectionSpec none = SyncConnectionSpec.Parse($"{{{root}error/}}{{http://127.0.0.1:1/}}");
                await Assert.ThrowsAnyAsync<Exception>(() => none.SelectMasterAsync());

                // A bare local name gives a spec with no master URIs, and selecting from it must
                // also throw.
                await Assert.ThrowsAnyAsync<Exception>(() => SyncConnectionSpec.Parse("LocalSync").SelectMasterAsync());
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
