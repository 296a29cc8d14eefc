/*
 * Runs the KPnPenti library against a KPnPentiWCF host in the same process. Each test calls one
 * library or Midas.IAppServer member and compares the result with what the server sends back.
 * Because xUnit creates a new instance for every test, the constructor and Dispose open and abort
 * a separate host around each one. Console output is captured, so calls that return nothing are
 * checked by the line the server prints. Restarting the host on the same port tests how the
 * library reconnects after losing its session.
 */
namespace KPnPentiBD.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KPnPentiServer;
    using Xunit;

    // Each test hosts the stand-in server on a free localhost port and logs in as "ana"; the
    // server's echo starts with the session's user and company.
    public class KPnPentiTests : IDisposable
    {
        private const string Servicio = "KPnPentiWCF";
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Takes everything written with Console.WriteLine, including the server's line per call,
        /// because the host and the tests share the process.
        /// </summary>
        private readonly StringWriter llamadas = new StringWriter();
        private readonly int puerto;
        private ServiceHost host;
        private readonly KPnPenti kpnpenti = new KPnPenti();
        /// <summary>
        /// The same object as kpnpenti, typed as the interface so the AS_ members are called the
        /// way the MIDAS client program calls them.
        /// </summary>
        private readonly Midas.IAppServer appServer;

        public KPnPentiTests()
        {
            Console.SetOut(llamadas);
            // Port 0 lets the operating system pick a free port. The listener is stopped right
            // away so the host can bind to that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // Only "Empleados" and "Cargos" are known providers, so RecibeAS refuses any other
            // name with a FaultException.
            host = KPnPentiWCF.Abrir(puerto, Servicio, "Empleados", "Cargos");
            appServer = kpnpenti;
            Login(kpnpenti, "ana");
        }

        public void Dispose()
        {
            // Abort brings the host down without waiting for the open session to close.
            host.Abort();
        }

        /// <summary>
        /// Returns the library's result code, so tests can check a refused login as well as an
        /// accepted one.
        /// </summary>
        private int Login(KPnPenti cliente, string usuario, out object datos, out string error)
        {
            cliente.Set_Appserver("localhost:" + puerto, Servicio);
            return cliente.ProgramLogin(new object[] { usuario, "secreto" }, out datos, out error);
        }

        private void Login(KPnPenti cliente, string usuario)
        {
            object datos;
            string error;
            Assert.Equal(0, Login(cliente, usuario, out datos, out error));
            // On success the server's ProgramLogin returns only the user name, in a one-element
            // array.
            Assert.Equal(new object[] { usuario }, datos);
        }

        private void ReiniciarServidor()
        {
            // Aborting loses the per-session user and company, so the library's next call reaches
            // a new session that has not logged in.
            host.Abort();
            host = KPnPentiWCF.Abrir(puerto, Servicio, "Empleados", "Cargos");
        }

        [Fact]
        public void ProgramLogin_RefusedLoginReturnsOneWithTheServersError()
        {
            object datos;
            string error;
            // An empty user name makes the server return 1 and fill pStError.
            Assert.Equal(1, Login(new KPnPenti(), "", out datos, out error));
            Assert.Equal("ProgramLogin: usuario no informado", error);
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAndResetsThem()
        {
            int recsOut;
            object parametros = new object[] { 7, "x" }, ownerData = "o";
            object registros = appServer.AS_GetRecords("Empleados", -1, out recsOut, 3, "select", ref parametros, ref ownerData);
            // The echo holds user, company (null until AsignaEmpresa), provider, Count, Options,
            // CommandText, Params and OwnerData, which is 8 elements.
            Assert.Equal(new object[] { "ana", null, "Empleados", -1, 3, "select", new object[] { 7, "x" }, "o" }, registros);
            // The server sets RecsOut to Params.Length, which is 2 for { 7, "x" }.
            Assert.Equal(2, recsOut);
            // The test expects the library to hand Params back as "" after the call.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void DBNullAndSingleValuesAreSentAsOneElementArrays()
        {
            int recsOut;
            object ownerData = null;
            foreach (object enviado in new object[] { DBNull.Value, 5 })
            {
                object parametros = enviado;
                object[] registros = (object[])appServer.AS_GetRecords("Empleados", 0, out recsOut, 0, null, ref parametros, ref ownerData);
                // Index 6 of the echo is Params. DBNull arrives as { "" } and 5 as { 5 }, while
                // the null CommandText at index 5 arrives as "".
                Assert.Equal(new object[] { enviado is DBNull ? "" : enviado }, registros[6]);
                Assert.Equal("", registros[5]);
                Assert.Equal("", parametros);
            }
            Assert.Equal(new object[] { "ana", null, "Cargos", new object[] { "" } }, appServer.AS_DataRequest("Cargos", DBNull.Value));
            object datosOUT;
            // The server's Generic returns pDataIN.Length, which is 1 for the one-element array
            // DBNull becomes.
            Assert.Equal(1, kpnpenti.Generic(DBNull.Value, out datosOUT));
            Assert.Equal(new object[] { "ana", null, "" }, datosOUT);
        }

        [Fact]
        public void AS_ApplyUpdates_NullResultReachesTheCallerAsDBNull()
        {
            int errorCount;
            object ownerData = null;
            object delta = new object[] { "fila", 1 };
            // The server returns null, and the caller receives DBNull.Value. The server copies
            // Delta into OwnerData.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Empleados", delta, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal(delta, ownerData);
        }

        [Fact]
        public void AS_DataRequest_SendsTheData()
        {
            Assert.Equal(new object[] { "ana", null, "Cargos", new object[] { 1, "b" } }, appServer.AS_DataRequest("Cargos", new object[] { 1, "b" }));
        }

        [Fact]
        public void AS_GetProviderNames_ReturnsTheServersProviders()
        {
            Assert.Equal(new object[] { "Empleados", "Cargos" }, appServer.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_SendsOwnerData()
        {
            object ownerData = new object[] { "o", 2 };
            Assert.Equal(new object[] { "ana", null, "Cargos", new object[] { "o", 2 } }, appServer.AS_GetParams("Cargos", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_SendsTheRow()
        {
            object ownerData = "o";
            Assert.Equal(new object[] { "ana", null, "Cargos", new object[] { 4, "r" }, 2, "o" }, appServer.AS_RowRequest("Cargos", new object[] { 4, "r" }, 2, ref ownerData));
        }

        [Fact]
        public void AS_Execute_SendsCommandAndParams()
        {
            object parametros = new object[] { 1, "p" }, ownerData = "o";
            appServer.AS_Execute("Empleados", "update", ref parametros, ref ownerData);
            // Unlike AS_GetRecords, Params comes back unchanged here.
            Assert.Equal(new object[] { 1, "p" }, parametros);
            Assert.Equal(new object[] { "ana", null, "Empleados", "update", new object[] { 1, "p" }, "o" }, ownerData);
        }

        [Fact]
        public void Generic_SendsTheData()
        {
            object datosOUT;
            Assert.Equal(2, kpnpenti.Generic(new object[] { "g", 3 }, out datosOUT));
            Assert.Equal(new object[] { "ana", null, "g", 3 }, datosOUT);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            // The server runs in the same process and returns its DateTime.Now, so one minute
            // either way is ample.
            Assert.InRange(kpnpenti.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            kpnpenti.ActualizarSalidas("PRG01");
            // ActualizarSalidas returns nothing, so the only evidence is the server's printed call
            // captured in llamadas.
            Assert.Contains("ActualizarSalidas(PRG01)", llamadas.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_SendsEveryValue()
        {
            object datosOUT;
            kpnpenti.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "params", "A", "u1", out datosOUT);
            Assert.Equal(new object[] { "ana", null, new object[] { "P1", "P2" }, "params", "A", "u1" }, datosOUT);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersCount()
        {
            // The server's GenerarRMT returns the array length, which is 3 here.
            Assert.Equal(3, kpnpenti.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_KeepsTheCompanyForTheSession()
        {
            kpnpenti.AsignaEmpresa(new object[] { "E01", 1 });
            object datosOUT;
            kpnpenti.Generic(new object[] { "g" }, out datosOUT);
            // After AsignaEmpresa the session's company fills index 1 of every later echo.
            Assert.Equal(new object[] { "ana", new object[] { "E01", 1 }, "g" }, datosOUT);
        }

        [Fact]
        public void EjecutarSQL_SendsTheData()
        {
            object datosOUT;
            string error;
            Assert.Equal(0, kpnpenti.EjecutarSQL(new object[] { "select 1", 2 }, out datosOUT, out error));
            Assert.Equal(new object[] { "ana", null, "select 1", 2 }, datosOUT);
            Assert.Equal("", error);
        }

        [Fact]
        public void AfterTheServerRestartsTheRetryingCallsReconnectAndLogInAgain()
        {
            int contador;
            object parametros = new object[] { 1 }, ownerData = null;
            ReiniciarServidor();
            // The user still leads the echo after the restart, which shows the library logged in
            // again before retrying.
            Assert.Equal("ana", ((object[])appServer.AS_GetRecords("Empleados", 0, out contador, 0, "", ref parametros, ref ownerData))[0]);

            ReiniciarServidor();
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Empleados", new object[] { 1 }, 0, out contador, ref ownerData));

            ReiniciarServidor();
            object datosOUT;
            string error;
            kpnpenti.EjecutarSQL(new object[] { "select 1" }, out datosOUT, out error);
            Assert.Equal(new object[] { "ana", null, "select 1" }, datosOUT);

            ReiniciarServidor();
            // AS_GetProviderNames does not recover after a restart.
            COMException ex = Assert.Throws<COMException>(() => appServer.AS_GetProviderNames());
            // The message is the exception type's name followed immediately by the Inactividad
            // text, with no separator.
            Assert.Equal("System.TimeoutException" + Inactividad, ex.Message);
        }

        [Fact]
        public void ErrorsReachTheCallerAsCOMException()
        {
            // The server's FaultException message reaches the caller unchanged as the COMException
            // message.
            Assert.Equal("AS_GetParams: proveedor desconocido Otro", Assert.Throws<COMException>(() => { object o = null; appServer.AS_GetParams("Otro", ref o); }).Message);

            KPnPenti sinLogin = new KPnPenti();
            // Before Set_Appserver there is no channel, and the message starts with the
            // NullReferenceException type name.
            Assert.StartsWith("System.NullReferenceException", Assert.Throws<COMException>(() => sinLogin.GenerarRMT(new object[0])).Message);
            sinLogin.Set_Appserver("localhost:" + puerto, Servicio);
            // Once connected but not logged in, the caller gets the server's refusal from Recibe.
            Assert.Equal("GenerarRMT: la sesión no ha iniciado ProgramLogin", Assert.Throws<COMException>(() => sinLogin.GenerarRMT(new object[0])).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            kpnpenti.Dispose();
            // After Dispose the channel is closed, so any further call fails with a COMException.
            Assert.Throws<COMException>(() => kpnpenti.BuscarFechaServidor());
        }
    }
}
