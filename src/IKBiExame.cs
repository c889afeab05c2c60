/*
 * COM-visible contract, with a fixed GUID, for the calls that KBiExame exposes to COM clients
 * beside Midas.IAppServer: choosing the server, logging in, and sending data, SQL and named
 * functions to it.
 */
using System;
using System.Runtime.InteropServices;


namespace KBiExameBD
{
	[Guid("6101A58A-F8BF-4726-9931-FF3982FCF6BB")]
	[ComVisible(true)]
	public interface IKBiExame
	{
		/// <summary>
		/// Creates the channel that the other members use, so it is called first.
		/// </summary>
		void Set_Appserver(string servidor, string puerto);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
		int ExecRemoteFunction(string FunctionName, object pDataIn, out object pDataOut, out string pStError);
	}
}
