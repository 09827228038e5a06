/*
 * COM-visible contract that COM clients call. KBeProfa implements it by forwarding each method,
 * such as ProgramLogin, Generic and EjecutarSQL, to a WCF service. The Guid attribute fixes the
 * interface's COM identity.
 */
using System;
using System.Runtime.InteropServices;

namespace KBeProfaBD
{
	[ComVisible(true)]
	[Guid("9CEF09D4-4CFD-4F77-9980-148F38086585")]
	public interface IKBeProfa
	{
		void Set_Appserver(string valueA, string valueB);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void  AsignaEmpresa (object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
