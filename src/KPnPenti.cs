/*
 * Exposes a remote service to COM clients by forwarding each call to a WCF channel and turning
 * failures into COMException. Set_Appserver must run first to open the channel, then ProgramLogin,
 * whose input is kept for later reuse. The shared state is the current channel plus the last
 * endpoint and login data. On a CommunicationException, and in some methods on a TimeoutException,
 * InicializaServer rebuilds the channel and replays the login, and the call is retried once. Other
 * methods turn these errors into a COMException carrying a fixed session-timeout message.
 */
namespace KPnPentiBD
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.ServiceModel.Channels;
    using System.Runtime.InteropServices;
	using KactusDiscovery;

	/// <summary>
	/// COM-visible contract for the login and utility calls, implemented by KPnPenti next to the
	/// app-server calls.
	/// </summary>
	[Guid("093509CA-B373-48BB-A109-D306CDBFDC00"), ComVisible(true)]
	public interface IKPnPenti
	{
		//primero lo primero
		void Set_Appserver(string address,string serviceName);
		/// <summary>
		/// Returns the service's result code. A result of 1 means failure, with the reason in
		/// p_txtError; InicializaServer relies on this.
		/// </summary>
		int ProgramLogin(object  p_data_in, out object p_data_out, out string p_txtError);
		
		//modelo
		int Generic(object pDataIN, out object pDataOUT);
		System.DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        }

	//-----------------------------------------------------------------------
	[ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), Guid("5EF05A51-0E79-4091-9570-7E0E65972A80"), ProgId("KPnPentiBD.KPnPenti")]
	public class KPnPenti :IKPnPenti,Midas.IAppServer,IDisposable
    {
        /// <summary>
        /// Current channel proxy, null until Set_Appserver runs. Calls made before that fail on the
        /// null reference and come back through the general catch as a COMException.
        /// </summary>
        private ServiceReference.IKPnPentiWCF com;
        /// <summary>
        /// Fixed text sent to COM in place of the exception message for communication and timeout
        /// errors in several methods.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The last login input, kept so InicializaServer can replay the login on a new channel.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// The last endpoint given to Set_Appserver, reused when the channel is rebuilt after a
        /// failure.
        /// </summary>
        private string g_address;
        private string g_serviceName;


        public KPnPenti() {}

        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver values and replays ProgramLogin with
        /// the last login data. A result of 1 is treated as a failed login and raised with its
        /// error text. If ProgramLogin was never called, g_data_in is null and the replay
        /// sends a null array.
        /// </summary>
        private void InicializaServer()
        {
            // The contract requires a session, so a new channel starts a fresh session and needs
            // the login replayed next.
            this.Set_Appserver(g_address, g_serviceName);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(this.g_Txterror);
        }

        public void Set_Appserver(string address, string serviceName)
        {
            // The endpoint is stored before the channel is built, so a later InicializaServer uses
            // these values even if building the channel throws.
            g_address = address;
            g_serviceName = serviceName;
            // Every call builds a new channel and aborts the one it replaces.
            ServiceReference.IKPnPentiWCF channel = new ServiceWrapper<ServiceReference.IKPnPentiWCF>(address, serviceName).Channel;
            // Abort drops the old channel at once without a closing handshake. The cast assumes
            // the proxy also implements IClientChannel, as WCF channel proxies do.
            if (this.com != null)
                ((IClientChannel)this.com).Abort();
            this.com = channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        //-------------------------------------------------------------

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so it must be caught first to be
            // reported rather than retried. TimeoutException is not a CommunicationException and
            // has its own handler.
            try
            {
                object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // DBNull.Value marshals to a COM null variant, whereas a null reference would
                // reach the caller as an empty variant.
                if (obj == null) return System.DBNull.Value;
                else return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The channel is rebuilt and the call is retried once. If the re-login or the
                // retry throws, the sibling catch clauses do not handle it, and the exception
                // reaches the COM caller unwrapped.
                this.InicializaServer();
                object obj1 = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj1 == null) return System.DBNull.Value;
                else return obj1;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                object obj1 = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj1 == null) return System.DBNull.Value;
                else return obj1;
            }
            catch (Exception ex)
            {
                // The full type name is joined to the message with no separator, e.g.
                // "System.InvalidCastException" followed directly by the text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service takes a non-null command text, so a missing one becomes an empty string.
            if (CommandText == null)
                CommandText = "";
            // A COM null for Params becomes "", which the next step wraps as the one-element array
            // {""}.
            if (Params is System.DBNull)
                Params = "";
            object[] obj1;
            // The service needs an object array. A single value such as 5 is sent as {5}, and an
            // existing array is passed as is.
            if (Params is object[])
                obj1 = (object[])Params;
            else
            {
                obj1 = new object[1];
                obj1[0] = Params;
            }
            try
            {
                object obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj1, ref OwnerData);
                // The caller's Params is always reset to "" after the call, and the array returned
                // by the service is not copied back into it.
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                object obj2 = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj1, ref OwnerData);
                Params = "";
                return obj2;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                object obj2 = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj1, ref OwnerData);
                Params = "";
                return obj2;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] obj1;
            // Any value other than DBNull must already be an object array. The cast sits outside
            // the try, so a wrong type raises InvalidCastException without the COMException
            // wrapping.
            if (!(Data is System.DBNull))
                obj1 = (object[])Data;
            else
            {
                obj1 = new object[1];
                obj1[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, obj1);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, obj1);
            }
            catch (TimeoutException ex)
            {
                // Unlike a communication error, a timeout here is not retried. It is reported with
                // the session-timeout text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Retried once after a channel rebuild on communication errors, as in
                // AS_DataRequest.
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
               return this.com.AS_GetParams(ProviderName, ref OwnerData);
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This call is never retried. Communication errors are passed straight to COM with
                // their own message.
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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

        //-------------------------------------------------------------
        public int ProgramLogin(object p_data_in, out object p_data_out,out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so even a failed login can be replayed later
                // by InicializaServer.
                g_data_in = p_data_in;
                object[] odatas; 
                // The cast to object[] is inside the try, so a non-array input ends up in the
                // general catch as a COMException with only the message.
                int iResult = com.ProgramLogin((object[])p_data_in, out odatas, out p_txtError);

                p_data_out = odatas;
                return iResult;
                
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures are returned as result 1 with the error text
                // and output 0 rather than thrown. This is what makes InicializaServer raise the
                // text as a COMException.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
 
        //-----------------------------------------------------

        public int Generic(object pDataIN,out object pDataOUT)
        {
            object[] obj1;
            // A COM null is sent as {""}. Any other value must be an object array, and that cast
            // runs outside the try.
            if (pDataIN is System.DBNull)
            {
                obj1 = new object[1];
                obj1[0] = "";
            }
            else
            {
                obj1 = (object[])pDataIN;
            }
            try
            {
                object[] odatas;  
                int iResult = com.Generic(obj1,out odatas);
                pDataOUT = odatas;
				return iResult;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
            catch (CommunicationException ex)
            {
                // Both communication and timeout errors are reported here with the type name and
                // the timeout text, and neither is retried.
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
        //---------------------------------------------------

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                // This method and the ones after it, except EjecutarSQL, do not retry. Their
                // messages use two spaces between the type name and the text.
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,out object pDataOUT)
        {
            try
            {
                object[] odatas;
                // The input must be an object array. The service's output array is handed back to
                // COM unchanged.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out odatas);
                pDataOUT = odatas;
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

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's integer result as is; a non-array input fails the cast and
                // is reported through the general catch.
                return com.GenerarRMT((object[])pDataIN);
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
                // Sends the array without checking its contents; any service fault comes back as a
                // COMException with the fault message.
                com.AsignaEmpresa((object[])pDataIN);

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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try{
                object[] odatas;
                // pStError receives the service's error text. Both communication and timeout
                // errors lead to a rebuild and one retry, as in AS_ApplyUpdates.
                int iResult = com.EjecutarSQL((object[])pDataIN, out odatas, out pStError);

                pDataOUT = odatas;
                return iResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                object[] odatas;
                // The retry repeats the cast and the call on the new channel from
                // InicializaServer. An exception here is not caught by the sibling handlers.
                int iResult = com.EjecutarSQL((object[])pDataIN, out odatas, out pStError);
                pDataOUT = odatas;
                return iResult;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                object[] odatas;
                int iResult = com.EjecutarSQL((object[])pDataIN, out odatas, out pStError);
                pDataOUT = odatas;
                return iResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //-------------------------------------------------------

        public void Dispose()
        {
            // A faulted channel is aborted because WCF's Close on a faulted channel throws. The
            // field is not cleared afterwards, so the proxy stays referenced after disposal.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

	}
}//fin namespace
