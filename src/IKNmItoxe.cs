/*
 * Declares the COM-visible contract, under a fixed GUID, that COM clients use to set the server
 * address, log in and call server operations. Arguments and outputs are typed as object so COM
 * variants pass through, and the implementing class casts them to the arrays its service contract
 * expects.
 */
using System;
using System.Runtime.InteropServices;
using KNmItoxeBD.ServiceReference;

namespace KNmItoxeBD
{
    [ComVisible(true)]
    [Guid("3C65F2AB-9809-4F8C-BA7E-85AA9A4FF696")]
    public interface IKNmItoxe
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

        int procesar(object pDataIn, out object pDataOut, out string pStError);

        int progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
