using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Core.Tests
{
    public static class TestNetwork
    {
        /// <summary>
        /// A port that was free on 127.0.0.1 a moment ago.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs a step that waits on the network, failing the test instead of hanging it.
        /// </summary>
        public static T Within<T>(Func<T> step)
        {
            Task<T> task = Task.Run(step);
            if (!task.Wait(TimeSpan.FromSeconds(20)))
            {
                throw new TimeoutException("The step did not finish in time");
            }
            return task.Result;
        }
    }
}
