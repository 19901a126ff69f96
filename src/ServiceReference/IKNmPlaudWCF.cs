using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmPlaudBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPlaudWCF", SessionMode = SessionMode.Required)]
    public interface IKNmPlaudWCF
    {
        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPlaudWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPlaudWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPlaudWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPlaudWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPlaudWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPlaudWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPlaudWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPlaudWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/Generic", ReplyAction = "http://kactus/IKNmPlaudWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPlaudWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPlaudWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPlaudWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPlaudWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPlaudWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPlaudWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPlaudWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError); 
        
    }
}
