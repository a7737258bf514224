/*
 * Exposes a WCF service to COM callers by forwarding each call to a service channel proxy held in
 * one field. Set_Appserver must run first to build that channel, and ProgramLogin then records the
 * login data. When a communication or timeout error occurs, some methods call InicializaServer,
 * which rebuilds the channel from the stored endpoint values and repeats the login, and then retry
 * the call once. Service faults and other errors are rethrown as COMException so COM clients see a
 * failed HRESULT. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmParpuBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1EC1609E-A1BE-44B6-82B4-8C1981928F5D")]
    [ProgId("KNmParpuBD.KNmParpu")]
    public class KNmParpu : IKNmParpu, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy used by every forwarding method; it stays null until Set_Appserver runs,
        /// and Dispose checks for that.
        /// </summary>
        ServiceReference.IBridgeWcfService com;

        /// <summary>
        /// Last login input, kept so InicializaServer can replay ProgramLogin with the same data
        /// after a reconnect.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// The two values last passed to Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private String g_valueA;
        private String g_valueB;

        /// <summary>
        /// User-facing inactivity-timeout text, appended to the exception type name when a
        /// transport error is reported to COM instead of being retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        //Constructor
        public KNmParpu() { }

        /// <summary>
        /// Rebuilds the channel and logs in again with the values stored by the last Set_Appserver
        /// and ProgramLogin calls. The retrying catch blocks call it before repeating their
        /// request.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A server result of 1 means the login was refused, and the server's error text
            // becomes the COMException message. ProgramLogin returns 0 when it catches a
            // communication or timeout error, so no exception is thrown here in that case and the
            // caller's retry still runs.
            if (ProgramLogin(g_data_in, out g_data_out,out g_Txterror) == 1)
            {
                // se muestra error
                throw new COMException(g_Txterror);
            }
        }


        /// <summary>
        /// Stores both values before building the channel so a later reconnect can reproduce it.
        /// Each call creates a new channel from valueA and valueB.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            com = new ServiceWrapper<ServiceReference.IBridgeWcfService>(valueA, valueB).Channel;
        }


        #region Interfaz IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Object ReturnValue;
            try
            {
                ReturnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first. Otherwise a server-side fault would be treated as a lost connection and
                // trigger a reconnect and a repeated update.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //se reinicia la comunicacion y se procede a pedir los datos
                InicializaServer();
                // Single retry on the new channel. An exception thrown here is outside the try, so
                // it propagates unwrapped.
                ReturnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ReturnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (Exception exp)
            {
                // The exception type name is joined to the message with no separator.
                throw new COMException(exp.GetType().FullName + exp.Message);
            }

            // A null result is returned as DBNull.Value, which COM interop marshals as a null
            // variant rather than an empty one.
            if (ReturnValue == null)
            {
                return DBNull.Value;
            }
            else
            {
                return ReturnValue;
            }
        }

        /// <summary>
        /// Normalizes the COM inputs before forwarding. The service expects Params as an object
        /// array, so a single value is wrapped: DBNull becomes "" and then [""], and an existing
        /// object[] is passed through as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] param;
            if (Params is object[])
            {
                param = (object[])Params;
            }
            else
            {
                param = new object[1];
                param[0] = Params;
            }

            Object ReturnValue;
            try
            {
                ReturnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // After each successful call, the caller's Params is reset to "". Any values the
                // service writes back into param are not copied to the caller.
                Params = "";
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //se reinicia la comunicacion y se procede a pedir los datos
                InicializaServer();
                ReturnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ReturnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }

            return ReturnValue;
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast happens before the try, so any other type
        /// raises InvalidCastException directly rather than a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] args;
            if (!(Data is DBNull))
            {
                args = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding "".
                args = new object[1];
                args[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, args);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                //se reinicia la comunicacion y se procede a pedir los datos
                InicializaServer();
                return com.AS_DataRequest(ProviderName, args);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: retries once after reconnecting on a
        /// communication error, and reports timeouts as inactivity.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                //se reinicia la comunicacion y se procede a pedir los datos
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// Same retry-on-communication-error and report-on-timeout handling as AS_GetProviderNames.
        /// OwnerData is passed by reference to the service.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                //se reinicia la comunicacion y se procede a pedir los datos
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// Same retry and timeout handling as AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                //se reinicia la comunicacion y se procede a pedir los datos
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// This method never retries. A communication error is rethrown with its own message, and a
        /// timeout is rethrown with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        #endregion

        /// <summary>
        /// Forwards the login and passes the service's return code through. InicializaServer treats
        /// 1 as refusal.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast so InicializaServer can replay it, even if
                // this call later fails.
                g_data_in = p_data_in;
                // A value that is not an object array raises InvalidCastException inside the try.
                // The final catch reports it as a COMException carrying only the message.
                object[] p_data_inn = (object[])p_data_in;
                object[] p_data_outt;

                int retorno = com.ProgramLogin(p_data_inn, out p_data_outt, out p_txtError);
                p_data_out = p_data_outt;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch(CommunicationException ex)
            {
                // Transport failures are returned as a result instead of thrown: 0 is returned
                // with p_data_out set to 0 and p_txtError set to the exception text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch(TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception exp)
            {
                throw new COMException(exp.Message);
            }
        }

        /// <summary>
        /// Converts DBNull to [""] and casts anything else to object[] before the try. Every
        /// transport error is reported to COM, with no reconnect or retry.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN;
            if (pDataIN is DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
            {
                DataIN = (object[])pDataIN;
            }
            try
            {
                object[] DataOUT;
                int Retorno = com.Generic(DataIN, out DataOUT);
                pDataOUT = DataOUT;
                return Retorno;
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
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// The service date is returned as is. Errors are reported with two spaces between the type
        /// name and the text.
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
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        /// <summary>
        /// Forwards the program code. Its error handling matches BuscarFechaServidor and does not
        /// retry.
        /// </summary>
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
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] DataOUT;
                // The cast is inside the try, so a non-array pArrPrograma ends up as a
                // COMException from the final catch.
                object[] ArrPrograma = (object[])pArrPrograma;

                com.BuscarPathProgramaArreglo(ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out DataOUT);
                pDataOUT = DataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        /// <summary>
        /// Casts the input and returns the service's integer result. There is no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                return com.GenerarRMT(DataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        /// <summary>
        /// Same cast and error handling as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                com.AsignaEmpresa(DataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        /// <summary>
        /// One of three methods, with AS_ApplyUpdates and AS_GetRecords, that retries after both
        /// communication errors and timeouts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int Retorno = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variables declared in the try block are out
                // of scope inside the catch. The retry is unprotected, so a second failure
                // propagates unwrapped.
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int Retorno = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int Retorno = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Retorno;
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel proxy if Set_Appserver ever created one. The proxy is cast to
        /// IClientChannel, which WCF channel proxies implement, to reach its state and its close
        /// and abort methods.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                } 
            }
        }
    }
}
