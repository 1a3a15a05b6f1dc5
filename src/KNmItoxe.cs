/*
 * Forwards calls from COM clients to a sessionful WCF service through the channel held in com,
 * converting between COM variants and the object arrays the service contract uses. Each service
 * method calls the channel, after casting any variant argument the contract types as object[], and
 * turns failures into COMException, usually with the exception type name in front of the text.
 * Set_Appserver must run first to build the channel. ProgramLogin records its input so that
 * InicializaServer can rebuild the channel and log in again when some methods lose the connection.
 * Those methods then retry once, and an exception from the retry propagates unconverted.
 */
using System;
using Midas;

using System.ServiceModel;
using System.ServiceModel.Channels;

using System.Runtime.InteropServices;
using KactusDiscovery;



namespace KNmItoxeBD
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A0F52F7D-F4AB-48F2-A558-04EC7EA38A2E")]
    [ProgId("KNmItoxeBD.KNmItoxe")]
    [ComVisible(true)]
    public class KNmItoxe : IKNmItoxe, IAppServer, IDisposable
    {
        /// <summary>
        /// This is replaced, not repaired, on every reconnect. Set_Appserver aborts the old channel
        /// and builds a new one.
        /// </summary>
        private KNmItoxeBD.ServiceReference.IKNmItoxeWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept exactly as passed so InicializaServer can send
        /// the same login again on a rebuilt channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and g_Txterror only receive the outputs of a replayed login. Only g_Txterror
        /// is read, as the text of the exception thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port of the last Set_Appserver call, reused by InicializaServer when it builds
        /// a replacement channel.
        /// </summary>
        private string g_host;
        private string g_port;


        /// <summary>
        /// Fixed Spanish text telling the user the idle time was exceeded and to log in again.
        /// Several methods put it after the exception type name on timeout or connection loss, in
        /// place of the original message.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The constructor builds no channel. Until Set_Appserver runs, com is null, and a service
        /// method that reaches its call fails with a COMException from its general catch.
        /// </summary>
        public KNmItoxe()
        {}

        #region "IAppserver"

        /// <summary>
        /// Applies the client's delta through the service and returns its result. A null result
        /// becomes DBNull.Value, so the COM client receives a Null variant instead of an empty one.
        /// OwnerData and ErrorCount are filled from the reply.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object return_aux;


            try
            {
                return_aux = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (return_aux == null)
                    return DBNull.Value;
                else
                    return return_aux;
            }

            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of that one. An error reported by the service itself reaches the client
                // with its own message and never causes a reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // InicializaServer throws a COMException if the replayed login fails. That
                // exception, like any from the second call below, leaves this method as it is,
                // because exceptions raised inside a catch are not handled by the other clauses of
                // the same try.
                InicializaServer();

                return_aux = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (return_aux == null)
                    return DBNull.Value;
                else
                    return return_aux;

            }

            catch (TimeoutException ex)
            {
                // The server may have applied the delta before the timeout, so it is not sent
                // again: the channel is rebuilt and the timeout is raised.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

            catch (Exception ex)
            {
                // Any other failure, such as a null com, is reported as the full type name
                // followed directly by the message with no separator, e.g.
                // System.NullReferenceException and then its text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Only this method retries after a timeout. AS_DataRequest, AS_GetProviderNames,
        /// AS_GetParams and AS_RowRequest retry only after connection loss.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] pDataArr;
            object result;


            // A null CommandText is sent as an empty string, and a DBNull Params is turned into an
            // empty string before the wrapping below.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            // The contract takes Params as object[]. An array passes through, and any other value
            // is wrapped in a one-element array, so Params 5 is sent as {5} and DBNull as {""}.
            if (Params is object[])
                pDataArr = (object[])Params;
            else
            {
                pDataArr = new object[1];
                pDataArr[0] = Params;
            }

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataArr, ref OwnerData);
                // Params is set to an empty string after every completed call, so whatever the
                // service writes back into pDataArr by reference never reaches the COM caller.
                Params = "";
                return result;
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataArr, ref OwnerData);
                Params = "";
                return result;
            }

            catch (TimeoutException ex)
            {
                // A timeout is handled like connection loss here: the channel is rebuilt, the
                // login is replayed, the request is sent again and Params is reset.
                InicializaServer();

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataArr, ref OwnerData);
                Params = "";
                return result;
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName+ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData;

            // Any Data other than DBNull must be an object[], and DBNull is sent as {""}. This
            // cast comes before the try, so a failed cast is raised as InvalidCastException, not
            // as a COMException.
            if (!(Data is DBNull))
                pData = (object[])Data;
            else
            {
                pData = new object[1];
                pData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                // This is a single retry after reconnecting, and a second connection loss
                // propagates as a raw CommunicationException.
                return com.AS_DataRequest(ProviderName, pData);
            }

            catch (TimeoutException ex)
            {
                // A timeout is not retried and the channel is kept. The client sees the type name
                // joined directly to the text in Message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the provider names offered by the service, with the same one-retry handling as
        /// AS_DataRequest.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels to the service by reference, and the value in the reply is handed back
        /// to the COM caller. No argument conversion is needed, since the contract takes these as
        /// string and object.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Passes a row request through unchanged. Row stays an object, since the contract does not
        /// require an array for it.
        /// </summary>
        public object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs a provider command without a result. Unlike the other IAppServer methods,
        /// connection loss is not retried and does not rebuild the channel, and the client gets
        /// only the communication error's own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region "IKNmItoxeBD"

        /// <summary>
        /// Logs in through the current channel and returns the service's code, output array and
        /// error text. InicializaServer reuses the same method to replay the stored login after a
        /// reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            int return_aux;
            object[] data_in_aux;
            object[] data_out_aux;
            
            try
            {

                // Stored before the cast, so even an input that then fails the cast becomes what
                // every reconnect replays.
                g_data_in = p_data_in;

                data_in_aux = (object[])p_data_in;

                return_aux = com.ProgramLogin(data_in_aux, out data_out_aux, out p_txtError);

                p_data_out = data_out_aux;
                return return_aux;
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {

                // Connection loss and timeout do not throw here. They return the failure code 1
                // with the error text and a p_data_out of 0 rather than an array, so that
                // InicializaServer raises them.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;

            }

            catch (TimeoutException ex)
            {
                p_data_out =0;
                p_txtError = ex.Message;
                return 1;
            }

            catch (Exception ex)
            {
                // Other exceptions, a failed cast of p_data_in among them, carry only their
                // message, without the type name other methods add.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Sends a request array to the service and returns its code, with the reply array in
        /// pDataOUT. No reconnect is tried: connection loss and timeout both reach the client as
        /// the type name plus the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataArr;
            object[] pDataReturn;
            int retorno_aux;

            // DBNull is sent as the one-element array {""}. Any other input must be an object[],
            // and this cast runs before the try.
            if (pDataIN is DBNull)
            {
                pDataArr = new object[1];
                pDataArr[0] = "";
            }
            else
                pDataArr = (object[])pDataIN;

            try
            {
                retorno_aux = com.Generic(pDataArr, out pDataReturn);
                pDataOUT = pDataReturn;
                return retorno_aux;
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. From here to the end of the class, messages other
        /// than service faults put two spaces between type name and text, e.g.
        /// System.TimeoutException, two spaces, then the inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a program code to the service and expects no result. Failures are reported without
        /// reconnecting.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array argument becomes a COMException
        /// naming System.InvalidCastException. The service's output array is returned through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] pArrProgramaarr;
            object[] pDataOUTArr;

            try
            {
                pArrProgramaarr = (object[])pArrPrograma;

                com.BuscarPathProgramaArreglo(pArrProgramaarr, pStParams, pStTipUsua, pStCodUsua, out pDataOUTArr);

                pDataOUT = pDataOUTArr;
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for the given array, with no reconnect on any
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            object[] pDataArr;

            try
            {
                pDataArr = (object[])pDataIN;

                return com.GenerarRMT(pDataArr);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the given array to the service's AsignaEmpresa operation. It returns nothing, and
        /// failures are only converted to COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            object[] pDataArr;

            try
            {
                pDataArr = (object[])pDataIN;
                com.AsignaEmpresa(pDataArr);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A retry after connection loss re-casts the original pDataIN. Output and error come only
        /// from the second call, and exceptions from that call propagate unconverted. A timeout
        /// rebuilds the channel and is raised without running the statement again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataArr;
            object[] pDataOUTArr;
            int return_aux;

            try
            {
                pDataArr = (object[])pDataIN;
                return_aux = com.EjecutarSQL(pDataArr, out pDataOUTArr, out pStError);
                pDataOUT = pDataOUTArr;
                return return_aux;
            }
           
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // The login replay must succeed before the statement is sent again on the new
                // channel. If it fails, its COMException ends the method and the statement is not
                // repeated.
                InicializaServer();
                return_aux = com.EjecutarSQL((object[])pDataIN, out pDataOUTArr, out pStError);
                pDataOUT = pDataOUTArr;
                return return_aux;
            }

            catch (TimeoutException ex)
            {
                // The client sees the timeout, but its next call uses a fresh channel. If the
                // replayed login fails, that login error is raised instead of the timeout.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards one request array and returns the service's code, output array and error text.
        /// No reconnect is tried on any failure.
        /// </summary>
        public int procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] pDataInArr;
            object[] pDataOutArr;
            int return_aux;

            try
            {
                pDataInArr = (object[])pDataIn;
                return_aux = com.procesar(pDataInArr, out pDataOutArr, out pStError);
                pDataOut = pDataOutArr;
                return return_aux;
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same shape and error handling as procesar, calling the service's progreso operation
        /// instead.
        /// </summary>
        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] pDataInArr;
            object[] pDataOutArr;
            int return_aux;

            try
            {
                pDataInArr = (object[])pDataIn;
                return_aux = com.progreso(pDataInArr, out pDataOutArr, out pStError);
                pDataOut = pDataOutArr;
                return return_aux;
            }

            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the channel from the stored host and port and repeats the last login with its
        /// stored input, so Set_Appserver and ProgramLogin must have run before it. It is called
        /// from catch clauses, so the COMException it throws leaves the calling method directly.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            // A return of 1 becomes a COMException with the error text, whether it comes from the
            // service or from ProgramLogin's own connection-loss and timeout handling. Any other
            // code counts as success.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// The values are stored before the channel is built so that later reconnects reuse them.
        /// Calling this again aborts the current channel and so ends its session.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // On the first call com is null, so there is nothing to abort.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new channel comes from ServiceWrapper's Channel for the given host and port.
            // Later calls rely on it being castable to IClientChannel.
            com = new ServiceWrapper<KNmItoxeBD.ServiceReference.IKNmItoxeWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the channel, ending its service session. A faulted channel is aborted instead,
        /// because closing a faulted WCF channel throws.
        /// </summary>
        public void Dispose()
        {
            if (com != null)             
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                { ((IClientChannel)com).Close(); }               
            }
        }
    }
}
