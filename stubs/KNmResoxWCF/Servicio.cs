// Stand-in for the service of the Kactus app server behind IKNmResoxWCF: plain, in memory, and
// computed from what it receives. Provider data is shared by all connections, so that it outlives
// a reconnect; the company belongs to the connection, the WCF session. Demora (ms) holds back the
// answer of the calls that change data, after they are done, as a slow server does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KNmResoxBD.ServiceReference;

namespace KNmResoxWCF
{
    public class Servicio : IKNmResoxWCF
    {
        static Dictionary<string, List<object>> registros = new Dictionary<string, List<object>>();
        static Dictionary<string, object> parametros = new Dictionary<string, object>();
        public static int Demora;
        object empresa;
        List<string> salidas = new List<string>();

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (registros)
            {
                if (!registros.ContainsKey(ProviderName))
                    registros[ProviderName] = new List<object>();
                registros[ProviderName].AddRange(Delta as object[] ?? new object[] { Delta });
            }
            Thread.Sleep(Demora);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (registros)
            {
                if (!registros.ContainsKey(ProviderName))
                    throw new Exception("Proveedor desconocido: " + ProviderName);
                parametros[ProviderName] = Params;
                object[] datos = registros[ProviderName].Take(Count < 0 ? int.MaxValue : Count).ToArray();
                RecsOut = datos.Length;
                return datos;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (registros)
                return string.Join(",", registros.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (registros)
                return parametros.GetValueOrDefault(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (registros)
                parametros[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string programa = Primero(pDataIN);
            pDataOUT = null;
            pStError = "";
            if (programa == "")
            {
                pStError = "No se recibio el codigo del programa";
                return 1;
            }
            pDataOUT = new object[] { programa, DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
                throw new Exception("No se recibio el codigo del programa que sale");
            salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => (object)(empresa + "\\" + codigo + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = Primero(pDataIN);
            pDataOUT = null;
            pStError = "";
            if (sql == "")
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { sql };
            Thread.Sleep(Demora);
            return 0;
        }

        static string Primero(object[] datos)
        {
            return datos == null || datos.Length == 0 ? "" : Convert.ToString(datos[0]);
        }
    }
}
