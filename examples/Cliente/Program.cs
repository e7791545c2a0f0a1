/*
 * Command-line client that connects KNMRPILA to the given server and service, logs in, selects a
 * company, then prints the server date. It runs each argument after the fifth as SQL, printing
 * every row tab-separated, and finally lists the provider names. Login has to come before
 * AsignaEmpresa, because the server refuses every database call from a session that has not logged
 * in.
 */
using System;
using System.Linq;
using KNMRPILABD;

namespace Cliente
{
    // Hace la parte del programa Delphi que carga KNMRPILA por COM:
    // Cliente.exe SERVIDOR SERVICIO USUARIO CLAVE EMPRESA [SQL ...]
    class Program
    {
        static int Main(string[] args)
        {
            KNMRPILA kactus = new KNMRPILA();
            kactus.Set_Appserver(args[0], args[1]);
            object salida;
            string error;
            if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            kactus.AsignaEmpresa(new object[] { args[4] });
            Console.WriteLine(kactus.BuscarFechaServidor());
            foreach (string sql in args.Skip(5))
            {
                // A failing statement prints its error and the loop moves on to the next one, so
                // the exit code stays 0.
                if (kactus.EjecutarSQL(new object[] { sql }, out salida, out error) == 1) { Console.WriteLine(error); continue; }
                foreach (object[] fila in (object[])salida) { Console.WriteLine(string.Join("\t", fila)); }
            }
            Console.WriteLine(string.Join(", ", (object[])kactus.AS_GetProviderNames()));
            kactus.Dispose();
            return 0;
        }
    }
}
