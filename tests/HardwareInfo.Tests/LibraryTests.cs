/*
 * Tests of the MDA client library and the MCI module reader. The MDA tests start an MdaServerHost
 * and reset the client's static singleton by reflection, so each test works with a freshly
 * initialized client. They check requests, error codes, notifications, reconnecting and concurrent
 * connecting, and stop client and server in finally. The MCI test points STUB_MCI_FOLDER at a
 * sandbox, writes a key=value module file, and checks the typed getters, their defaults, resources
 * and change observers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MCICSharp;
using MdaServer;
using SOLLEVO.MDA.Communication.MdaMessage;
using SOLLEVO.MDA.Communication.Utils;
using SOLLEVO.WCF.Network;
using Xunit;
using MdaClient = SOLLEVO.MDA.Communication.MdaClient.MdaClient;

namespace HardwareInfo.Tests
{
    public class LibraryTests
    {
        [Fact]
        public async Task MdaClientSetsAndReadsTheWakeOnLanStateAndHearsTheNotification()
        {
            var server = new MdaServerHost();
            server.Start();
            var client = NewMdaClient();
            try
            {
                var notifications = new BlockingCollection<MdaJsonNotify>();
                client.NotifyReceived += (s, n) => notifications.Add(n);
                // The client is started explicitly here and must report connected before any
                // request is sent.
                client.Start();
                Assert.True(client.IsConnected);

                // The set request is expected to answer true and also to make the server push a
                // WolStateChanged notification carrying true, which is read after the get.
                Assert.True(await new SetWolStateRequest(true).Request<bool>());
                Assert.True(await new GetWolStateRequest().Request<bool>());
                var notify = Sandbox.Next(notifications);
                Assert.Equal("WolStateChanged", notify.EventName);
                Assert.True(notify.GetValue<bool>());
            }
            finally
            {
                client.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void MdaClientIsInitializedOnceBeforeUse()
        {
            NewMdaClient();
            // Clears the instance and the id set by NewMdaClient, so GetInstance is called as if
            // Init never ran.
            SetMdaClientState(null, null);
            Assert.Throws<InvalidOperationException>(() => MdaClient.GetInstance());
            // An empty client id is rejected, and the rejected call must not count as the one
            // allowed Init, since Init("first") then succeeds.
            Assert.Throws<ArgumentException>(() => MdaClient.Init(""));
            MdaClient.Init("first");
            Assert.Throws<InvalidOperationException>(() => MdaClient.Init("first"));
            Assert.Same(MdaClient.GetInstance(), MdaClient.GetInstance());
        }

        [Fact]
        public async Task MdaErrorCodesThrowOrGiveTheDefault()
        {
            var server = new MdaServerHost();
            server.Start();
            // The client is never started in this test, so each request goes out with no prior
            // Start.
            var client = NewMdaClient();
            try
            {
                var unknownService = await new MdaRequest("NoService", "GetWolState").Request();
                Assert.Equal((int)MdaReturnCode.MdaServiceNotFound, unknownService.ReturnCode);
                var unknownMethod = new MdaRequest("RemoteWakeUpMdaService", "NoMethod");
                Assert.Equal((int)MdaReturnCode.MdaMethodNotFound, (await unknownMethod.Request()).ReturnCode);
                // ThrowsAsync matches the exact type, so the failure must be a plain Exception,
                // not a subclass.
                await Assert.ThrowsAsync<Exception>(() => unknownMethod.Request<bool>());
                // With a default argument, an error code gives that default instead of throwing.
                Assert.True(await unknownMethod.Request<bool>(true));
                // The third argument, yes, is sent as content that SetWolState cannot use, and
                // BadRequest is expected.
                Assert.Equal((int)MdaReturnCode.BadRequest, (await new MdaRequest("RemoteWakeUpMdaService", "SetWolState", "yes").Request()).ReturnCode);
                server.Stop();
                // With the server gone, the same request gives null when a default is passed (here
                // true), and throws when none is passed.
                Assert.Null(await new GetWolStateRequest().Request(true));
                await Assert.ThrowsAnyAsync<Exception>(() => new GetWolStateRequest().Request());
            }
            finally
            {
                client.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void MdaClientReconnectsWhenTheServerComesBack()
        {
            var server = new MdaServerHost();
            server.Start();
            var client = NewMdaClient();
            var states = new BlockingCollection<bool>();
            client.ConnectStateChanged += (s, connected) => states.Add(connected);
            try
            {
                client.Start();
                Assert.True(Sandbox.Next(states));
                server.Stop();
                Assert.False(Sandbox.Next(states));
                server = new MdaServerHost();
                server.Start();
                // Waits up to 10000 ms, longer than the other waits, because reconnecting depends
                // on the client's reconnect timer firing.
                Assert.True(Sandbox.Next(states, 10000));
                Assert.True(client.IsConnected);

                // A state change the service reports after an explicit Stop starts no reconnecting.
                client.Stop();
                // The handler is invoked by reflection because the service raises
                // ServerStateChanged only when the server goes away, so the test cannot provoke it
                // after Stop.
                typeof(MdaClient).GetMethod("ClientServiceOnServerStateChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(client, new object[] { null, ServiceState.Stopped });
                Assert.False(((System.Timers.Timer)typeof(MdaClient).GetField("_reconnectTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).Enabled);
            }
            finally
            {
                client.Stop();
                server.Stop();
            }
        }

        [Fact]
        public async Task MdaRequestsMadeTogetherWhileDisconnectedAllGetTheirAnswers()
        {
            var server = new MdaServerHost();
            server.Start();
            var client = NewMdaClient();
            try
            {
                // Each request connects first when it finds no link; only one may connect, and none
                // may tear down the link another has opened.
                var connects = 0;
                client.ConnectStateChanged += (s, connected) => Interlocked.Increment(ref connects);
                var go = new ManualResetEventSlim();
                // Each of the four tasks gets its own thread (LongRunning) and blocks on go, so
                // Set releases all requests together. Unwrap turns each Task<Task<bool>> into the
                // request's own task.
                var requests = Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() =>
                {
                    go.Wait();
                    return new GetWolStateRequest().Request<bool>();
                }, TaskCreationOptions.LongRunning).Unwrap()).ToArray();
                go.Set();
                await Task.WhenAll(requests);
                // Every ConnectStateChanged event counts, so a second connect, or a disconnect by
                // another request, would make the count above 1.
                Assert.Equal(1, connects);
                Assert.True(client.IsConnected);
            }
            finally
            {
                client.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void MciModulesGiveTypedValuesAndReportChanges()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.Set("STUB_MCI_FOLDER", sandbox.Folder);
                var module = sandbox.Write("pen", "volume=30\nratio=0.5\nenabled=true\nname=wand\n");
                Directory.CreateDirectory(sandbox.PathOf("res"));
                sandbox.Write("res/1234", "icon");
                var loader = new ModuleLoader();
                Assert.True(loader.Contains("pen"));
                Assert.False(loader.Contains("none"));
                var reader = loader.LoadModule("pen");
                Assert.True(reader.Contains("volume"));
                // volume=30 is read both as int and as long, and ratio=0.5 as float and double.
                Assert.Equal(30, reader.GetInteger("volume", -1));
                Assert.Equal(30L, reader.GetLong("volume", -1));
                Assert.Equal(0.5f, reader.GetFloat("ratio", -1));
                Assert.Equal(0.5, reader.GetDouble("ratio", -1));
                Assert.True(reader.GetBoolean("enabled", false));
                Assert.Equal("wand", reader.GetString("name", null));
                // name holds wand, which is not a number, so the default -1 is returned.
                Assert.Equal(-1, reader.GetInteger("name", -1));
                Assert.Equal("none", reader.GetString("missing", "none"));
                // Resources are files in the res folder, and the id 1234 gives that file's text.
                Assert.Equal("icon", reader.GetResById("1234"));

                var changes = new BlockingCollection<string>();
                // Observes volume and ratio as a list and name on its own. Only volume changes in
                // the replacement, and its line volume=40 is the message expected first.
                reader.Observe(new List<string> { "volume", "ratio" }, msg => changes.Add(msg));
                reader.Observe("name", msg => changes.Add(msg));
                Replace(module, "volume=40\nratio=0.5\nenabled=true\nname=wand\n");
                Assert.Equal("volume=40", Sandbox.Next(changes));
                reader.UnObserver(new List<string> { "volume", "ratio" });
                reader.UnObserver("name");
                // After both UnObserver calls, a change to volume must give no message within 500
                // ms.
                Replace(module, "volume=50\n");
                Assert.False(changes.TryTake(out _, 500));
            }
        }

        /// <summary>Changes a module file at once, as an observer must not see it half written.</summary>
        private static void Replace(string file, string text)
        {
            // The new text goes to a sibling file first. File.Replace then swaps it in and needs
            // the target file to exist already.
            File.WriteAllText(file + ".new", text);
            File.Replace(file + ".new", file, null);
        }

        /// <summary>A client as a fresh process would have it, initialized.</summary>
        private static MdaClient NewMdaClient()
        {
            SetMdaClientState(null, null);
            MdaClient.Init("HardwareInfo.Tests");
            return MdaClient.GetInstance();
        }

        private static void SetMdaClientState(string clientId, MdaClient instance)
        {
            // ClientId is a static property and _mdaClient a private static field. Passing null
            // for both makes the next Init and GetInstance behave as on first use.
            typeof(MdaClient).GetProperty("ClientId").SetValue(null, clientId);
            typeof(MdaClient).GetField("_mdaClient", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, instance);
        }
    }
}
