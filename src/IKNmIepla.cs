/*
 * Declares the COM interface, with a fixed GUID, through which COM clients reach the service
 * wrapper; array arguments are typed object so COM variants can pass through, and the implementing
 * class casts them to the arrays the service expects.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmIeplaBD
{
    [ComVisible(true)]
    [Guid("57DDACF5-C3A7-40A7-8D3B-3676E3483D68")]
    public interface IKNmIepla
    {
        void Set_Appserver(string valueA, string valueB);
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
