/*
 * Exposes a COM class that forwards each call to a WCF session channel for the server contract,
 * turning COM variants such as DBNull or single values into the object arrays that contract
 * expects. Set_Appserver must run first to build the channel. ProgramLogin keeps its input so that
 * InicializaServer can rebuild the channel and log in again after a connection failure. Some
 * methods then repeat the request once on the new channel; the rest only translate the failure.
 * Errors mostly reach the caller as COMException, and Dispose closes or aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;

using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery;
using System.Security.Cryptography.X509Certificates;

namespace AppServerBridge
{
    /// <summary>
    /// The ProgId and the AutoDual class interface let COM clients create the object by name and
    /// call its members either late- or early-bound.
    /// </summary>
    [Guid("76a61629-d455-41eb-af87-cb47f19d9100")]
    [ProgId("KNmRdeicBD.KNmRdeic")]
    [ComVisible(true)]    
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmRdeic: IAppServerComClient, IAppServer, IDisposable
    {
        /// <summary>
        /// Keeps the server and port so InicializaServer can rebuild the channel later. Every other
        /// method dereferences com, so this call must come first.
        /// </summary>
        public void Set_Appserver(string pServidor, string pPuerto)
        {
            g_servidor = pServidor;
            g_puerto = pPuerto;
            // The old channel is aborted before it is replaced, so its session is released even if
            // it is faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<ServiceReference.IAppServerWcf>(pServidor, pPuerto).Channel;
        }

        /// <summary>
        /// Shared session channel used by every method. The contract requires sessions, so
        /// replacing the channel loses any server-side session state until the login is replayed.
        /// </summary>
        private ServiceReference.IAppServerWcf com;
        /// <summary>
        /// The AS_ methods append this text straight after the exception type name with no
        /// separator, while the later methods put two spaces between them.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A null result from the server is returned as DBNull.Value, so the COM caller gets an
        /// empty variant. On a lost connection it reconnects and repeats the update once. On a
        /// timeout it reconnects but throws, so the caller must resubmit.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (FaultException ex)
            {
                // This catch comes before the one for CommunicationException, which FaultException
                // derives from. That way a fault raised by the server is reported with its own
                // message instead of triggering a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The out and ref values the caller receives come from this second call on the
                // rebuilt channel.
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (TimeoutException ex)
            {
                // The session is rebuilt so the next call works, but this update is not repeated.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The contract needs an object array, so a null CommandText becomes "" and Params is
        /// normalized. For example, Params = 5 is sent as [5], and DBNull is sent as [""]. Unlike
        /// the other AS_ methods, both a lost connection and a timeout reconnect and repeat the
        /// request once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";           

            if (Params is DBNull)
                Params = "";

            object[] Parametros;
            if ((Params is object[]) && (!(Params is DBNull)))
            {
                Parametros = (object[])Params;
            }
            else
            {
                Parametros = new object[1];
                Parametros[0] = Params;
            }

            try
            {
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                // Params goes back to the caller as "" rather than as the array the server may
                // have returned through Parametros.
                Params = "";
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as [""]. Any other Data must already be an object array, because it is
        /// cast directly before the try block.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parametros;
            
            if (!(Data is DBNull))
            {
               Parametros = (object[])Data;
            }
            else
            {
                Parametros = new object[1];
                Parametros[0] = "";
            }
            
            try{
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only a lost connection is repeated; a timeout is reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as the other calls: reconnect and repeat once on a lost connection, report
        /// inactivity on a timeout.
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
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();                
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so values the server sets come back to the caller,
        /// including on the repeated call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try{
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData are forwarded unchanged; a lost connection triggers a reconnect and
        /// one repeat.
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
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a lost connection is neither rebuilt nor repeated. It is
        /// reported with the communication error's own message, and the existing channel is kept.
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
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Recreates the channel from the stored server and port, then replays the input of the
        /// latest ProgramLogin so the new session is logged in before the caller's request is
        /// repeated. ProgramLogin returns 1 on a failed login, a lost connection or a timeout. Any
        /// of these throws a COMException with the error text, which ends the repeat.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
 
        }

        /// <summary>
        /// Input of the latest ProgramLogin, replayed by InicializaServer. The next two fields only
        /// receive the replay's outputs.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port set by Set_Appserver and reused on every reconnect.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// The input is stored before the call, so even a login that fails is the one replayed on
        /// reconnect. A lost connection or a timeout does not throw: the method returns 1, sets
        /// p_data_out to 0 and puts the exception message in p_txtError, which InicializaServer
        /// relies on. The input must be an object array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError )
        {
            try
            {
                //guardar datos de login
                g_data_in = p_data_in;

                object[] DatosEntrada = (object[])p_data_in;
                object[] DatosSalida;

                int retorno = com.ProgramLogin(DatosEntrada, out DatosSalida, out p_txtError);

                p_data_out = DatosSalida;

                return retorno;
            }
            catch (FaultException ex)
            {   
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message; 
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

        /// <summary>
        /// DBNull input is sent as [""]; any other input must already be an object array. There is
        /// no reconnect: a lost connection and a timeout both report the inactivity message, and
        /// the channel is left as it is.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Parametros;
            if (!(pDataIN is DBNull))
            {
                Parametros = (object[])pDataIN;
            }
            else
            {
                Parametros = new object[1];
                Parametros[0] = "";
            }

            try
            {
                object[] pDatos;
                int retorno = com.Generic(Parametros, out pDatos);
                pDataOUT = pDatos;

                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
        }

        /// <summary>
        /// Returns the server's date and time. Failures are never retried and are reported with two
        /// spaces between the exception type name and the message.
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
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }            
        }

        /// <summary>
        /// Forwards the program code. A lost connection or a timeout is reported as inactivity
        /// without reconnecting.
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        /// <summary>
        /// pArrPrograma must be an object array. The array the server returns is passed back
        /// unchanged through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] Parametros = (object[])pArrPrograma;
                object[] pDatos;

                com.BuscarPathProgramaArreglo(Parametros, pStParams, pStTipUsua, pStCodUsua, out pDatos);

                pDataOUT = pDatos;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        /// <summary>
        /// The input must be an object array, and the server's int result is returned as is. There
        /// is no reconnect on failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] Parametros = (object[])pDataIN;
                return com.GenerarRMT(Parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        /// <summary>
        /// The input must be an object array. Like the other methods after Generic, it reports
        /// failures without rebuilding the channel.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] Parametros = (object[])pDataIN;
                com.AsignaEmpresa(Parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        /// <summary>
        /// On a lost connection it reconnects, logs in again and runs the request once more with
        /// the same input, so it may reach the server twice. On a timeout it reconnects but throws
        /// without repeating the request.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] Parametros = (object[])pDataIN;
                object[] pDatos;

                int retorno = com.EjecutarSQL(Parametros, out pDatos, out pStError);
                pDataOUT = pDatos;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] Parametros = (object[])pDataIN;
                object[] pDatos;

                int retorno = com.EjecutarSQL(Parametros, out pDatos, out pStError);
                pDataOUT = pDatos;
                return retorno;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        /// <summary>
        /// Has the standard event handler signature and an empty body, so invoking it has no
        /// effect.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted, because closing a faulted WCF channel throws. Otherwise it
        /// is closed normally so the server session ends. Nothing happens if Set_Appserver never
        /// ran.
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
                {
                    ((IClientChannel)com).Close();
                }
                
            }
        }
    }
}
