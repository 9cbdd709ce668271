// Stand-in for the application server's IKNmRdeicWCF service, which cannot be had here: it hosts the project's
// contract AppServerBridge.ServiceReference.IAppServerWcf on net.tcp://localhost:PORT/KNmRdeicWCF.
// Start: mono AppServer.exe PORT USER=PASSWORD... ; it runs until it is stopped.
// - ProgramLogin({user, password}): 0 and {"Usuario " + user} for a pair it was started with; else 1 and an error text.
//   Any other call of a session that has not logged in is a fault.
// - Providers live in memory for all sessions: AS_ApplyUpdates adds the rows of Delta (an object[] of rows) and
//   answers null; AS_GetRecords answers the provider's rows (the first Count when Count > 0), RecsOut their number;
//   AS_GetProviderNames answers the names of the providers with rows, joined by ","; an unknown provider is a fault.
// - AS_DataRequest answers Data; AS_RowRequest answers Row; AS_GetParams answers {ProviderName, OwnerData};
//   AS_Execute sets OwnerData to {ProviderName, CommandText, Params}; Generic and EjecutarSQL answer pDataIN in
//   pDataOUT and return its length; GenerarRMT returns pDataIN's length; BuscarPathProgramaArreglo answers
//   pArrPrograma followed by pStParams, pStTipUsua and pStCodUsua; BuscarFechaServidor answers the server's clock;
//   ActualizarSalidas adds pStCodProg to Salidas and AsignaEmpresa keeps pDataIN in Empresa.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AppServerBridge.ServiceReference;
using KactusDiscovery;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IAppServerWcf
    {
        private static readonly Dictionary<string, string> g_usuarios = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<object>> g_proveedores = new Dictionary<string, List<object>>();
        public static readonly List<string> Salidas = new List<string>();
        public static object[] Empresa;

        private string g_usuario;

        public static ServiceHost Abre(int pPuerto, params string[] pUsuarios)
        {
            foreach (string usuario in pUsuarios)
                g_usuarios[usuario.Split('=')[0]] = usuario.Substring(usuario.IndexOf('=') + 1);

            ServiceHost host = new ServiceHost(typeof(AppServer));
            TiposConocidos.Asigna(host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + pPuerto + "/KNmRdeicWCF"));
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Abre(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("AppServer (stand-in) en net.tcp://localhost:" + args[0] + "/KNmRdeicWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        private void Valida()
        {
            if (g_usuario == null)
                throw new FaultException("Sesion sin ProgramLogin");
        }

        private static List<object> Proveedor(string pNombre)
        {
            if (!g_proveedores.ContainsKey(pNombre))
                throw new FaultException("Proveedor desconocido: " + pNombre);
            return g_proveedores[pNombre];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (pDataIN.Length == 2 && g_usuarios.TryGetValue(pDataIN[0] as string ?? "", out clave) && clave.Equals(pDataIN[1]))
            {
                g_usuario = (string)pDataIN[0];
                pDataOUT = new object[] { "Usuario " + g_usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Valida();
            lock (g_proveedores)
            {
                if (!g_proveedores.ContainsKey(ProviderName))
                    g_proveedores[ProviderName] = new List<object>();
                g_proveedores[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Valida();
            lock (g_proveedores)
            {
                List<object> filas = Proveedor(ProviderName);
                object[] retorno = (Count > 0 ? filas.Take(Count) : filas).ToArray();
                RecsOut = retorno.Length;
                return retorno;
            }
        }

        public object AS_GetProviderNames()
        {
            Valida();
            lock (g_proveedores)
                return string.Join(",", g_proveedores.Keys);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Valida();
            return Data;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Valida();
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Valida();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Valida();
            OwnerData = new object[] { ProviderName, CommandText, Params };
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Valida();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Valida();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Valida();
            lock (Salidas)
                Salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Valida();
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Valida();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Valida();
            Empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Valida();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
