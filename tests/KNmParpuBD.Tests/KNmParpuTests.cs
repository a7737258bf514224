/*
 * Each test gets a new instance, so a fresh AppServerHost with its own empty tables and a KNmParpu
 * pointed at it. Tests log in as ana, call a KNmParpu operation and compare the result with what
 * BridgeService computes from the same input. Restart swaps in a new host on the same port, which
 * ends the client's connection and session; the lost-session tests use it to check which calls log
 * in again by themselves and which raise an error.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AppServer;
using Xunit;

namespace KNmParpuBD.Tests
{
    /// <summary>
    /// Each test drives a real KNmParpu (Set_Appserver, ServiceWrapper, net.tcp) against the application server
    /// stand-in, started in-process on a free port.
    /// </summary>
    public class KNmParpuTests : IDisposable
    {
        /// <summary>
        /// The lost-session tests restart with this same dictionary, so a renewed login with ana
        /// and secreto still succeeds.
        /// </summary>
        static readonly Dictionary<string, string> Users = new Dictionary<string, string> { ["ana"] = "secreto" };

        /// <summary>
        /// Not readonly because Restart replaces the host.
        /// </summary>
        AppServerHost host = new AppServerHost(Users);
        /// <summary>
        /// Kept so that Restart can listen on the port the client already points at.
        /// </summary>
        readonly int port;
        readonly KNmParpu parpu = new KNmParpu();

        public KNmParpuTests()
        {
            // Port 0 lets the system pick a free port, so each instance listens on its own.
            port = host.Start(0);
            parpu.Set_Appserver("net.tcp://localhost:" + port, "KNmParpu");
        }

        public void Dispose()
        {
            // Stopping the host ends its accept loop and closes the connections still open.
            host.Stop();
        }

        int Login(string password, out object dataOut, out string error)
        {
            return parpu.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        void Login()
        {
            // Every operation except ProgramLogin and BuscarFechaServidor is refused with "Sesión
            // no iniciada" until a login succeeds on the connection.
            Assert.Equal(0, Login("secreto", out _, out _));
        }

        /// <summary>Stops the stand-in and starts a new one on the same port, which loses the session.</summary>
        void Restart(Dictionary<string, string> users)
        {
            host.Stop();
            host = new AppServerHost(users);
            host.Start(port);
        }

        [Fact]
        public void ProgramLogin_AcceptsTheRightPasswordOnly()
        {
            Assert.Equal(0, Login("secreto", out object dataOut, out string error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);

            // A wrong password gives result 1, an empty data array and the server's error text.
            Assert.Equal(1, Login("mala", out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServersDate()
        {
            // The date comes from DateTime.Now in the same process, so a one-minute margin either
            // side is enough.
            Assert.InRange(parpu.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_SendsTheDataAfterAsignaEmpresa()
        {
            Login();
            parpu.AsignaEmpresa(new object[] { "E01" });

            // The server returns the input length (2) and puts the company set by AsignaEmpresa
            // first: {"E01", "a", 7}.
            Assert.Equal(2, parpu.Generic(new object[] { "a", 7 }, out object dataOut));
            Assert.Equal(new object[] { "E01", "a", 7 }, dataOut);
            // DBNull.Value reaches the server as the one-element array {""}, so the length is 1
            // and the data is {"E01", ""}.
            Assert.Equal(1, parpu.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "E01", "" }, dataOut);
        }

        [Fact]
        public void AS_ApplyUpdates_RowsAreReadBackByAS_GetRecords()
        {
            Login();
            object owner = null;
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // The server returns null, which the client hands back as DBNull.Value.
            Assert.Equal(DBNull.Value, parpu.AS_ApplyUpdates("clientes", delta, 0, out int errors, ref owner));
            Assert.Equal(0, errors);

            object param = 5;
            // Count -1 returns every row; the param sent as 5 comes back as "".
            Assert.Equal(delta, parpu.AS_GetRecords("clientes", -1, out int recs, 0, null, ref param, ref owner));
            Assert.Equal(2, recs);
            Assert.Equal("", param);
            // Count 1 keeps only the first row.
            Assert.Equal(new object[] { new object[] { 1, "uno" } },
                parpu.AS_GetRecords("clientes", 1, out recs, 0, "", ref param, ref owner));
            Assert.Equal(1, recs);
        }

        [Fact]
        public void AS_Calls_ReachTheProvider()
        {
            Login();
            object owner = null;
            parpu.AS_ApplyUpdates("clientes", new object[] { "fila" }, 0, out _, ref owner);

            // Only "clientes" exists because the tables belong to this test's host.
            Assert.Equal("clientes", parpu.AS_GetProviderNames());
            // The server gives the row count of the table, here the single row "fila".
            Assert.Equal(1, parpu.AS_GetParams("clientes", ref owner));
            Assert.Equal("fila", parpu.AS_RowRequest("clientes", "fila", 0, ref owner));
            Assert.Equal(new object[] { "a", 1 }, parpu.AS_DataRequest("clientes", new object[] { "a", 1 }));
            // As with Generic, DBNull.Value arrives as {""}.
            Assert.Equal(new object[] { "" }, parpu.AS_DataRequest("clientes", DBNull.Value));
            object param = null;
            parpu.AS_Execute("clientes", "DELETE", ref param, ref owner);
            // The server puts CommandText into OwnerData, which comes back through the ref
            // argument.
            Assert.Equal("DELETE", owner);
        }

        [Fact]
        public void ProgramCalls_ReturnWhatTheServerComputed()
        {
            Login();
            parpu.ActualizarSalidas("P01");
            parpu.BuscarPathProgramaArreglo(new object[] { "nomina", "reportes" }, "-e", "A", "ana", out object paths);
            // The server appends a space and the parameters to each program name.
            Assert.Equal(new object[] { "nomina -e", "reportes -e" }, paths);
            Assert.Equal(3, parpu.GenerarRMT(new object[] { 1, 2, 3 }));
            Assert.Equal(0, parpu.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Faults_BecomeCOMExceptionsWithTheirText()
        {
            // A server fault reaches the caller as a COMException whose message is the fault's
            // reason text.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => parpu.Generic(new object[0], out _)).Message);

            Login();
            object param = DBNull.Value, owner = null;
            // AS_GetRecords faults for a provider that no AS_ApplyUpdates has created.
            Assert.Equal("Proveedor desconocido: nadie",
                Assert.Throws<COMException>(() => parpu.AS_GetRecords("nadie", -1, out _, 0, null, ref param, ref owner)).Message);
        }

        [Fact]
        public void LostSession_IsLoggedInAgainOnlyByTheCallsThatRetry()
        {
            Login();
            Restart(Users);
            // After the restart the new host has no session, yet this call succeeds, so it logged
            // in again; it returns "" because the new host has no tables.
            Assert.Equal("", parpu.AS_GetProviderNames());
            Restart(Users);
            Assert.Equal(0, parpu.EjecutarSQL(new object[] { "x" }, out object dataOut, out _));
            Assert.Equal(new object[] { "x" }, dataOut);

            Restart(Users);
            // Generic does not log in again, so the lost session surfaces as an error.
            Assert.Throws<COMException>(() => parpu.Generic(new object[] { "x" }, out _));
            // The client is pointed at the server again and logged in before AS_Execute is checked
            // on a lost session.
            parpu.Set_Appserver("net.tcp://localhost:" + port, "KNmParpu");
            Login();
            Restart(Users);
            object param = null, owner = null;
            Assert.Throws<COMException>(() => parpu.AS_Execute("clientes", "x", ref param, ref owner));
        }

        [Fact]
        public void LostSession_RefusedLoginRaisesItsError()
        {
            Login();
            // The new host knows no users, so the renewed login is refused.
            Restart(new Dictionary<string, string>());
            // The refused login's error text becomes the exception message.
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => parpu.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();
            parpu.Dispose();
            // After Dispose even BuscarFechaServidor, which needs no login, fails.
            Assert.Throws<COMException>(() => parpu.BuscarFechaServidor());
        }
    }
}
