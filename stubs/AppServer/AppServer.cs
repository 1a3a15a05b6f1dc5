// Plain stand-in for the application server behind IKNmItoxeWCF. The real server is a whole
// application server and is not rebuilt here: this one keeps provider records in memory, runs no
// SQL and writes to its console what the real one would send on, so that KNmItoxe can be run and
// tested. Start: AppServer.exe PORT USER PASSWORD.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmItoxeBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Hosts AppServerService at net.tcp://localhost:PORT/IKNmItoxeWCF and holds what all of its
    /// sessions share: the user that may log in, the providers' records and the processes.
    /// </summary>
    public class AppServerHost : ServiceHost
    {
        public string User;
        public string Password;
        public Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();
        public int Processes;

        private AppServerHost(int port, string user, string password)
            : base(typeof(AppServerService))
        {
            User = user;
            Password = password;
            AddServiceEndpoint(typeof(IKNmItoxeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmItoxeWCF");
        }

        /// <summary>
        /// Opens the server on the port; it serves until it is closed.
        /// </summary>
        public static AppServerHost Start(int port, string user, string password)
        {
            AppServerHost host = new AppServerHost(port, user, password);

            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("AppServer escuchando en net.tcp://localhost:" + args[0] + "/IKNmItoxeWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// One instance per client session. Every answer comes from what this server was sent.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmItoxeWCF
    {
        private string user;
        private string company = "";

        private AppServerHost Server
        {
            get { return (AppServerHost)OperationContext.Current.Host; }
        }

        /// <summary>
        /// The records of a provider that was given records, for a logged-in session.
        /// </summary>
        private List<string> Records(string ProviderName)
        {
            List<string> records;

            CheckLogin();
            if (!Server.Providers.TryGetValue(ProviderName, out records))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return records;
        }

        private void CheckLogin()
        {
            if (user == null)
                throw new FaultException("Sesión no iniciada");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (Server)
            {
                if (!Server.Providers.ContainsKey(ProviderName))
                    Server.Providers[ProviderName] = new List<string>();
                Server.Providers[ProviderName].AddRange(((string)Delta).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string text = Convert.ToString(Params[0]);

            lock (Server)
            {
                List<string> found = Records(ProviderName).Where(r => r.Contains(text)).ToList();

                if (Count != -1 && found.Count > Count)
                    found = found.GetRange(0, Count);
                RecsOut = found.Count;
                return string.Join("\n", found);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string text = Convert.ToString(Data[0]);

            lock (Server)
            {
                return Records(ProviderName).Count(r => r.Contains(text));
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Server)
            {
                return string.Join(",", Server.Providers.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Server)
            {
                return Records(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Server)
            {
                return Records(ProviderName)[Convert.ToInt32(Row)];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Server)
            {
                Params = Records(ProviderName).RemoveAll(r => r.Contains(CommandText));
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Convert.ToString(pDataIN[0]) == Server.User && Convert.ToString(pDataIN[1]) == Server.Password)
            {
                user = Server.User;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Console.WriteLine("Salida " + pStCodProg + " " + user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)(company + "/" + code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            Console.WriteLine(string.Join(" ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            CheckLogin();
            pDataOut = new object[] { Interlocked.Increment(ref Server.Processes) };
            pStError = "";
            return 0;
        }

        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            int number;

            CheckLogin();
            number = Convert.ToInt32(pDataIn[0]);
            if (number < 1 || number > Server.Processes)
            {
                pDataOut = new object[0];
                pStError = "Proceso desconocido";
                return 1;
            }
            pDataOut = new object[] { number, 100 };
            pStError = "";
            return 0;
        }
    }
}
