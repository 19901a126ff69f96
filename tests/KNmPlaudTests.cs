/*
 * Checks KNmPlaud end to end against AppServer.KNmPlaudWCF, hosted inside the test process over
 * net.tcp. Through IClassFixture, xUnit builds one StandInServer for the whole class and disposes
 * it after the last test. Each test makes its own KNmPlaud with Connect, which logs in first
 * unless told not to, because the server faults any other call made before ProgramLogin. The
 * server keeps its state per session and computes every answer from what it received, so each
 * expected value can be traced back to the arguments sent.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPlaudBD.Tests
{
    // The stand-in server, opened in-process on a free localhost port for all the tests.
    public class StandInServer : IDisposable
    {
        public int Port;
        public ServiceHost Host;

        public StandInServer()
        {
            // Binding to port 0 lets the system choose a free loopback port. The listener is
            // stopped at once so that the service host can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Host = AppServer.KNmPlaudWCF.Open(Port);
        }

        public void Dispose()
        {
            // Closes whichever host is current at the end, since
            // LostSession_RetriesAfterLoginOrReportsInactivity replaces Host with a new one on the
            // same port.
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
            plaud.Set_Appserver("localhost", server.Port.ToString());
            object output;
            string error;
            // Asserting here makes a failed login fail the test at once, not at some later call.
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

        [Fact]
        public void AS_GetRecords_NormalisesNullsAndResetsParams()
        {
            KNmPlaud plaud = Connect();
            int recsOut;
            object parameters = DBNull.Value, ownerData = "";
            // The server prints null as "null", so the empty middle part shows that the null
            // CommandText arrived as an empty string. The DBNull Params arrived as a single item
            // that prints empty, shown as {''}. RecsOut echoes the Count of 4.
            Assert.Equal("P||{''}", plaud.AS_GetRecords("P", 4, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(4, recsOut);
            // The server never assigns Params in AS_GetRecords, yet the ref argument comes back
            // from the client as an empty string.
            Assert.Equal("", parameters);
            parameters = new object[] { "a", 2 };
            Assert.Equal("P|select|{'a','2'}", plaud.AS_GetRecords("P", 1, out recsOut, 0, "select", ref parameters, ref ownerData));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_TurnsNullIntoDBNull()
        {
            KNmPlaud plaud = Connect();
            int errorCount;
            object ownerData = "";
            // The server returns null, and the client gives DBNull.Value in its place. The byte[3]
            // Delta arrives as bytes, so the server reports its length, 3.
            Assert.Same(DBNull.Value, plaud.AS_ApplyUpdates("P", new byte[3], 5, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("Proveedor P, Delta de 3", ownerData);
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsEmptyAndThrowsCastItself()
        {
            KNmPlaud plaud = Connect();
            Assert.Equal("P|{''}", plaud.AS_DataRequest("P", DBNull.Value));
            // Data that is neither DBNull nor an array fails with a plain InvalidCastException,
            // not wrapped in a COMException as GenerarRMT's cast failure is below.
            Assert.Throws<InvalidCastException>(() => plaud.AS_DataRequest("P", "texto"));
        }

        [Fact]
        public void ProviderCalls_ReturnTheServerAnswer()
        {
            KNmPlaud plaud = Connect();
            object ownerData = "", parameters = "valor";
            Assert.Equal("Parámetros de A", plaud.AS_GetParams("A", ref ownerData));
            Assert.Equal("B|fila|2", plaud.AS_RowRequest("B", "fila", 2, ref ownerData));
            plaud.AS_Execute("C", "update t", ref parameters, ref ownerData);
            Assert.Equal("update t", parameters);
            // The server collects provider names per session in order of first use.
            // AS_GetProviderNames passes no provider, so only A, B and C appear.
            Assert.Equal("A,B,C", plaud.AS_GetProviderNames());
        }

        [Fact]
        public void Generic_SeesCompanyAndExitedPrograms()
        {
            KNmPlaud plaud = Connect();
            plaud.AsignaEmpresa(new object[] { "EMP1" });
            plaud.ActualizarSalidas("NOM01");
            object output;
            Assert.Equal(1, plaud.Generic(new object[] { "x" }, out output));
            // The output is user, company and the joined exited codes, followed by the inputs. The
            // return value is the input count, 1.
            Assert.Equal(new object[] { "ana", "EMP1", "NOM01", "x" }, output);
            // A DBNull input reaches the server as one empty item, so the count stays 1.
            Assert.Equal(1, plaud.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "ana", "EMP1", "NOM01", "" }, output);
        }

        [Fact]
        public void ServerDatePathsAndRMT()
        {
            KNmPlaud plaud = Connect();
            // The server runs in this same process, so its DateTime.Now falls within a minute of
            // the test's.
            Assert.InRange(plaud.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            object output;
            plaud.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "-e 1", "A", "ana", out output);
            Assert.Equal(new object[] { "NOM01.exe -e 1", "NOM02.exe -e 1" }, output);
            Assert.Equal(3, plaud.GenerarRMT(new object[] { 1, 2, 3 }));
            COMException ex = Assert.Throws<COMException>(() => plaud.GenerarRMT("x"));
            // Here the cast failure comes back wrapped: the message begins with the exception type
            // name followed by two spaces.
            Assert.StartsWith("System.InvalidCastException  ", ex.Message);
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultOrErrorText()
        {
            KNmPlaud plaud = Connect();
            object output;
            string error;
            Assert.Equal(0, plaud.EjecutarSQL(new object[] { "select * from t where a = @a", 5 }, out output, out error));
            // The server echoes the statement and the number of values after it: 2 − 1 = 1.
            Assert.Equal(new object[] { "select * from t where a = @a", 1 }, output);
            Assert.Equal("", error);
            Assert.Equal(1, plaud.EjecutarSQL(new object[] { "" }, out output, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void ServerFault_ReachesCallerWithItsText()
        {
            KNmPlaud plaud = Connect(false);
            COMException ex = Assert.Throws<COMException>(() => plaud.BuscarFechaServidor());
            // The text of the server's FaultException becomes the COMException message unchanged.
            Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", ex.Message);
        }

        [Fact]
        public void LostSession_RetriesAfterLoginOrReportsInactivity()
        {
            KNmPlaud sql = Connect();
            KNmPlaud records = Connect();
            KNmPlaud generic = Connect();
            // The private field com is read before the restart, so the State check below tests the
            // channel that was in use when the host went down.
            IClientChannel lost = (IClientChannel)typeof(KNmPlaud).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sql);
            // Closing the host and opening a new one on the same port drops all three sessions,
            // and the new host has no user logged in.
            server.Host.Close();
            server.Host = AppServer.KNmPlaudWCF.Open(server.Port);

            object output;
            string error;
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "select 1", 7 }, out output, out error));
            Assert.Equal(new object[] { "select 1", 1 }, output);
            // EjecutarSQL is expected to succeed after the restart, while the channel it used
            // before the restart is left closed.
            Assert.Equal(CommunicationState.Closed, lost.State);
            int recsOut;
            object parameters = DBNull.Value, ownerData = "";
            Assert.Equal("P|select|{''}", records.AS_GetRecords("P", 4, out recsOut, 0, "select", ref parameters, ref ownerData));
            COMException ex = Assert.Throws<COMException>(() => generic.Generic(new object[] { "x" }, out output));
            // Unlike EjecutarSQL and AS_GetRecords, Generic is expected to report the inactivity
            // text. The text is matched only at its end, so any prefix is allowed.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmPlaud plaud = Connect();
            plaud.Dispose();
            object output;
            // After Dispose, any call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => plaud.Generic(new object[] { "x" }, out output));
        }
    }
}
