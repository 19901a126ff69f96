// Stand-in for the application server, a whole host program with its database that is not rebuilt
// here. It hosts IKNmPlaudWCF over net.tcp so that KNmPlaud's calls run, and computes each answer
// from what it received. It runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPlaudBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPlaudWCF : IKNmPlaudWCF
    {
        private string user;
        private string company = "";
        private List<string> exited = new List<string>();
        private List<string> providers = new List<string>();

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmPlaudWCF));
            host.AddServiceEndpoint(typeof(IKNmPlaudWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmPlaudWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            ServiceHost host = Open(port);
            Console.WriteLine("Servidor de prueba escuchando en net.tcp://localhost:" + port + "/KNmPlaudWCF (Enter para terminar)");
            Console.ReadLine();
            host.Close();
        }

        private static string Text(object value)
        {
            if (value == null)
                return "null";
            object[] values = value as object[];
            return values == null ? Convert.ToString(value) : "{" + string.Join(",", values.Select(v => "'" + Text(v) + "'")) + "}";
        }

        // Prints the call and refuses it unless the session has logged in.
        private void Received(string operation, string provider, params object[] values)
        {
            Console.WriteLine(operation + " [" + user + "] " + Text(values));
            if (user == null)
                throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
            if (provider != null && !providers.Contains(provider))
                providers.Add(provider);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin [" + user + "] " + Text(pDataIN));
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o contraseña vacíos";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName, ProviderName, Delta, MaxErrors, OwnerData);
            byte[] bytes = Delta as byte[];
            ErrorCount = 0;
            OwnerData = "Proveedor " + ProviderName + ", Delta de " + (bytes != null ? bytes.Length : Text(Delta).Length);
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName, ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Count;
            return ProviderName + "|" + Text(CommandText) + "|" + Text(Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName, ProviderName, Data);
            return ProviderName + "|" + Text(Data);
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames", null);
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName, ProviderName, OwnerData);
            return "Parámetros de " + ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName, ProviderName, Row, RequestType, OwnerData);
            return ProviderName + "|" + Text(Row) + "|" + RequestType;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", ProviderName, ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Received("Generic", null, pDataIN);
            pDataOUT = new object[] { user, company, string.Join(",", exited) }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor", null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", null, pStCodProg);
            exited.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", null, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(codigo => (object)(codigo + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", null, pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", null, pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("EjecutarSQL", null, pDataIN);
            string sql = Convert.ToString(pDataIN[0]);
            if (sql == "")
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = new object[] { sql, pDataIN.Length - 1 };
            pStError = "";
            return 0;
        }
    }
}
