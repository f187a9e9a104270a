using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmResoxBD;
using KNmResoxWCF;
using Xunit;

namespace KNmResoxBD.Tests
{
    // Every test drives a real KNmResox, as a Delphi client does, against the stand-in app server.
    public class KNmResoxTests
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and idleSeconds 0 sets ReceiveTimeout to 0,
        /// which a Socket treats as no timeout, so these connections never go idle.
        /// </summary>
        static readonly int Puerto = Servidor.Start(0, 0);

        /// <summary>
        /// The result and error of ProgramLogin are ignored, which lets
        /// UnaSesionPerdidaSeReconectaOFalla build a client whose login with an empty code failed.
        /// </summary>
        static KNmResox Conectar(int puerto, string programa)
        {
            KNmResox kactus = new KNmResox();
            kactus.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            kactus.ProgramLogin(new object[] { programa }, out datos, out error);
            return kactus;
        }

        // La respuesta se espera un segundo, y el servidor la demora tres: la llamada vence aun en una maquina cargada.
        static void Vencer(KNmResox kactus, Action llamada)
        {
            // The private field "com" is read by reflection and cast to IContextChannel, so
            // KNmResox is expected to keep its WCF channel there; OperationTimeout bounds every
            // call made on it.
            IContextChannel canal = (IContextChannel)typeof(KNmResox).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            Servicio.Demora = 3000;
            try
            {
                Assert.Throws<COMException>(llamada);
            }
            finally
            {
                // Demora is shared by every Servicio, so leaving it at 3000 would slow each later
                // call that changes data, in this test and in the others.
                Servicio.Demora = 0;
            }
        }

        [Fact]
        public void ProgramLoginConectaYDevuelveElPrograma()
        {
            KNmResox kactus = new KNmResox();
            kactus.Set_Appserver("localhost", Puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "NM001" }, out datos, out error));
            // Servicio's ProgramLogin answers { programa, DateTime.Now }, so the first element is
            // the code that was sent.
            Assert.Equal("NM001", ((object[])datos)[0]);

            // A listener is started on a free port and stopped at once, which leaves a port that
            // nothing listens on.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puertoLibre = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            KNmResox sinServidor = new KNmResox();
            sinServidor.Set_Appserver("localhost", puertoLibre.ToString());
            // Even with no server the expected result is 0, and the failure shows only in error,
            // which names the address; callers must check error, as the example program does.
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "NM001" }, out datos, out error));
            Assert.Contains("net.tcp://localhost:" + puertoLibre, error);
        }

        [Fact]
        public void AppServerAplicaYLeeRegistros()
        {
            Midas.IAppServer appServer = Conectar(Puerto, "NM002");
            int errores, registros;
            object ownerData = null;
            object parametros = DBNull.Value;
            // The stub returns null here, and the test expects DBNull.Value, so KNmResox is
            // expected to turn a null result into DBNull.Value.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("Registros", new object[] { "a", "b", "c" }, 0, out errores, ref ownerData));
            // Count -1 becomes Take(int.MaxValue) in the stub and returns every record; Count 2
            // returns the first two in the order they were applied.
            Assert.Equal(new object[] { "a", "b", "c" }, appServer.AS_GetRecords("Registros", -1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(3, registros);
            Assert.Equal(new object[] { "a", "b" }, appServer.AS_GetRecords("Registros", 2, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(2, registros);

            // The stub stores "d" before it sleeps, so the call times out after the change is
            // made; the next read expects four records on the same KNmResox.
            Vencer((KNmResox)appServer, () => appServer.AS_ApplyUpdates("Registros", new object[] { "d" }, 0, out errores, ref ownerData));
            Assert.Equal(new object[] { "a", "b", "c", "d" }, appServer.AS_GetRecords("Registros", -1, out registros, 0, null, ref parametros, ref ownerData));
        }

        [Fact]
        public void AppServerAtiendeLasDemasLlamadasDelProveedor()
        {
            Midas.IAppServer appServer = Conectar(Puerto, "NM003");
            int errores, registros;
            object ownerData = null;
            // A Delta that is not an array is stored as one record, and the call also creates the
            // provider, so its name appears in the comma-separated list.
            appServer.AS_ApplyUpdates("Proveedor", "x", 0, out errores, ref ownerData);
            Assert.Contains("Proveedor", ((string)appServer.AS_GetProviderNames()).Split(','));

            object parametros = new object[] { "p1", 5 };
            // Params given to AS_GetRecords are stored per provider and are what AS_GetParams
            // returns.
            appServer.AS_GetRecords("Proveedor", -1, out registros, 0, "", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "p1", 5 }, appServer.AS_GetParams("Proveedor", ref ownerData));

            Assert.Equal(new object[] { "d" }, appServer.AS_DataRequest("Proveedor", new object[] { "d" }));
            // The stub echoes Data, so the test expects KNmResox to send DBNull.Value as a
            // one-element array holding an empty string.
            Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("Proveedor", DBNull.Value));
            Assert.Equal("fila", appServer.AS_RowRequest("Proveedor", "fila", 0, ref ownerData));

            appServer.AS_Execute("Proveedor", "UPDATE PROVEEDOR", ref parametros, ref ownerData);
            // The stub sets OwnerData to the command text, and the test expects that ref value to
            // reach the caller.
            Assert.Equal("UPDATE PROVEEDOR", ownerData);
        }

        [Fact]
        public void KNmResoxAtiendeSusLlamadas()
        {
            KNmResox kactus = Conectar(Puerto, "NM004");
            object salida;
            string error;
            Assert.Equal(2, kactus.Generic(new object[] { "a", "b" }, out salida));
            Assert.Equal(new object[] { "a", "b" }, salida);
            // As in AS_DataRequest, DBNull.Value is expected to go out as { "" }, so Generic
            // returns its length, 1.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);

            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // The stub's GenerarRMT returns the length of the array, here 3.
            Assert.Equal(3, kactus.GenerarRMT(new object[] { 1, 2, 3 }));

            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, salida);
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);

            // The company is kept in the Servicio of this connection, so the path call must travel
            // over the same session to get "EMP01\NM001.exe /p".
            kactus.AsignaEmpresa(new object[] { "EMP01" });
            kactus.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "A", "U1", out salida);
            Assert.Equal(new object[] { "EMP01\\NM001.exe /p", "EMP01\\NM002.exe /p" }, salida);

            // EjecutarSQL also sleeps Demora after building its answer, so with the 1-second
            // timeout it is expected to throw.
            Vencer(kactus, () => kactus.EjecutarSQL(new object[] { "UPDATE NOMINA" }, out salida, out error));
        }

        [Fact]
        public void UnaFallaDelServidorEsUnaCOMException()
        {
            KNmResox kactus = Conectar(Puerto, "NM005");
            // The stub throws for an empty code, and the expected message is the server's own
            // text, carried through the fault into the COMException.
            COMException e = Assert.Throws<COMException>(() => kactus.ActualizarSalidas(""));
            Assert.Equal("No se recibio el codigo del programa que sale", e.Message);
        }

        [Fact]
        public void UnaSesionPerdidaSeReconectaOFalla()
        {
            // This server has a 1-second idle limit: a connection that receives nothing for a
            // second fails its read and is aborted with a zero linger, which resets it.
            int puerto = Servidor.Start(0, 1);
            KNmResox simple = Conectar(puerto, "NM006");
            Midas.IAppServer reconecta = Conectar(puerto, "NM006");
            Midas.IAppServer rechazado = Conectar(puerto, "");
            int errores, registros;
            object ownerData = null;
            object parametros = DBNull.Value;
            // "s1" goes into the static provider data, which outlives the connections that are
            // about to be dropped.
            reconecta.AS_ApplyUpdates("Sesion", new object[] { "s1" }, 0, out errores, ref ownerData);
            // 2.5 seconds is more than the 1-second limit, so the server has dropped all three
            // connections by now.
            Thread.Sleep(2500);

            // A direct KNmResox call is expected to fail with the inactivity message rather than
            // reconnect.
            COMException e = Assert.Throws<COMException>(() => simple.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            simple.Dispose();

            // A call through IAppServer is expected to reconnect and still find "s1", since
            // provider data is static.
            Assert.Equal(new object[] { "s1" }, reconecta.AS_GetRecords("Sesion", -1, out registros, 0, null, ref parametros, ref ownerData));

            e = Assert.Throws<COMException>(() => rechazado.AS_GetRecords("Sesion", -1, out registros, 0, null, ref parametros, ref ownerData));
            // The expected message is the one ProgramLogin gives for an empty program code, not
            // the inactivity message, so the reconnect of this client is expected to fail at its
            // login.
            Assert.Equal("No se recibio el codigo del programa", e.Message);
        }
    }
}
