// Does what a Delphi client of KNmResoxBD does: connect, log a program in, apply and read records
// through Midas.IAppServer, read the server's date. Usage: KNmResoxExample <host> <port>
using System;
using KNmResoxBD;

namespace KNmResoxExample
{
    /// <summary>
    /// Runs against a server given on the command line, so args[0] and args[1] must both be
    /// present.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmResox kactus = new KNmResox();
            kactus.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            // KNmResox keeps this login array and sends it again on every reconnect, so it must
            // stay an object[].
            int login = kactus.ProgramLogin(new object[] { "NMEJEMPLO" }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            // Test the error text, not the result: a lost link or a timeout also returns 0, with
            // the message in error.
            if (!string.IsNullOrEmpty(error))
                return 1;

            Midas.IAppServer appServer = kactus;
            int errores, registros;
            object ownerData = null;
            object parametros = DBNull.Value;
            appServer.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, 0, out errores, ref ownerData);
            object[] leidos = (object[])appServer.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + registros + " registros: " + string.Join(", ", leidos));

            Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
            kactus.Dispose();
            return 0;
        }
    }
}
