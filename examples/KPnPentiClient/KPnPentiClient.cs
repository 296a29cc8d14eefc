// Does the part of the MIDAS client program that hosts the library: creates KPnPenti, connects and
// logs in, asks the server's date, the provider names and the records of the first provider.
namespace KPnPentiClient
{
    using System;
    using System.Linq;
    using KPnPentiBD;

    public static class Program
    {
        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null) return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            return valor == null ? "null" : valor.ToString();
        }

        // mono KPnPentiClient.exe ADDRESS SERVICE USER PASSWORD
        public static int Main(string[] args)
        {
            using (KPnPenti kpnpenti = new KPnPenti())
            {
                kpnpenti.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                if (kpnpenti.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine("Login rechazado: " + error);
                    return 1;
                }
                Console.WriteLine("Login: " + Texto(datos));
                Console.WriteLine("Fecha del servidor: " + kpnpenti.BuscarFechaServidor());

                Midas.IAppServer appServer = kpnpenti;
                object[] proveedores = (object[])appServer.AS_GetProviderNames();
                Console.WriteLine("Proveedores: " + Texto(proveedores));
                int recsOut;
                object parametros = DBNull.Value, ownerData = null;
                object registros = appServer.AS_GetRecords((string)proveedores[0], -1, out recsOut, 0, "", ref parametros, ref ownerData);
                Console.WriteLine("Registros de " + proveedores[0] + ": " + Texto(registros));
                return 0;
            }
        }
    }
}
