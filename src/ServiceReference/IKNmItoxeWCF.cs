using System;
using System.ServiceModel;

namespace KNmItoxeBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmItoxeWCF", SessionMode = SessionMode.Required)]
    public interface IKNmItoxeWCF
    {
        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmItoxeWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmItoxeWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmItoxeWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmItoxeWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmItoxeWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmItoxeWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/AS_Execute", ReplyAction = "http://kactus/IKNmItoxeWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmItoxeWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/Generic", ReplyAction = "http://kactus/IKNmItoxeWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmItoxeWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmItoxeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmItoxeWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmItoxeWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmItoxeWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmItoxeWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/procesar", ReplyAction = "http://kactus/IKNmItoxeWCF/procesarResponse")]
        [ServiceKnownType(typeof(object[]))]
        int procesar(object[] pDataIn, out object[] pDataOut, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmItoxeWCF/progreso", ReplyAction = "http://kactus/IKNmItoxeWCF/progresoResponse")]
        [ServiceKnownType(typeof(object[]))]
        int progreso(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
