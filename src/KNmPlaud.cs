/*
 * Exposes a session-based WCF service to COM clients. KNmPlaud implements a COM interface and
 * Midas.IAppServer by forwarding each call to a channel of IKNmPlaudWCF. Before forwarding, it
 * converts COM variants such as DBNull and single values into the object arrays the contract
 * expects. Callers must call Set_Appserver to build the channel and then ProgramLogin before other
 * calls. Both inputs are kept in fields so InicializaServer can rebuild the channel and replay the
 * login. Some methods retry once after a connection failure, while the rest turn every failure
 * into a COMException whose text the COM client can read.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmPlaudBD.ServiceReference;

namespace KNmPlaudBD
{
    /// <summary>
    /// COM interface for the login and business methods; the AS_ data methods reach COM clients
    /// through Midas.IAppServer and the AutoDual class interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("C17A6CAD-092E-40AA-94F2-6D6C5C4CC314")]
    public interface IKNmPlaud
    {
        // methods
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// The ProgId and AutoDual class interface let COM clients create the object by name and call
    /// every public member, including the IAppServer methods.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("724DA336-B132-4181-89CE-101851BF44AF")]
    [ProgId("KNmPlaudBD.KNmPlaud")]
    public class KNmPlaud : IKNmPlaud, Midas.IAppServer, IDisposable
    {
        #region local declarations...

        /// <summary>
        /// Channel to the service; null until Set_Appserver runs, so any forwarding call made
        /// earlier fails with a NullReferenceException that the catch-all turns into a
        /// COMException.
        /// </summary>
        private IKNmPlaudWCF com;

        /// <summary>
        /// Last login input, saved by ProgramLogin so InicializaServer can sign in again on a new
        /// channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login; only g_Txterror is read, as the
        /// message of the exception thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint settings from the last Set_Appserver call, reused by InicializaServer to
        /// rebuild the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Fixed message telling the user the session expired from inactivity; it is appended to
        /// the exception type name when a communication or timeout failure is reported instead of
        /// retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion

        public KNmPlaud()
        {
        }

        /// <summary>
        /// Rebuilds the channel and replays the saved login. The contract uses
        /// SessionMode.Required, and a new WCF channel opens a new session that has to be signed in
        /// again before data calls. Set_Appserver and ProgramLogin must have run before, or the
        /// saved fields are still null.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a return of 1 counts as failure; ProgramLogin returns 0 when it hits a
            // communication or timeout error itself, so that case does not throw here and the
            // retried call still runs.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Members

        /// <summary>
        /// Must be the first call on a new instance, since every forwarding method uses the channel
        /// it creates.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call aborts the previous channel, which may be faulted, and builds a new one. The
            // two values are kept so the channel can be rebuilt with the same endpoint settings
            // when a connection is lost.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmPlaudWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Retries once after a communication or timeout failure, once InicializaServer has rebuilt
        /// the channel and signed in. The second attempt runs inside the catch block, so an
        /// exception from it leaves this method without being converted to a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a
                // VT_NULL variant rather than an empty one.
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its catch has to come
                // first; a fault is an error reported by the service and is passed on as text with
                // no retry.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (Exception ex)
            {
                // Other errors keep their type name in the text, joined to the message with no
                // separator here, while the methods from BuscarFechaServidor on put two spaces
                // between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Normalizes COM variants before the call: a null CommandText becomes an empty string and
        /// Params always reaches the service as an object[]. Example: Params = 5 is sent as { 5 },
        /// DBNull first becomes "" and is sent as { "" }, and an array is sent as it is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] parameters;
            if (Params is object[])
                parameters = (object[])Params;
            else
                parameters = new object[] { Params };
            object result;

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // The caller's Params is reset to an empty string whatever the service wrote back
                // into parameters, so values returned there do not reach the COM client.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry as AS_ApplyUpdates, reusing the already normalized parameters
                // array.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Only DBNull is replaced, by { "" }; any other value is cast to object[] before the try
        /// block, so a non-array value fails with an InvalidCastException that is not converted to
        /// a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aData;
            if (!(Data is DBNull))
                aData = (object[])Data;
            else
                aData = new object[] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried but
                // reported with the inactivity message; only a communication failure triggers a
                // rebuild and one retry.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest: one retry after a communication failure, the
        /// inactivity message on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest; OwnerData is passed by reference on both
        /// attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest; Row is forwarded as it is, with no conversion to
        /// an array.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retries: communication failures are passed on with their own message and timeouts
        /// with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region IKactus Members

        /// <summary>
        /// Saves the raw input before casting it, so InicializaServer replays exactly what the
        /// client sent, even if the cast later fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pIN = (object[])p_data_in;
                object[] pOut;
                int result = com.ProgramLogin(pIN, out pOut, out p_txtError);
                p_data_out = pOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication and timeout failures do not throw here; they return 0, set the
                // output to the integer 0 and put the exception message in p_txtError, so a failed
                // connection shows only through p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Other errors, including an InvalidCastException when p_data_in is not an
                // object[], become a COMException carrying only the message.
                throw new COMException(ex.Message);
            }
        }

        #endregion

        #region IKactus_Comun (Generics) Members

        /// <summary>
        /// DBNull input is sent as { "" }, and other values are cast before the try, as in
        /// AS_DataRequest. No failure is retried here; communication and timeout failures both
        /// report the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pIN;

            if (pDataIN is DBNull)
                pIN = new object[] { "" };
            else
                pIN = (object[])pDataIN;

            try
            {
                object[] pOut;
                int result = com.Generic(pIN, out pOut);
                pDataOUT = pOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// None of the methods from here to AsignaEmpresa retry; they report communication and
        /// timeout failures with the inactivity message, with two spaces after the type name.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[] or null for the cast to pass; the service's output
        /// array is handed back as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pIN = (object[])pArrPrograma;
                object[] pOut;
                com.BuscarPathProgramaArreglo(pIN, pStParams, pStTipUsua, pStCodUsua, out pOut);
                pDataOUT = pOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; a non-array input fails inside the try
        /// and becomes a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pIN = (object[])pDataIN;
                return com.GenerarRMT(pIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pIN = (object[])pDataIN;
                com.AsignaEmpresa(pIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, retries once after either a communication or a timeout failure;
        /// pDataOUT and pStError come from whichever attempt completes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pIN;
            try
            {
                pIN = (object[])pDataIN;
                object[] pOUT;
                int result = com.EjecutarSQL(pIN, out pOUT, out pStError);
                pDataOUT = pOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because pIN is assigned inside the try, and C# does not
                // treat it as definitely assigned in the catch block.
                pIN = (object[])pDataIN;
                object[] pOUT;
                int result = com.EjecutarSQL(pIN, out pOUT, out pStError);
                pDataOUT = pOUT;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                pIN = (object[])pDataIN;
                object[] pOUT;
                int result = com.EjecutarSQL(pIN, out pOUT, out pStError);
                pDataOUT = pOUT;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Close on a faulted channel throws CommunicationObjectFaultedException, so a faulted
        /// channel is aborted instead; com itself is not cleared.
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
        #endregion
    }

}
