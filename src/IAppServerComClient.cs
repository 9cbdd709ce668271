/*
 * Declares the COM-visible contract through which COM clients point the bridge at a server and
 * call its login, generic, date, program-path, report, company and SQL operations.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace AppServerBridge
{
    [ComVisible(true)]
    [Guid("fdd084c1-5e3f-44ca-be8f-c64f69b87968")]
    public interface IAppServerComClient
    {
        void Set_Appserver(string pServidor, string pPuerto);

        /// <summary>
        /// Returns an int status; the implementing class treats 1 as a failed login and puts the
        /// reason in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError );

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
   
}
