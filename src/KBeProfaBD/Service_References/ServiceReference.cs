using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KBeProfaBD.ServiceReference
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(ConfigurationName="ServiceReference.IKBeProfaWCF", Namespace="http://kactus", SessionMode=SessionMode.Required)]
	public interface IKBeProfaWCF
	{
		[OperationContract(Action="http://kactus/IKBeProfaWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBeProfaWCF/AS_ApplyUpdatesResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/AS_GetRecords", ReplyAction="http://kactus/IKBeProfaWCF/AS_GetRecordsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/AS_DataRequest", ReplyAction="http://kactus/IKBeProfaWCF/AS_DataRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBeProfaWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();

		[OperationContract(Action="http://kactus/IKBeProfaWCF/AS_GetParams", ReplyAction="http://kactus/IKBeProfaWCF/AS_GetParamsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/AS_RowRequest", ReplyAction="http://kactus/IKBeProfaWCF/AS_RowRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/AS_Execute", ReplyAction="http://kactus/IKBeProfaWCF/AS_ExecuteResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/ProgramLogin", ReplyAction="http://kactus/IKBeProfaWCF/ProgramLoginResponse")]
		[ServiceKnownType(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/Generic", ReplyAction="http://kactus/IKBeProfaWCF/GenericResponse")]
		[ServiceKnownType(typeof(object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBeProfaWCF/BuscarFechaServidorResponse")]
		DateTime BuscarFechaServidor();
		[OperationContract(Action="http://kactus/IKBeProfaWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBeProfaWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBeProfaWCF/BuscarPathProgramaArregloResponse")]
		[ServiceKnownType(typeof(object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/GenerarRMT", ReplyAction="http://kactus/IKBeProfaWCF/GenerarRMTResponse")]
		[ServiceKnownType(typeof(object[]))]
		int GenerarRMT(object[] pDataIN);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBeProfaWCF/AsignaEmpresaResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);

		[OperationContract(Action="http://kactus/IKBeProfaWCF/EjecutarSQL", ReplyAction="http://kactus/IKBeProfaWCF/EjecutarSQLResponse")]
		[ServiceKnownType(typeof(object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
	}
}
