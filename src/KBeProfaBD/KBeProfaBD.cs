/*
 * Exposes a remote WCF service to COM clients. Each public method, whether from the IAppServer
 * provider set or from IKBeProfa, forwards its arguments to the channel in com and turns failures
 * into COMException. Set_Appserver has to run first: com stays null until then, so any earlier
 * call ends in a COMException that wraps the null reference error. ProgramLogin remembers its
 * input, and InicializaServer uses it with the saved server values to rebuild the channel and log
 * in again. Several methods call InicializaServer and then retry their call once after a
 * communication or timeout failure. Dispose closes the channel, or aborts it when it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using Midas;

namespace KBeProfaBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("56E5444F-1183-4DC5-AC12-5FAD5169BCC9")]
    [ProgId("KBeProfaBD.KBeProfa")]
    public class KBeProfa : IKBeProfa, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy created by Set_Appserver and replaced on every reconnect. It is null until
        /// the first Set_Appserver call.
        /// </summary>
        private ServiceReference.IKBeProfaWCF com;

        /// <summary>
        /// Login input captured by ProgramLogin and replayed by InicializaServer when the session
        /// is rebuilt.
        /// </summary>
        private object g_data_in;

        /// <summary>
        /// These two fields receive the output and error text of the replayed login. Only
        /// g_Txterror is read afterwards, to raise a COMException when the re-login returns 1.
        /// </summary>
        private object g_data_out;

        private string g_Txterror;

        /// <summary>
        /// Server values last passed to Set_Appserver, kept so that InicializaServer can reopen the
        /// channel against the same endpoint.
        /// </summary>
        private string g_servidor;

        private string g_puerto;

        /// <summary>
        /// Text appended to the exception type name when a call fails by timeout, and in several
        /// methods also by communication error. It tells the user the idle time was exceeded and
        /// asks them to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KBeProfa()
        {
        }

        /// <summary>
        /// Retries once after InicializaServer on both communication and timeout errors. The
        /// retried call sits outside the try, so a second failure reaches the caller as its
        /// original exception type rather than as COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object obj;
            // FaultException must be caught before CommunicationException because it derives from
            // it. In the reverse order, service faults would trigger a reconnect instead of
            // reaching the caller as COMException.
            try
            {
                obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (FaultException faultException)
            {
                // Service faults carry the server's message, so only that text is passed on.
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (Exception exception)
            {
                // Other exceptions become a COMException whose text is the type name followed
                // directly by the message, with no separator.
                throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
            }
            // A null result becomes DBNull.Value, so the COM caller gets a Null variant instead of
            // an Empty one.
            if (obj != null)
            {
                return obj;
            }
            return DBNull.Value;
        }

        /// <summary>
        /// Retries after a communication error but not after a timeout; a timeout is reported with
        /// the idle-time message instead.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;
            object obj;
            // The service takes an object array, so a DBNull from COM is replaced by a one-element
            // array holding an empty string. Any other non-array value throws InvalidCastException
            // here, before the try, and reaches the caller unwrapped.
            if (!(Data is DBNull))
            {
                datos = (object[])Data;
            }
            else
            {
                datos = new object[1];
                datos[0] = "";
            }
            try
            {
                obj = this.com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                obj = this.com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
            }
            return obj;
        }

        /// <summary>
        /// Same error handling as AS_DataRequest: one retry on a communication error, the idle-time
        /// message on a timeout.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object obj;
            try
            {
                obj = this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                obj = this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
            }
            return obj;
        }

        /// <summary>
        /// Follows the AS_GetParams pattern, with no arguments to prepare.
        /// </summary>
        public object AS_GetProviderNames()
        {
            object obj;
            try
            {
                obj = this.com.AS_GetProviderNames();
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                obj = this.com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
            }
            return obj;
        }

        /// <summary>
        /// Retries on both communication and timeout errors, like AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalizes the inputs before the call. A null CommandText becomes "", and a DBNull
            // Params becomes "" and is then wrapped in a one-element array. For example, Params =
            // 5 is sent as {5}, while an existing object[] is sent unchanged.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] objArray = Params is object[] ? (object[])Params : new object[] { Params };
            object obj;
            try
            {
                obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                // Whatever the service writes back into objArray is dropped. Params is overwritten
                // with "" after every successful call, so the caller always sees an empty string
                // there.
                Params = "";
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                obj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
            }
            return obj;
        }

        /// <summary>
        /// One retry on a communication error, the idle-time message on a timeout, as in
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object obj;
            try
            {
                obj = this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                obj = this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
            }
            return obj;
        }

        /// <summary>
        /// Never retries. Communication errors surface with only their own message, and timeouts
        /// with the idle-time message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(communicationException.Message);
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
            }
        }

        /// <summary>
        /// Returns the service's code together with its output and error text. Communication and
        /// timeout errors are not thrown here. Instead the method returns 0, sets p_data_out to the
        /// integer 0 and puts the exception message in p_txtError, which is also what
        /// InicializaServer sees during a reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] objArray;
            int num;
            try
            {
                // Stored before the call so that InicializaServer can replay this login even if
                // the call fails. The cast to object[] on the next line is inside the try, so a
                // non-array input becomes a COMException carrying only the cast error message.
                this.g_data_in = p_data_in;
                num = this.com.ProgramLogin((object[])p_data_in, out objArray, out p_txtError);
                p_data_out = objArray;
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                p_data_out = 0;
                p_txtError = communicationException.Message;
                num = 0;
            }
            catch (TimeoutException timeoutException)
            {
                p_data_out = 0;
                p_txtError = timeoutException.Message;
                num = 0;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.Message);
            }
            return num;
        }

        /// <summary>
        /// Never retries. Communication and timeout errors both become a COMException made of the
        /// exception type name plus the idle-time message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datos;
            object[] objArray;
            int num;
            // A DBNull input is replaced by {""}, as in AS_DataRequest. Here too the cast sits
            // before the try, so a non-array value escapes unwrapped.
            if (!(pDataIN is DBNull))
            {
                datos = (object[])pDataIN;
            }
            else
            {
                datos = new object[1];
                datos[0] = "";
            }
            try
            {
                num = this.com.Generic(datos, out objArray);
                pDataOUT = objArray;
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(string.Concat(communicationException.GetType().FullName, this.Message));
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, exception.Message));
            }
            return num;
        }

        /// <summary>
        /// Like ActualizarSalidas, BuscarPathProgramaArreglo, GenerarRMT and AsignaEmpresa, this
        /// method never retries. It joins the exception type name and the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            DateTime dateTime;
            try
            {
                dateTime = this.com.BuscarFechaServidor();
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
            }
            return dateTime;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
            }
        }

        /// <summary>
        /// The cast of pArrPrograma to object[] happens inside the try, so a non-array argument
        /// becomes a COMException. On failure pDataOUT is never assigned, because every catch
        /// throws.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            object[] objArray;
            try
            {
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out objArray);
                pDataOUT = objArray;
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            int num;
            try
            {
                // The service's integer is returned unchanged, and a non-array pDataIN becomes a
                // COMException through the last catch.
                num = this.com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
            }
            return num;
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                this.com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new COMException(string.Concat(communicationException.GetType().FullName, "  ", this.Message));
            }
            catch (TimeoutException timeoutException)
            {
                throw new COMException(string.Concat(timeoutException.GetType().FullName, "  ", this.Message));
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
            }
        }

        /// <summary>
        /// Retries once after InicializaServer on both communication and timeout errors. The retry
        /// recasts pDataIN and overwrites both out values with the retried result.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] objArray;
            int num;
            try
            {
                num = this.com.EjecutarSQL((object[])pDataIN, out objArray, out pStError);
                pDataOUT = objArray;
            }
            catch (FaultException faultException)
            {
                throw new COMException(faultException.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                num = this.com.EjecutarSQL((object[])pDataIN, out objArray, out pStError);
                pDataOUT = objArray;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                num = this.com.EjecutarSQL((object[])pDataIN, out objArray, out pStError);
                pDataOUT = objArray;
            }
            catch (Exception exception)
            {
                throw new COMException(string.Concat(exception.GetType().FullName, "  ", exception.Message));
            }
            return num;
        }

        /// <summary>
        /// Rebuilds the session by opening a new channel to the saved server values and then
        /// replaying the remembered login. Only a return of exactly 1 is treated as failure.
        /// Because ProgramLogin turns communication and timeout errors into a return of 0, those
        /// pass through silently, and the caller then retries on the new channel. If no
        /// ProgramLogin ran before, a null input is replayed.
        /// </summary>
        private void InicializaServer()
        {
            // This must come first so that ProgramLogin runs on the freshly created channel rather
            // than the failed one.
            this.Set_Appserver(this.g_servidor, this.g_puerto);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stores the two values for InicializaServer and replaces com with the Channel of a new
        /// ServiceWrapper built from them.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_servidor = valueA;
            this.g_puerto = valueB;
            this.com = new ServiceWrapper<ServiceReference.IKBeProfaWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, so it is aborted; otherwise Close
        /// ends the session. Does nothing if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel clientChannel = (IClientChannel)this.com;
                if (clientChannel.State == CommunicationState.Faulted)
                {
                    clientChannel.Abort();
                    return;
                }
                clientChannel.Close();
            }
        }
    }
}
