/*
 * Exposes a remote WCF service to COM clients as an object they can create by name. Most public
 * methods take COM-friendly object arguments and cast or wrap them into the object[] shapes the
 * IKSocroacWCF contract expects. They then forward the call over the channel held in com and hand
 * results back through out parameters. Set_Appserver must run first, because it creates the
 * channel and remembers host and port, and ProgramLogin then remembers its input. InicializaServer
 * uses those saved values to rebuild the channel and log in again, which several methods do after
 * a CommunicationException before retrying once; other service errors reach the caller as
 * COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;
using KSocroacBD.ServiceReference;

namespace KSocroacBD
{
    /// <summary>
    /// COM contract seen by clients; arguments are typed object so a client can pass any variant,
    /// and the class below casts most of them to object[] before calling the service, so a value
    /// that is not an array fails with a cast error.
    /// </summary>
    [ComVisible(true)]
    [Guid("208495FE-8C2D-474C-8220-D7D348854891")]
    public interface IKSocroac
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int EnviaCorreo(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes the public members of the class through a dual class interface, and the
    /// ProgId lets COM clients create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("62A24626-1B6C-45C1-B9F3-355E9CBAF328")]
    [ProgId("KSocroacBD.KSocroac")]
    public class KSocroac : IKSocroac, IAppServer, IDisposable
    {
        /// <summary>
        /// Service channel; it is null until Set_Appserver runs, so a call made earlier fails
        /// inside its try block and comes back as a COMException through the general catch.
        /// </summary>
        private IKSocroacWCF com;
        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can repeat the same login on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the outputs of the repeated login in InicializaServer; g_Txterror becomes
        /// the COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Address given to Set_Appserver, reused by InicializaServer to rebuild the channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Fixed Spanish notice saying the inactivity time was exceeded and asking the user to log
        /// in again; it is appended to the exception type name for timeouts and, in several
        /// methods, for communication failures.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region IAppServer Members
        /// <summary>
        /// Forwards an update batch; a null result is returned as DBNull.Value so the COM caller
        /// receives a database null rather than an empty variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object obj;

            try
            {
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null)
                {
                    return DBNull.Value;
                }

                return obj;
            }
            catch (FaultException ex)
            {
                // FaultException must be caught before CommunicationException, its base class, or
                // the compiler rejects this clause; the service's own fault text is passed through
                // unchanged.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After a communication failure the channel is rebuilt, the login is repeated and
                // the call is retried once; an exception from this retry leaves the method
                // unwrapped, because the sibling catch clauses do not cover code inside a catch
                // block.
                InicializaServer();
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null)
                {
                    return DBNull.Value;
                }

                return obj;
            }
            catch (TimeoutException ex)
            {
                // A timeout rebuilds the session for the next call but does not retry; the caller
                // gets the exception type name followed directly by Message, with no separator.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Null command text and DBNull parameters are normalised to empty strings before the
            // call.
            if (CommandText == null)
                CommandText = "";

            if ((Params is DBNull))
                Params = "";

            object[] objParams;

            // The contract needs object[] for Params: an array passes as is and any other value
            // becomes a one-element array, so DBNull becomes an array holding one empty string and
            // 5 becomes {5}.
            if (Params is object[] && !(Params is DBNull))
                objParams = (object[])Params;
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }

            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // Params is reset to an empty string on return, so whatever the service wrote back
                // into objParams is not handed to the caller.
                Params = "";

                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";

                return obj;
            }
            catch (TimeoutException)
            {
                // Here a timeout is retried after reinitialising, the same way as a communication
                // failure.
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";

                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objData;

            // The cast sits before the try block, so Data that is not an array raises
            // InvalidCastException to the caller without COMException wrapping; DBNull becomes a
            // one-element array holding an empty string.
            if (!(Data is DBNull))
                objData = (object[])Data;
            else
            {
                objData = new object[1];
                objData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException ex)
            {
                // Timeouts are not retried here and the channel is left as it is.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }



        //Devuelve lista de tablas de un objeto de datos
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
                // Same single retry after re-login as in AS_DataRequest.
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref so the value the service returns in it reaches the
                // COM caller.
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
                // Retried once after re-login, like the other AS_ reads.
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


        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No retry here: communication failures and timeouts both surface as COMException,
                // so this wrapper sends the command at most once.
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

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so even a failed login leaves it in place
                // for InicializaServer to replay.
                g_data_in = p_data_in;
                object[] data_out;
                // The cast is inside the try, so input that is not an array reaches the general
                // catch and returns as a COMException.
                int tmpResult = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;

                return tmpResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts are not thrown: the caller gets a result of
                // 0, an out value of 0 and the exception text. InicializaServer treats only 1 as
                // failure, so this path does not raise there.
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
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objDataIN;

            // DBNull input becomes a one-element array holding an empty string; any other value is
            // cast before the try, so input that is not an array raises InvalidCastException
            // unwrapped.
            if ((pDataIN is DBNull))
            {
                objDataIN = new object[1];
                objDataIN[0] = "";
            }
            else
                objDataIN = (object[])pDataIN;

            try
            {
                object[] objDataOut;

                int tmpResult = com.Generic(objDataIN, out objDataOut);
                pDataOUT = objDataOut;

                return tmpResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry: a lost connection is reported with the inactivity notice, prompting
                // the user to log in again.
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
                // From here on the messages put two spaces between the exception type name and the
                // text.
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT_;
                // The COM variant is cast to object[] for the contract, and the array the service
                // returns is passed back as a plain object.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_);
                pDataOUT = pDataOUT_;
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
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // GenerarRMT, AsignaEmpresa and EnviaCorreo do not retry: a communication failure
                // becomes a COMException carrying the inactivity notice.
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
            try
            {
                object[] data_out;
                int tmpResult = com.EjecutarSQL((object[])pDataIN, out data_out, out pStError);
                pDataOUT = data_out;

                return tmpResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // A communication failure rebuilds the session and sends the same input once more,
                // returning that second result.
                InicializaServer();
                object[] data_out;
                int tmpResult = com.EjecutarSQL((object[])pDataIN, out data_out, out pStError);
                pDataOUT = data_out;

                return tmpResult;
            }
            catch (TimeoutException ex)
            {
                // A timeout rebuilds the session for later calls but reports failure instead of
                // sending the input again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EnviaCorreo(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataOut_;
                int tmpResult = com.EnviaCorreo((object[])pDataIn, out pDataOut_, out pStError);
                pDataOut = pDataOut_;
                return tmpResult;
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

        private void InicializaServer()
        {
            // Rebuilds the channel from the saved address, then replays the saved login; this
            // needs Set_Appserver and ProgramLogin to have run earlier on this object.
            Set_Appserver(g_host, g_port);

            // A result of 1 counts as login failure and is raised with the service's error text;
            // any other result lets the caller go on to its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Each call replaces com with a new channel built for the given host and port.
            com = new KactusDiscovery.ServiceWrapper<IKSocroacWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel has to be aborted because Close on it throws; a channel in any
        /// other state is closed normally, and nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if ((com != null))
            {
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

        #endregion
    }
}
