/*
 * Tests the KNmItoxe client over net.tcp against one AppServerHost that xUnit starts once for this
 * class through ServerFixture (port 18601, user ana, password secreto) and closes after the last
 * test. Each client gets its own server session, but providers and the process counter live in the
 * host and are shared by every test, so each test stores into its own provider name. Server faults
 * are expected to reach the client as COMException carrying the fault's text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using AppServer;
using Xunit;

namespace KNmItoxeBD.Tests
{
    /// <summary>
    /// Hosts the application-server stand-in for the tests of one class.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const int Port = 18601;
        /// <summary>
        /// Built when xUnit creates the fixture, before the first test of the class; this user and
        /// password are the only pair the host's ProgramLogin accepts.
        /// </summary>
        public AppServerHost Host = AppServerHost.Start(Port, "ana", "secreto");

        public void Dispose()
        {
            Host.Close();
        }
    }

    /// <summary>
    /// Each member of KNmItoxe, called as a desktop client calls it.
    /// </summary>
    public class KNmItoxeTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// A client connected to the stand-in, logged in with the given password.
        /// </summary>
        public static KNmItoxe LogIn(int port, string user, string password)
        {
            KNmItoxe client = new KNmItoxe();
            object dataOut;
            string error;

            client.Set_Appserver("localhost", port.ToString());
            // Asserting 0 here makes a refused login fail the calling test at once rather than at
            // its first later call.
            Assert.Equal(0, client.ProgramLogin(new object[] { user, password }, out dataOut, out error));
            return client;
        }

        private static KNmItoxe LogIn()
        {
            return LogIn(ServerFixture.Port, "ana", "secreto");
        }

        [Fact]
        public void ProgramLoginAcceptsTheUserAndRefusesAWrongPassword()
        {
            KNmItoxe client = new KNmItoxe();
            object dataOut;
            string error;

            client.Set_Appserver("localhost", ServerFixture.Port.ToString());
            // With no login yet the session has no user, so the server's CheckLogin fault is
            // expected to come back as a COMException with the same text.
            COMException before = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal("Sesión no iniciada", before.Message);

            // A wrong password returns 1 with the server's error text and leaves the session
            // without a user, so the correct login that follows still succeeds on this client.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o clave no válidos", error);

            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            // On success the server sends back a one-item array holding the user name.
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
            client.Dispose();
        }

        [Fact]
        public void StoredRecordsAreReadBack()
        {
            KNmItoxe client = LogIn();
            object ownerData = null;
            object param = "";
            int errors;
            int count;

            // The server splits the delta on line breaks into a1, b2 and a3 and returns null,
            // which the client is expected to hand back as DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("clientes", "a1\nb2\na3", 0, out errors, ref ownerData));
            // "" is contained in every record, so all three return, newline-joined, in the order
            // they were stored.
            Assert.Equal("a1\nb2\na3", client.AS_GetRecords("clientes", -1, out count, 0, "", ref param, ref ownerData));
            Assert.Equal(3, count);

            param = new object[] { "a" };
            // Filter "a" matches a1 and a3, and Count 1 keeps only the first of them, so RecsOut
            // is 1.
            Assert.Equal("a1", client.AS_GetRecords("clientes", 1, out count, 0, "", ref param, ref ownerData));
            Assert.Equal(1, count);
            // The test expects param to come back as an empty string after the call, not as the
            // array passed in.
            Assert.Equal("", param);
            // Names are comma-joined over every provider of the shared host, which other tests
            // also fill, so only membership is checked.
            Assert.Contains("clientes", ((string)client.AS_GetProviderNames()).Split(','));
            client.Dispose();
        }

        [Fact]
        public void OtherProviderCallsReachTheRecords()
        {
            KNmItoxe client = LogIn();
            object ownerData = null;
            object deleted = null;
            int errors;

            client.AS_ApplyUpdates("pedidos", "p1\nq2\np3", 0, out errors, ref ownerData);
            // On this server AS_GetParams gives the record count and AS_RowRequest the zero-based
            // row, so row 1 of p1, q2, p3 is q2.
            Assert.Equal(3, client.AS_GetParams("pedidos", ref ownerData));
            Assert.Equal("q2", client.AS_RowRequest("pedidos", 1, 0, ref ownerData));
            // p1 and p3 contain "p", giving 2.
            Assert.Equal(2, client.AS_DataRequest("pedidos", new object[] { "p" }));

            // AS_Execute removes every record containing the command text and returns the number
            // removed through Params: p1 and p3 go, q2 stays.
            client.AS_Execute("pedidos", "p", ref deleted, ref ownerData);
            Assert.Equal(2, deleted);
            Assert.Equal(1, client.AS_GetParams("pedidos", ref ownerData));
            client.Dispose();
        }

        [Fact]
        public void GenericReturnsTheItems()
        {
            KNmItoxe client = LogIn();
            object dataOut;

            // Generic returns the item count and sends the same items back.
            Assert.Equal(2, client.Generic(new object[] { "uno", 2 }, out dataOut));
            Assert.Equal(new object[] { "uno", 2 }, (object[])dataOut);
            client.Dispose();
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersTime()
        {
            KNmItoxe client = LogIn();
            DateTime before = DateTime.Now;

            // The server runs in this process and reads the same clock, so its time must fall
            // between the moments before and after the call, with one second of slack on each
            // side.
            Assert.InRange(client.BuscarFechaServidor(), before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
            client.Dispose();
        }

        [Fact]
        public void ProgramPathsCarryTheCompanySet()
        {
            KNmItoxe client = LogIn();
            object dataOut;

            // The company is held per session, and each program code becomes company/code.exe.
            client.AsignaEmpresa(new object[] { "EMP01" });
            client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "", "ana", out dataOut);
            Assert.Equal(new object[] { "EMP01/NM001.exe", "EMP01/NM002.exe" }, (object[])dataOut);
            client.Dispose();
        }

        [Fact]
        public void ActualizarSalidasAndGenerarRMTReachTheServer()
        {
            KNmItoxe client = LogIn();
            TextWriter console = Console.Out;
            StringWriter written = new StringWriter();

            // The host writes to Console in this same process; the finally block restores the old
            // writer even when a call throws.
            Console.SetOut(written);
            try
            {
                client.ActualizarSalidas("NM001");
                // GenerarRMT prints the items space-joined, giving "RMT 7", and returns their
                // count.
                Assert.Equal(2, client.GenerarRMT(new object[] { "RMT", 7 }));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Salida NM001 ana", written.ToString());
            Assert.Contains("RMT 7", written.ToString());
            client.Dispose();
        }

        [Fact]
        public void EjecutarSQLRunsAndRefusesAnEmptyStatement()
        {
            KNmItoxe client = LogIn();
            object dataOut;
            string error;

            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1", 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", 5 }, (object[])dataOut);
            Assert.Equal("", error);

            // An empty first item is refused with 1 and the error text instead of being echoed.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacía", error);
            client.Dispose();
        }

        [Fact]
        public void ProgresoFollowsAProcessStartedByProcesar()
        {
            KNmItoxe client = LogIn();
            object dataOut;
            string error;

            // procesar increments the counter shared by every session of the host, so the number
            // is read back rather than assumed.
            Assert.Equal(0, client.procesar(new object[] { "nomina" }, out dataOut, out error));
            object number = ((object[])dataOut)[0];

            Assert.Equal(0, client.progreso(new object[] { number }, out dataOut, out error));
            Assert.Equal(new object[] { number, 100 }, (object[])dataOut);

            // 9999 lies above the counter unless that many processes were started on this host, so
            // it is reported unknown.
            Assert.Equal(1, client.progreso(new object[] { 9999 }, out dataOut, out error));
            Assert.Equal("Proceso desconocido", error);
            client.Dispose();
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmItoxe client = LogIn();

            // Disposing a client that never logged in is expected not to throw.
            new KNmItoxe().Dispose();
            client.Dispose();
            // After Dispose a call is expected to fail with a COMException naming
            // ObjectDisposedException rather than open a new connection.
            COMException after = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Contains("System.ObjectDisposedException", after.Message);
        }

        [Fact]
        public void DBNullAndSingleValuesTravelAsArrays()
        {
            KNmItoxe client = LogIn();
            object ownerData = null;
            // DBNull as params is expected to filter nothing, so both records come back.
            object param = DBNull.Value;
            object dataOut;
            int errors;
            int count;

            client.AS_ApplyUpdates("reglas", "x1\ny2", 0, out errors, ref ownerData);
            Assert.Equal("x1\ny2", client.AS_GetRecords("reglas", -1, out count, 0, "", ref param, ref ownerData));
            param = "y";
            Assert.Equal("y2", client.AS_GetRecords("reglas", -1, out count, 0, "", ref param, ref ownerData));
            // DBNull as data is expected to reach the server as "", which every record contains,
            // so both are counted.
            Assert.Equal(2, client.AS_DataRequest("reglas", DBNull.Value));

            // A single DBNull is expected to travel as the one-item array { "" }, hence count 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            client.Dispose();
        }
    }
}
