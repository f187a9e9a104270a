/*
 * COM-visible contract that COM clients bind to. It covers setting the server address, logging in,
 * and the date, SQL, company and program-path operations, which take variant-style object
 * arguments and return results through out parameters.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmResoxBD
{
    [ComVisible(true)]
    [Guid("5705D15B-37B1-4EFC-9C0B-5E10ACF8FA41")]

    public interface IKNmResox
    {
        void Set_Appserver(String host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
