// Does a Delphi DataSnap client's part: Cliente.exe HOST PUERTO USUARIO CLAVE [EMPRESA]
using System;
using KBeProfaBD;

namespace Cliente
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (KBeProfa appServer = new KBeProfa())
            {
                // args[0] is the host and args[1] the port; with fewer than four arguments an
                // IndexOutOfRangeException is thrown before anything is sent.
                appServer.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // A non-zero result means the server refused the login, and error then holds its
                // message.
                if (appServer.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
                {
                    Console.WriteLine("Error: " + error);
                    return 1;
                }
                Console.WriteLine("Usuario: " + string.Join(" - ", (object[])datos));
                // Without a fifth argument the session works in company 01.
                appServer.AsignaEmpresa(new object[] { args.Length > 4 ? args[4] : "01" });
                Console.WriteLine("Proveedores:\n" + appServer.AS_GetProviderNames());
                int registros;
                // DBNull.Value stands for no parameters; the tests expect it to come back as an
                // empty value.
                object parametros = DBNull.Value;
                object ownerData = null;
                Console.WriteLine("empresas:\n" + appServer.AS_GetRecords("empresas", -1, out registros, 0, null, ref parametros, ref ownerData));
                Console.WriteLine("Fecha del servidor: " + appServer.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
