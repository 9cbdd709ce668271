// Does the Delphi client's part, which COM would do (ProgId KNmRdeicBD.KNmRdeic):
// mono Cliente.exe HOST PORT USER PASSWORD PROVIDER [ROW...], each ROW "field;field;..."
using System;
using System.Linq;
using AppServerBridge;

namespace Cliente
{
    public static class Cliente
    {
        public static int Main(string[] args)
        {
            KNmRdeic servidor = new KNmRdeic();
            // Host and port go in as the raw text of the first two arguments, so at least five
            // arguments are needed before the provider name is read.
            servidor.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            // A result of 1 means the login was refused, and error holds the server's text; the
            // client prints it and exits with 1.
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                servidor.Dispose();
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());

            object ownerData = null;
            int errores;
            // Each argument after the fifth becomes one row of strings, e.g. "1;Ana" gives
            // {"1","Ana"}, and the rows together form the object[] Delta.
            object[] filas = args.Skip(5).Select(fila => (object)fila.Split(';').Cast<object>().ToArray()).ToArray();
            servidor.AS_ApplyUpdates(args[4], filas, 0, out errores, ref ownerData);

            // DBNull.Value stands for "no parameters".
            object parametros = DBNull.Value;
            int registros;
            // Each returned row is an object[] whose fields are joined back with ';'.
            foreach (object[] registro in (object[])servidor.AS_GetRecords(args[4], 0, out registros, 0, "", ref parametros, ref ownerData))
                Console.WriteLine(string.Join(";", registro));

            servidor.Dispose();
            return 0;
        }
    }
}
