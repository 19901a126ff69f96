using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPlaudBD.Tests
{
    // The stand-in server, opened in-process on a free localhost port for all the tests.
    public class StandInServer : IDisposable
    {
        public string Port;
        public ServiceHost Host;

        public StandInServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Host = AppServer.KNmPlaudWCF.Open(int.Parse(Port));
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KNmPlaudTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public KNmPlaudTests(StandInServer server)
        {
            this.server = server;
        }

        private KNmPlaud Connect(bool login = true)
        {
            KNmPlaud plaud = new KNmPlaud();
            plaud.Set_Appserver("localhost", server.Port);
            object output;
            string error;
            if (login)
                Assert.Equal(0, plaud.ProgramLogin(new object[] { "ana", "secreto" }, out output, out error));
            return plaud;
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrErrorText()
        {
            KNmPlaud plaud = Connect(false);
            object output;
            string error;
            Assert.Equal(0, plaud.ProgramLogin(new object[] { "ana", "secreto" }, out output, out error));
            Assert.Equal(new object[] { "ana" }, output);
            Assert.Equal("", error);
            Assert.Equal(1, plaud.ProgramLogin(new object[] { "", "secreto" }, out output, out error));
            Assert.Equal("Usuario o contraseña vacíos", error);
        }
    }
}
