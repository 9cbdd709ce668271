/*
 * xUnit tests that drive AppServerBridge.KNmRdeic against an AppServer host opened in the same
 * process on a free loopback port, with user ana and password secreta. xUnit builds a new instance
 * for each test, so every test gets its own host from the constructor, and Dispose closes it. The
 * host keeps users, providers, Salidas and Empresa in static fields, so this data is shared
 * between tests and survives restarts. For that reason each test uses its own provider names and
 * checks shared data with Contains. Failed calls reach the test as a COMException whose message
 * carries the server's fault text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerBridge;
using Xunit;

namespace KNmRdeicBD.Tests
{
    // Drives KNmRdeic as the Delphi client does, against the application-server stand-in hosted in-process.
    public class KNmRdeicTests : IDisposable
    {
        private readonly int g_puerto;
        private ServiceHost g_host;

        public KNmRdeicTests()
        {
            // Binding to port 0 makes the OS choose a free port; the listener is stopped so the
            // host can bind that same number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            g_puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // Registers ana with password secreta; Abre takes the text after the first '=' as the
            // password.
            g_host = AppServer.AppServer.Abre(g_puerto, "ana=secreta");
        }

        public void Dispose()
        {
            g_host.Close();
        }

        // Cierra el servidor y lo abre de nuevo en el mismo puerto: las sesiones abiertas se pierden.
        private void ReiniciaServidor()
        {
            // The new host has no sessions, so every KNmRdeic that logged in before the restart
            // has lost its session.
            g_host.Close();
            // No users are passed, but ana is still accepted, because the host's user table is
            // static and keeps the entry from the constructor.
            g_host = AppServer.AppServer.Abre(g_puerto);
        }

        /// <summary>
        /// Not logged in, so any call other than ProgramLogin is faulted by the server with "Sesion
        /// sin ProgramLogin".
        /// </summary>
        private KNmRdeic Nuevo()
        {
            KNmRdeic servidor = new KNmRdeic();
            servidor.Set_Appserver("localhost", g_puerto.ToString());
            return servidor;
        }

        private KNmRdeic Conecta()
        {
            KNmRdeic servidor = Nuevo();
            object datos;
            string error;
            // The return value is not checked; the tests that use this rely on ana/secreta being
            // accepted.
            servidor.ProgramLogin(new object[] { "ana", "secreta" }, out datos, out error);
            return servidor;
        }

        private static object[] Filas(KNmRdeic pServidor, string pProveedor, int pCount, out int pRecsOut)
        {
            object parametros = DBNull.Value;
            object ownerData = null;
            // CommandText is null and Params is DBNull.Value. A pCount of 0 returns every row, and
            // a value above 0 returns the first pCount rows.
            return (object[])pServidor.AS_GetRecords(pProveedor, pCount, out pRecsOut, 0, null, ref parametros, ref ownerData);
        }

        private static object Agrega(KNmRdeic pServidor, string pProveedor, params object[] pFilas)
        {
            object ownerData = null;
            int errores;
            // Each element of pFilas is one row, and the params array itself is sent as the Delta.
            return pServidor.AS_ApplyUpdates(pProveedor, pFilas, 0, out errores, ref ownerData);
        }

        [Fact]
        public void SetAppserverYProgramLoginEntranAlServidor()
        {
            KNmRdeic servidor = Nuevo();
            object datos;
            string error;

            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana", "secreta" }, out datos, out error));
            Assert.Equal(new object[] { "Usuario ana" }, datos);
        }

        [Fact]
        public void LoginRechazadoDevuelveUnoYLasLlamadasSinLoginLlevanElTextoDelServidor()
        {
            KNmRdeic servidor = Nuevo();
            object datos;
            string error;

            Assert.Equal(1, servidor.ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Contains("Sesion sin ProgramLogin", Assert.Throws<COMException>(() => servidor.BuscarFechaServidor()).Message);
            // Uses a freshly logged-in object, since servidor's login was refused. "ninguno" never
            // receives rows, so the provider is unknown.
            Assert.Contains("Proveedor desconocido", Assert.Throws<COMException>(() => Filas(Conecta(), "ninguno", 0, out _)).Message);
            servidor = Conecta();
            ReiniciaServidor();
            // Even with the right password, the test expects 1 from an object whose session was
            // dropped by the restart.
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "ana", "secreta" }, out datos, out error));
        }

        [Fact]
        public void AS_ApplyUpdatesAgregaLasFilasYDevuelveDBNull()
        {
            KNmRdeic servidor = Conecta();
            int registros;

            // The server answers null, and the test expects KNmRdeic to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Agrega(servidor, "agregados", new object[] { 1, "Ana" }, new object[] { 2, "Luis" }));
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, Filas(servidor, "agregados", 0, out registros));
        }

        [Fact]
        public void AS_GetRecordsLeeLasFilasConParamsDBNullOArreglo()
        {
            KNmRdeic servidor = Conecta();
            Agrega(servidor, "leidos", new object[] { 1 }, new object[] { 2 }, new object[] { 3 });
            int registros;
            object parametros = new object[] { "a", 1 };
            object ownerData = null;

            // With three rows stored, a Count of 2 gives the first two, and RecsOut is 2.
            Assert.Equal(new object[] { new object[] { 1 }, new object[] { 2 } }, Filas(servidor, "leidos", 2, out registros));
            Assert.Equal(2, registros);
            Assert.Equal(3, ((object[])servidor.AS_GetRecords("leidos", 0, out registros, 0, "", ref parametros, ref ownerData)).Length);
            // Params sent as an object[] is expected to come back as an empty string.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_GetProviderNamesNombraLosProveedores()
        {
            KNmRdeic servidor = Conecta();
            Agrega(servidor, "uno", new object[] { 1 });
            Agrega(servidor, "dos", new object[] { 2 });

            // Providers added by other tests can appear in this list too, so the names are checked
            // with Contains rather than an exact list.
            string[] nombres = ((string)servidor.AS_GetProviderNames()).Split(',');

            Assert.Contains("uno", nombres);
            Assert.Contains("dos", nombres);
        }

        [Fact]
        public void AS_GetParamsLlegaAlProveedor()
        {
            object ownerData = "dueno";

            // The server answers {ProviderName, OwnerData}, so the OwnerData sent in comes back as
            // the second element.
            Assert.Equal(new object[] { "clientes", "dueno" }, Conecta().AS_GetParams("clientes", ref ownerData));
        }

        [Fact]
        public void AS_RowRequestEnviaLaFila()
        {
            object ownerData = null;

            Assert.Equal(new object[] { 1, "Ana" }, Conecta().AS_RowRequest("clientes", new object[] { 1, "Ana" }, 0, ref ownerData));
        }

        [Fact]
        public void AS_DataRequestEnviaLosDatosYDBNullComoVacio()
        {
            KNmRdeic servidor = Conecta();

            Assert.Equal(new object[] { 1, "x" }, servidor.AS_DataRequest("clientes", new object[] { 1, "x" }));
            // The test expects DBNull data to reach the server as {""}.
            Assert.Equal(new object[] { "" }, servidor.AS_DataRequest("clientes", DBNull.Value));
        }

        [Fact]
        public void AS_ExecuteEnviaElComando()
        {
            object parametros = new object[] { 1, 2 };
            object ownerData = null;

            Conecta().AS_Execute("clientes", "borrar", ref parametros, ref ownerData);
            // The server sets OwnerData to {provider, command, Params}, and it reaches the caller
            // through the ref argument.
            Assert.Equal(new object[] { "clientes", "borrar", new object[] { 1, 2 } }, ownerData);
        }

        [Fact]
        public void GenericEnviaYRecibeLosDatos()
        {
            object datos;

            Assert.Equal(2, Conecta().Generic(new object[] { 1, "a" }, out datos));
            Assert.Equal(new object[] { 1, "a" }, datos);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFechaDelServidor()
        {
            // The host shares the test's clock, so a one-minute window on each side is enough.
            Assert.InRange(Conecta().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRegistraLaSalida()
        {
            Conecta().ActualizarSalidas("PRG01");

            // Salidas is a static list of the in-process host, so the test can read it directly.
            Assert.Contains("PRG01", AppServer.AppServer.Salidas);
        }

        [Fact]
        public void BuscarPathProgramaArregloEnviaProgramasYUsuario()
        {
            object rutas;

            Conecta().BuscarPathProgramaArreglo(new object[] { "A", "B" }, "p", "t", "u", out rutas);
            // The server appends pStParams, pStTipUsua and pStCodUsua after the program array.
            Assert.Equal(new object[] { "A", "B", "p", "t", "u" }, rutas);
        }

        [Fact]
        public void GenerarRMTEnviaLosDatos()
        {
            Assert.Equal(3, Conecta().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresaEnviaLaEmpresa()
        {
            Conecta().AsignaEmpresa(new object[] { "01", "Central" });

            // Empresa is static on the host and holds the last array assigned.
            Assert.Equal(new object[] { "01", "Central" }, AppServer.AppServer.Empresa);
        }

        [Fact]
        public void EjecutarSQLEnviaYRecibeLosDatos()
        {
            object datos;
            string error;

            Assert.Equal(2, Conecta().EjecutarSQL(new object[] { "select 1", 2 }, out datos, out error));
            Assert.Equal(new object[] { "select 1", 2 }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void TrasPerderLaSesionReconectaYEntraDeNuevoODevuelveInactividad()
        {
            KNmRdeic servidor = Conecta();
            // The rows are stored in the host's static providers, so they survive
            // ReiniciaServidor.
            Agrega(servidor, "reconexion", new object[] { 1 }, new object[] { 2 });
            ReiniciaServidor();
            int registros;
            object datos;
            string error;

            // After the first restart, the read is expected to succeed with both rows.
            Assert.Equal(2, Filas(servidor, "reconexion", 0, out registros).Length);
            ReiniciaServidor();
            // After a second restart, the call is expected to fail with the inactivity text
            // instead.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "select 1" }, out datos, out error)).Message);
            ReiniciaServidor();
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => Agrega(servidor, "reconexion", new object[] { 3 })).Message);
            // The failed Agrega added nothing, so two rows remain, and this read is expected to
            // succeed.
            Assert.Equal(2, Filas(servidor, "reconexion", 0, out registros).Length);
            ReiniciaServidor();
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => servidor.Generic(new object[] { 1 }, out datos)).Message);
        }

        [Fact]
        public void DisposeLiberaLaConexion()
        {
            KNmRdeic servidor = Conecta();
            servidor.Dispose();

            // After Dispose, any call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }
    }
}
