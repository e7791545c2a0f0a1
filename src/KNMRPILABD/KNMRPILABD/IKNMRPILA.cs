/*
 * Declares the COM-visible contract that KNMRPILA implements: a call that picks the server and
 * service, then login, generic data exchange, server date lookup, SQL execution and related
 * operations. Every array-shaped argument travels as an untyped Object so COM callers can pass
 * variants.
 */
using System;
using System.ServiceModel;
using KNMRPILABD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNMRPILABD
{
    [Guid("641CBABF-85B8-4C73-9965-A8A62674145C")]
    [ComVisible(true)]

    public interface IKNMRPILA
    {
        void Set_Appserver(string servidor, string servicio);
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        Int32 Generic(System.Object pDataIN, out System.Object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(System.String pStCodProg);
        void BuscarPathProgramaArreglo(System.Object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out System.Object pDataOUT);
        Int32 GenerarRMT(System.Object pDataIN);
        void AsignaEmpresa(System.Object pDataIN);
        Int32 EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out System.String pStError);
    }

}
