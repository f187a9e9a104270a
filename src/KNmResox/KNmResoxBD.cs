/*
 * Exposes the IKNmResox operations and the AS_ provider calls to COM by forwarding each to a WCF
 * channel for IKNmResoxWCF, turning loose object arguments into the object[] the service contract
 * expects. Set_Appserver must run first: it creates the channel in com and keeps host and port.
 * ProgramLogin keeps its input in g_data_in, so InicializaServer can rebuild the channel and log
 * in again. That happens when a CommunicationException hits EjecutarSQL or any AS_ method but
 * AS_Execute, and the call is then repeated once. Errors reach COM callers as COMException, and
 * Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmResoxBD.ServiceReference;

namespace KNmResoxBD
{
    /// <summary>
    /// The fixed GUID and ProgId identify the class to COM. AutoDual builds a dual interface from
    /// the public members, so changing their order or signatures changes what early-bound COM
    /// clients see.
    /// </summary>
    [ComVisible(true)]
    [Guid("87C4277C-E6A8-45A8-949F-2D6923194FF4"), ProgId("KNmResoxBD.KNmResox"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmResox : IKNmResox, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel created by Set_Appserver and null until then. Every service call sits inside a
        /// try, so using any method but Dispose first surfaces as a COMException wrapping a
        /// NullReferenceException.
        /// </summary>
        private IKNmResoxWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can repeat the same login
        /// on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output and error text of the login that InicializaServer replays; g_Txterror becomes the
        /// exception text when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Address last given to Set_Appserver, reused to build the replacement channel on
        /// reconnect.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// User-facing inactivity text appended to the exception type name for timeouts and, in
        /// several methods, communication failures. Up to Generic it is joined with no separator,
        /// for example "System.TimeoutException" followed directly by this text; from
        /// BuscarFechaServidor onward two spaces separate them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmResox()
        { }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and replays the stored login. A
        /// result of 1 becomes a COMException carrying the login's error text. Any other result
        /// lets the caller retry, including the 0 that ProgramLogin returns on communication or
        /// timeout failures. Set_Appserver and ProgramLogin must have run earlier, or the replay
        /// uses null values.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)//Si se conoce el codigo del programa,la hora de la BD,y demas informacion 
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the address for later reconnects and replaces com with a new channel; it must
        /// precede every service call.
        /// </summary>
        public void Set_Appserver(String host, string port)
        {
            g_host = host;
            g_port = port;

            com = new ServiceWrapper<IKNmResoxWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller gets a DBNull rather than
        /// null. On a CommunicationException the channel and login are rebuilt and the call is sent
        /// once more. That second call is outside the try, so its exceptions reach the caller
        /// unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;

            try
            {
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (System.TimeoutException e)
            {
                // Timeouts are not retried here; the type name is joined straight to Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises COM arguments before calling: a null CommandText becomes an empty string, and
        /// Params is always sent as an object[]. Unlike the other AS_ methods, both communication
        /// failures and timeouts reconnect and retry once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null)
                CommandText = "";
            // DBNull becomes "" and, not being an array, is wrapped below, so the service receives
            // { "" }.
            if (Params is DBNull)
                Params = "";


            object[] o;

            // An array passes through as is; any other value, null included, becomes a one-element
            // array, e.g. 5 becomes { 5 } and null becomes { null }.
            if (Params is object[] && !(Params is DBNull))
                o = (object[])Params;
            else
            {
                o = new object[1];
                o[0] = Params;
            }

            object result;


            try
            {
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                // The caller's Params is reset to an empty string, so values the service writes
                // back into o are not returned to COM.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                this.InicializaServer();
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// DBNull Data is sent as { "" }. Any other value is cast to object[] before the try, so a
        /// non-array argument raises InvalidCastException directly rather than a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] o;

            if (!(Data is DBNull))
                o = (object[])Data;
            else
            {
                o = new object[1];
                o[0] = "";
            }


            try
            {
                return this.com.AS_DataRequest(ProviderName, o);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // The repeated call is not guarded by the try, so a second failure is not
                // converted to COMException.
                return com.AS_DataRequest(ProviderName, o);

            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards with no arguments; a CommunicationException triggers one reconnect and retry,
        /// as in the other AS_ methods.
        /// </summary>
        public object AS_GetProviderNames()
        {

            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData goes by reference, so the value the service returns flows back to the COM
        /// caller; communication failures reconnect and retry once.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded unchanged as object, with the same single reconnect and retry on
        /// communication failure.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The one AS_ method without reconnect: a communication failure becomes a COMException
        /// with only the original message. Params and OwnerData carry back whatever the service
        /// returned.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Passes the service's result code through unchanged. Communication failures and timeouts
        /// do not throw; they return 0, set p_data_out to the boxed integer 0 and put the exception
        /// message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                g_data_in = p_data_in; //Set Reconexión
                object[] o = (object[])p_data_in;
                object[] _DataOUT;
                int result = com.ProgramLogin(o, out _DataOUT, out p_txtError);

                p_data_out = _DataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Returning 0 rather than 1 keeps InicializaServer, which only reacts to 1, from
                // throwing during a reconnect.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as { "" }. Other values are cast to object[] outside the try, so a
        /// wrong type surfaces as InvalidCastException. No reconnect is tried; communication
        /// failures and timeouts both report the type name followed by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] o;

            if (pDataIN is DBNull)
            {
                o = new object[1];
                o[0] = "";
            }
            else
                o = (object[])pDataIN;


            try
            {
                object[] _DataOUT;
                int result = com.Generic(o, out _DataOUT);
                pDataOUT = _DataOUT;

                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. Failures are reported as the exception type name,
        /// two spaces, and either Message or the exception's own text, with no retry.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the program code straight through; errors are wrapped as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast sits inside the try, so a wrong type becomes
        /// a COMException naming InvalidCastException. The service's result array is handed back
        /// through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                object[] Programa = (object[])pArrPrograma;
                object[] _DataOUT;
                com.BuscarPathProgramaArreglo(Programa, pStParams, pStTipUsua, pStCodUsua, out _DataOUT);
                pDataOUT = _DataOUT;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Casts the input to object[] and returns the service's integer result unchanged, with no
        /// reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {

            try
            {
                object[] o = (object[])pDataIN;
                return com.GenerarRMT(o);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same cast-and-forward pattern as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                object[] o = (object[])pDataIN;
                com.AsignaEmpresa(o);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pStError comes from the service. On a CommunicationException the channel and login are
        /// rebuilt, and the same input is cast and sent once more outside the try. Timeouts are
        /// reported without retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                object[] o = (object[])pDataIN;
                object[] _DataOUT;
                int result = com.EjecutarSQL(o, out _DataOUT, out pStError);
                pDataOUT = _DataOUT;

                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] o = (object[])pDataIN;
                object[] _DataOUT;

                int result = com.EjecutarSQL(o, out _DataOUT, out pStError);
                pDataOUT = _DataOUT;

                return result;
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A faulted channel is aborted because closing a faulted WCF channel throws; otherwise
        /// Close ends the session. Nothing happens if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }


}
