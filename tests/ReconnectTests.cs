/*
 * Checks KNmItoxe clients whose host is closed and replaced by a new AppServerHost on the same
 * port. Each test uses its own port so it does not touch the shared fixture on 18601. The new host
 * starts with no providers, no processes and no sessions, so every earlier login is gone.
 */
using System.Runtime.InteropServices;
using AppServer;
using Xunit;

namespace KNmItoxeBD.Tests
{
    /// <summary>
    /// Calls made after the application server was restarted under the client.
    /// </summary>
    public class ReconnectTests
    {
        [Fact]
        public void CallsReconnectAndLogInAgain()
        {
            // Three clients are logged in so that each meets the restart on its own first call.
            AppServerHost host = AppServerHost.Start(18602, "ana", "secreto");
            KNmItoxe reader = KNmItoxeTests.LogIn(18602, "ana", "secreto");
            KNmItoxe sql = KNmItoxeTests.LogIn(18602, "ana", "secreto");
            KNmItoxe writer = KNmItoxeTests.LogIn(18602, "ana", "secreto");
            object ownerData = null;
            object param = "";
            object dataOut;
            string error;
            int errors;
            int count;

            host.Close();
            host = AppServerHost.Start(18602, "ana", "secreto");
            // A fresh client seeds provider reconexion, since the new host's provider table starts
            // empty.
            KNmItoxeTests.LogIn(18602, "ana", "secreto").AS_ApplyUpdates("reconexion", "r1", 0, out errors, ref ownerData);

            // A timed-out update or statement may have run on the server, so it is not sent again.
            Assert.Throws<COMException>(() => writer.AS_ApplyUpdates("reconexion", "w1", 0, out errors, ref ownerData));
            Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));

            // A read is expected to reconnect, log in again with the first login's user and
            // password, and return the seeded record.
            Assert.Equal("r1", reader.AS_GetRecords("reconexion", -1, out count, 0, "", ref param, ref ownerData));
            // The same sql client that was refused above now succeeds, so the refused call is
            // expected to leave it ready to reconnect and log in.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            host.Close();
        }

        [Fact]
        public void ARefusedLoginAfterARestartIsRaised()
        {
            AppServerHost host = AppServerHost.Start(18603, "ana", "secreto");
            KNmItoxe client = KNmItoxeTests.LogIn(18603, "ana", "secreto");
            object ownerData = null;
            object param = "";
            int count;

            host.Close();
            // The new host accepts another user, so the client's repeated login is refused.
            host = AppServerHost.Start(18603, "luis", "otra");

            COMException refused = Assert.Throws<COMException>(() => client.AS_GetRecords("reconexion", -1, out count, 0, "", ref param, ref ownerData));
            // The login error is expected as the message, not the server's session error.
            Assert.Equal("Usuario o clave no válidos", refused.Message);
            host.Close();
        }
    }
}
