/*
 * Declares the COM-visible contract for the bridge class. Parameters and outputs are typed as
 * object so COM callers can pass variant arrays, which the implementing class casts to object
 * arrays before forwarding them.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmParpuBD
{
    [ComVisible(true)]
    [Guid("0DD841A7-6509-427A-9D28-D1BEB0B66B9B")]
    public interface IKNmParpu
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
