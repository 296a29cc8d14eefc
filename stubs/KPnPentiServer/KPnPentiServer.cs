// Stand-in for the application server behind IKPnPentiWCF (the product's own server, with its
// database and business rules, is not rebuilt). It serves the library's contract over net.tcp and
// answers each call from what it received: a login keeps the user for the session, the providers
// are the names given at its start, and the other calls echo their input with the session's user
// and company in front. It prints one line for each call. It executes no SQL.
namespace KPnPentiServer
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using KactusDiscovery;
    using KPnPentiBD.ServiceReference;

    // Mono sends a FaultException's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KPnPentiWCF : IKPnPentiWCF
    {
        private static string[] proveedores = new string[0];
        private string usuario;
        private object[] empresa;

        // mono KPnPentiServer.exe PORT SERVICE PROVIDER...
        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]), args[1], args.Skip(2).ToArray());
            Console.WriteLine("KPnPentiServer en net.tcp://127.0.0.1:" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto, string servicio, params string[] nombres)
        {
            proveedores = nombres;
            ServiceHost host = new ServiceHost(typeof(KPnPentiWCF));
            // Mono listens on every address for "localhost", so the loopback address is named.
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKPnPentiWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/" + servicio).Contract);
            host.Open();
            return host;
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null) return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            return valor == null ? "null" : valor.ToString();
        }

        // Prints the call; outside a logged-in session it is refused. Returns the session's user
        // and company followed by the values received.
        private object[] Recibe(string operacion, params object[] valores)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", valores.Select(Texto)) + ")");
            if (usuario == null)
                throw new FaultException(operacion + ": la sesión no ha iniciado ProgramLogin");
            return new object[] { usuario, empresa }.Concat(valores).ToArray();
        }

        private object[] RecibeAS(string operacion, string ProviderName, params object[] valores)
        {
            object[] eco = Recibe(operacion, new object[] { ProviderName }.Concat(valores).ToArray());
            if (!proveedores.Contains(ProviderName))
                throw new FaultException(operacion + ": proveedor desconocido " + ProviderName);
            return eco;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RecibeAS("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] eco = RecibeAS("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return eco;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return RecibeAS("AS_DataRequest", ProviderName, (object)Data);
        }

        public object AS_GetProviderNames()
        {
            Recibe("AS_GetProviderNames");
            return proveedores.Cast<object>().ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return RecibeAS("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return RecibeAS("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = RecibeAS("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Texto(pDataIN) + ")");
            string usuarioIN = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(usuarioIN))
            {
                pStError = "ProgramLogin: usuario no informado";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Recibe("Generic", pDataIN);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibe("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibe("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Recibe("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibe("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibe("AsignaEmpresa", pDataIN);
            empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = Recibe("EjecutarSQL", pDataIN);
            pStError = "";
            return 0;
        }
    }
}
