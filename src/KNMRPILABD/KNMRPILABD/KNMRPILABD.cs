/*
 * Exposes a remote WCF service to COM clients, both through the IKNMRPILA contract and the
 * Midas.IAppServer interface, by forwarding every call to the channel held in com. Set_Appserver
 * has to run first, because it stores the server and service names and builds that channel.
 * ProgramLogin keeps its input so that InicializaServer can later rebuild the channel and log in
 * again. Each method turns COM variants such as DBNull or Object into the object[] shapes the
 * service contract expects, and maps service errors to COMException. On a CommunicationException
 * or TimeoutException, some methods reconnect and repeat the call once, while others report the
 * inactivity text in Message.
 */
using System;
using System.ServiceModel;
using KNMRPILABD.ServiceReference;

namespace KNMRPILABD
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("DD343A49-2114-44BF-ACB4-2AC5BDB32459")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("KNMRPILABD.KNMRPILA")]

    public class KNMRPILA : IKNMRPILA, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the COMException raised when a timeout or communication failure is
        /// reported rather than retried; it tells the user that the inactivity time was exceeded
        /// and asks them to log in again.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creates the object through this parameterless constructor; com stays null until
        /// Set_Appserver runs, so a call made before that hits a null channel and surfaces as a
        /// COMException naming NullReferenceException.
        /// </summary>
        public KNMRPILA() { }

        #region Métodos Midas.IAppServer
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // On a communication failure or timeout, the matching handler rebuilds the channel
                // and logs in through InicializaServer, then repeats this exact call once.
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value so the COM caller receives a Null
                // variant instead of an empty reference.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { InicializaServer(); var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); return result == null ? DBNull.Value : result; }
            catch (TimeoutException ex) { InicializaServer(); var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); return result == null ? DBNull.Value : result; }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            CommandText = CommandText == null ? "" : CommandText;
            // A DBNull Params becomes "", which the next line then wraps as { "" }.
            Params = Params is DBNull ? "" : Params;
            // Anything that is not already an object[] is wrapped in a one-element array; for
            // example, the string "A" is sent as { "A" }, while an object[] of three values passes
            // through unchanged.
            object[] _params = Params is object[] && !(Params is DBNull) ? (object[])Params : new object[] { Params };
            // After the call, the caller's Params is set to "", so any values the service writes
            // back into _params do not reach the COM side. The retry handlers do the same.
            try { var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData); Params = ""; return result; }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { InicializaServer(); var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData); Params = ""; return result; }
            catch (TimeoutException ex) { InicializaServer(); var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData); Params = ""; return result; }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _data;
            // DBNull is sent as { "" }; any other value must be an object[]. This cast runs before
            // the try, so a non-array Data reaches the caller as InvalidCastException rather than
            // as COMException.
            if (!(Data is DBNull)) { _data = (object[])Data; } else { _data = new object[] { "" }; }
            // Only a communication failure triggers a reconnect and retry here; a timeout is
            // reported with the inactivity text.
            try { return com.AS_DataRequest(ProviderName, _data); }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { InicializaServer(); return com.AS_DataRequest(ProviderName, _data); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetProviderNames()
        {
            // Same pattern as AS_DataRequest: a reconnect on communication failure, and the
            // inactivity text on timeout.
            try { return com.AS_GetProviderNames(); }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { InicializaServer(); return com.AS_GetProviderNames(); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            // OwnerData is passed by reference, so the service's changes to it reach the COM
            // caller, including on the retried call.
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            // Row goes to the service unchanged, without the DBNull or array conversion that the
            // other methods apply.
            try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            
            // Nothing is retried here: every failure, communication errors included, becomes a
            // COMException. Params and OwnerData go by reference straight to the service, so its
            // updates reach the caller.
            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }
        #endregion

        #region Métodos Kactus

        public Int32 ProgramLogin(System.Object p_data_in, out System.Object p_data_out, out System.String p_txtError)
        {
            try
            {
                // The raw input is saved before the cast, so InicializaServer can repeat this same
                // login after a reconnect.
                g_data_in = p_data_in;
                object[] _pDataIN = (object[])p_data_in;
                object[] _pDataOUT;
                // The service result is returned unchanged. InicializaServer treats a result of 1
                // as a failed login.
                Int32 return_var = com.ProgramLogin(_pDataIN, out _pDataOUT, out p_txtError);
                p_data_out = _pDataOUT;
                return return_var;

            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
        }

        public Int32 Generic(System.Object pDataIN, out System.Object pDataOUT)
        {
            object[] _pDataIN;
            // DBNull input is sent as { "" }. This cast runs before the try, so a non-array input
            // surfaces as InvalidCastException rather than as COMException.
            if (pDataIN is DBNull) { _pDataIN = new object[] { "" }; } else { _pDataIN = (object[])pDataIN; }
            try
            {
                object[] _pDataOUT;
                // This call is never retried: communication failures and timeouts both raise a
                // COMException that carries the inactivity text.
                Int32 return_var = com.Generic(_pDataIN, out _pDataOUT);
                pDataOUT = _pDataOUT;
                return return_var;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public System.DateTime BuscarFechaServidor()
        {
            // Returns the server's date; failures are converted to COMException without
            // reconnecting.
            try { return com.BuscarFechaServidor(); }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void ActualizarSalidas(System.String pStCodProg)
        {
            // Forwards the program code unchanged; nothing is returned.
            try { com.ActualizarSalidas(pStCodProg); }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void BuscarPathProgramaArreglo(System.Object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out System.Object pDataOUT)
        {
            try
            {
                // A non-array pArrPrograma fails inside the try, so it reaches the caller as a
                // COMException with the type name and message.
                object[] _pArrPrograma = (object[])pArrPrograma;
                object[] _pDataOUT;
                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
                pDataOUT = _pDataOUT;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public Int32 GenerarRMT(System.Object pDataIN)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;
                // The service result is returned as is; there is no retry on failure.
                return com.GenerarRMT(_pDataIN);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void AsignaEmpresa(System.Object pDataIN)
        {
            try
            {
                // As in GenerarRMT, the array cast is inside the try, so a wrong shape becomes a
                // COMException.
                object[] _pDataIN = (object[])pDataIN;
                com.AsignaEmpresa(_pDataIN);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public Int32 EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out System.String pStError)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOut;
                // pStError is filled by the service and passed to the caller unchanged.
                Int32 return_var = com.EjecutarSQL(_pDataIN, out _pDataOut, out pStError);
                pDataOUT = _pDataOut;
                return return_var;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (System.ServiceModel.CommunicationException ex) { InicializaServer(); object[] _pDataIN = (object[])pDataIN; object[] _pDataOut; Int32 return_var = com.EjecutarSQL(_pDataIN, out _pDataOut, out pStError); pDataOUT = _pDataOut; return return_var; }
            catch (TimeoutException ex) { InicializaServer(); object[] _pDataIN = (object[])pDataIN; object[] _pDataOut; Int32 return_var = com.EjecutarSQL(_pDataIN, out _pDataOut, out pStError); pDataOUT = _pDataOut; return return_var; }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        #endregion

        #region WCF Metodos
        /// <summary>
        /// Channel to the remote service. It is replaced on every Set_Appserver call, including
        /// each reconnect done by InicializaServer.
        /// </summary>
        private ServiceReference.IKNMRPILAWCF com;
        /// <summary>
        /// g_data_in holds the input of the last ProgramLogin call, for replay; g_data_out and
        /// g_Txterror receive the outputs of that replay.
        /// </summary>
        private object g_data_in, g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and service names saved by Set_Appserver so that InicializaServer can rebuild the
        /// same channel.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// Rebuilds the channel from the saved names, then repeats the last login. A login result
        /// of 1 raises a COMException that carries the service's error text, so the caller's retry
        /// never runs on a channel that has not logged in.
        /// </summary>
        private void InicializaServer() { Set_Appserver(g_servidor, g_servicio); if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) { throw new System.Runtime.InteropServices.COMException(g_Txterror); } }
        /// <summary>
        /// Builds the channel through a ServiceWrapper for the given server and service, and keeps
        /// both names for later reconnects.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio) { g_servidor = servidor; g_servicio = servicio; com = new KactusDiscovery.ServiceWrapper<IKNMRPILAWCF>(servidor, servicio).Channel; }
        private void OnChannelFaulted(object sender, EventArgs e) { }
        /// <summary>
        /// A faulted WCF channel is aborted, since Close on a faulted channel throws; any other
        /// channel is closed normally. Nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose() { if (com != null) { if (((IClientChannel)com).State == CommunicationState.Faulted) { ((IClientChannel)com).Abort(); } else { ((IClientChannel)com).Close(); } } }

        #endregion
    }
}
