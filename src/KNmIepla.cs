/*
 * Exposes a remote service to COM clients: each service method forwards its arguments to the WCF
 * channel in com and turns failures into COMException. Set_Appserver must run first, since it
 * stores the two connection values and builds the channel; ProgramLogin then stores its input so
 * the session can be rebuilt. When a call fails with a communication error, and for some methods a
 * timeout, InicializaServer rebuilds the channel, replays the stored login and retries the call
 * once. COM arguments arrive as object and are cast to the object[] arrays the contract expects,
 * with DBNull mapped to a one-element array holding an empty string.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KNmIeplaBD.ServiceReference;
using ValreviaDiscovery;
using System.ServiceModel;

namespace KNmIeplaBD
{
    /// <summary>
    /// COM identity of the class: the fixed GUID and ProgId let COM clients create it by name, and
    /// AutoDual exposes a class interface with both dispatch and vtable access alongside IKNmIepla
    /// and IAppServer.
    /// </summary>
    [Guid("96F8A09C-BA48-4A8C-89C3-C373B4AB8738")] //Identificador de la Clase - GUID
    [ProgId("KNmIeplaBD.KNmIepla")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmIepla : IKNmIepla, IAppServer, IDisposable
    {
        #region Fields

        /// <summary>
        /// Session channel to the service; it is null until Set_Appserver runs, so a call made
        /// earlier ends in a NullReferenceException that the general catch clause turns into a
        /// COMException.
        /// </summary>
        KNmIeplaBD.ServiceReference.IKNmIeplaWCF com;

        /// <summary>
        /// Input of the most recent ProgramLogin call, kept so InicializaServer can replay the same
        /// login on a new channel; it is stored before the service call, so a refused login is
        /// stored too.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of a replayed login; g_Txterror becomes the text of the COMException
        /// when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection values passed to Set_Appserver, kept so InicializaServer can build the
        /// channel again with the same values.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        #endregion Fields


        /// <summary>
        /// Text appended to the exception type name when a timeout, or in some methods a
        /// communication failure, is reported instead of retried.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IAppServer Members <--- Recopila la informacion necesaria para realizar la conexion con el Servidor

        /// <summary>
        /// Maps a null result to DBNull.Value, which COM interop passes as a null variant instead
        /// of an empty one. A communication error or a timeout rebuilds the session and retries
        /// once; an exception thrown by that retry leaves the method from inside the catch clause,
        /// so no sibling catch clause wraps it in a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
                                      out int ErrorCount, ref object OwnerData)
        {
            object ToReturn;

            try
            {
                ToReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                                                  out ErrorCount, ref OwnerData);
                return (ToReturn == null ? DBNull.Value : ToReturn);
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause has to come
                // first: a fault returned by the service is reported with its own message and does
                // not trigger a reconnect.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e){
                // InicializaServer throws a COMException when the replayed login returns 1, and
                // then the call is not retried.
                this.InicializaServer();
                ToReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                                                  out ErrorCount, ref OwnerData);
                return (ToReturn == null ? DBNull.Value : ToReturn);
            }
            catch (System.TimeoutException e)
            {
                this.InicializaServer();
                ToReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                                                  out ErrorCount, ref OwnerData);
                return (ToReturn == null ? DBNull.Value : ToReturn);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before the call: a null CommandText becomes an empty string and
        /// Params always reaches the service as an array. For example DBNull becomes [""], an
        /// integer 5 becomes [5], and an object[] is passed as it is. Communication errors and
        /// timeouts rebuild the session and retry once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
                                    int Options, string CommandText, ref object Params,
                                    ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            object[] paramsArray;
            if (Params is object[])
                paramsArray = (object[])Params;
            else
            {
                paramsArray = new object[1];
                paramsArray[0] = Params;
            }
            try
            {
                object ToReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                            CommandText, ref paramsArray, ref OwnerData);
                // Params is cleared on success; parameter values the service returns in
                // paramsArray are not passed back to the caller.
                Params = "";
                return ToReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                this.InicializaServer();
                object ToReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                            CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return ToReturn;
            }
            catch (System.TimeoutException e)
            {
                this.InicializaServer();
                object ToReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                            CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return ToReturn;
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]; the cast runs before the try block, so any other
        /// value escapes as an InvalidCastException rather than a COMException. DBNull is sent as
        /// [""]. Only a communication error leads to a reconnect and retry; a timeout is reported
        /// with the inactivity text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;

            if (!(Data is DBNull))
                data = (object[])Data;
            else
            {
                data = new object[1];
                data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Communication errors reconnect and retry once; timeouts are reported with the exception
        /// type name followed directly by Message, with no separator between them.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on a communication error; a timeout is reported as a
        /// COMException carrying the inactivity text.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are passed through untouched; error handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Performs no retry: communication errors and timeouts both become COMExceptions, so a
        /// lost session has to be restored by the caller through Set_Appserver and ProgramLogin.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText,
                               ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion IAppServer Members




        #region KNmIepla Members
        /// <summary>
        /// Stores the input in g_data_in before calling the service, then passes the service's
        /// result and outputs through. p_data_in must be an object[]; any other value fails the
        /// cast inside the try and comes back as a COMException with the cast message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] dataOut;
                int ToReturn = com.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return ToReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication failures and timeouts do not throw here; like a refused login they
                // return 1 with the error text in p_txtError, so callers have to check the outputs.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }
        /// <summary>
        /// DBNull input becomes [""]; any other value is cast to object[] before the try block, so
        /// a wrong type escapes as an InvalidCastException. It never reconnects: communication
        /// errors and timeouts alike become a COMException with the type name and the inactivity
        /// text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
                dataIn = (object[])pDataIN;

            try
            {
                object[] dataOut;
                int ToReturn = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return ToReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion KNmIepla Members




        #region IKNmIeplaWCF Members

        /// <summary>
        /// Returns the DateTime the service sends. It never reconnects; every message joins the
        /// exception type name and the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the string through unchanged; errors follow the same mapping as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[] or null; the cast is inside the try, so a wrong type
        /// surfaces as a COMException naming InvalidCastException. The service's array is returned
        /// through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOut;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; pDataIN is cast the same way as in
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the array and returns nothing; any failure, including a lost session, is raised as
        /// a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other members of this region, a communication error or a timeout rebuilds the
        /// session, replays the login and runs the call once more with the same input array. A
        /// failure of that retry leaves the catch clause unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOut;
                int ToReturn = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return ToReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                this.InicializaServer();
                object[] dataOut;
                int ToReturn = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return ToReturn;
            }
            catch (System.TimeoutException e)
            {
                this.InicializaServer();
                object[] dataOut;
                int ToReturn = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return ToReturn;
            }
            
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion IKNmIeplaWCF Members

        /// <summary>
        /// Rebuilds the channel, then replays the stored login; a result of 1, a refused login or a
        /// failed connection, is raised with its error text.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel first, so the replay below runs on a fresh
            // session.
            this.Set_Appserver(this.g_valueA, this.g_valueB);
            // ProgramLogin has no reconnect path of its own, so this cannot recurse; its own
            // communication or timeout failures also return 1 and end here.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1) {
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Must be called before any service member. The values are stored before the channel is
        /// built, so InicializaServer reuses them on a reconnect.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            // The service contract requires sessions, so a new channel starts a new server
            // session, and that session needs the login replayed. The old channel is aborted, as
            // it may already be faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Only the Channel of the wrapper is kept; the wrapper object itself is not referenced
            // afterwards.
            com = new ServiceWrapper<KNmIeplaBD.ServiceReference.IKNmIeplaWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel cannot be closed gracefully, as Close would throw, so it is
                // aborted; otherwise Close lets the session end normally.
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
