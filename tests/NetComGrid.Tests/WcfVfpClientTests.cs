/*
 * FreePort gets an unused loopback port by binding a listener to port 0, reading the port it was
 * given and stopping it. The test then calls WcfVfpClient at that port, where nothing listens. It
 * waits up to 30 seconds for the event, then 500 ms more so that a second raise would be counted,
 * and checks the type letter and that the error message is non-empty.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ComWfcVfpClient;
using Xunit;

namespace NetComGrid.Tests
{
    public class WcfVfpClientTests
    {
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void CallWhereNothingListensRaisesReceivedDataOnceWithTheError()
        {
            WcfVfpClient client = new WcfVfpClient();
            client.EndPointUri = "net.tcp://127.0.0.1:" + FreePort() + "/wcfvfpwstcp";
            int count = 0;
            ComEventArgs received = null;
            client.ReceivedData += delegate(object sender, EventArgs e)
            {
                // The handler runs on a pool thread, so the count is incremented atomically.
                Interlocked.Increment(ref count);
                received = (ComEventArgs)e;
            };

            client.StoreDataSetAsyn(this, "ReturnResult", "181500", "");

            for (int i = 0; i < 300 && received == null; i++)
                Thread.Sleep(100);
            Thread.Sleep(500);
            Assert.Equal(1, count);
            Assert.Equal("D", received.ReceivedType);
            Assert.NotEqual("", received.ErrorMessage);
        }
    }
}
