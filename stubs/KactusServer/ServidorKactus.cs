// Stand-in for the Kactus WCF application server (contract IKNMRPILAWCF), which is Kactus' whole
// back end. Plain SQLite in memory, one database per company, kept while the program runs.
// Started as: mono KactusServer.exe [port]   (default 8523, net.tcp://localhost:{port}/KNMRPILAWCF)
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNMRPILABD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IKNMRPILAWCF
    {
        static Dictionary<string, SqliteConnection> bases = new Dictionary<string, SqliteConnection>();
        string usuario;
        string empresa = "";
        int cambios;

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Abrir(puerto);
            Console.WriteLine("Servidor Kactus en el puerto " + puerto);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKactus));
            SerializadorArreglos.Aplicar(host.AddServiceEndpoint(typeof(IKNMRPILAWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNMRPILAWCF").Contract);
            host.Open();
            return host;
        }

        SqliteConnection Base()
        {
            if (usuario == null) { throw new FaultException("La sesión no ha hecho login: llame primero a ProgramLogin"); }
            lock (bases)
            {
                SqliteConnection db;
                if (!bases.TryGetValue(empresa, out db))
                {
                    db = new SqliteConnection("Data Source=:memory:");
                    db.Open();
                    new SqliteCommand("create table SALIDAS(PROGRAMA, USUARIO, FECHA); create table RMT(DATO); create table PROGRAMAS(CODIGO, PATH)", db).ExecuteNonQuery();
                    bases[empresa] = db;
                }
                return db;
            }
        }

        List<object[]> Ejecutar(string sql, IEnumerable<object> parametros)
        {
            SqliteConnection db = Base();
            List<object[]> filas = new List<object[]>();
            if (sql == "") { return filas; }
            lock (db)
            {
                SqliteCommand cmd = new SqliteCommand(sql, db);
                foreach (object p in parametros) { cmd.Parameters.Add(new SqliteParameter { Value = p ?? DBNull.Value }); }
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        object[] fila = new object[r.FieldCount];
                        r.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    cambios = r.RecordsAffected;
                }
            }
            return filas;
        }

        static object[] Parametros(object p)
        {
            object[] lista = p as object[] ?? new object[] { p };
            return lista.Length == 1 && "".Equals(lista[0]) ? new object[0] : lista;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string)) { pStError = "Usuario o clave vacíos"; return 1; }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Base();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Base();
            empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            try { pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>(); return 0; }
            catch (SqliteException ex) { pStError = ex.Message; return 1; }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            try { pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>(); return pDataOUT.Length; }
            catch (SqliteException ex) { throw new FaultException(ex.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("insert into SALIDAS values (?, ?, ?)", new object[] { pStCodProg, usuario, DateTime.Now });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            foreach (object dato in pDataIN) { Ejecutar("insert into RMT values (?)", new object[] { dato }); }
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(prog => Ejecutar("select PATH from PROGRAMAS where CODIGO = ?", new object[] { prog }).Select(f => f[0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams)).FirstOrDefault() ?? "").ToArray<object>();
        }

        public object AS_GetProviderNames()
        {
            return Ejecutar("select name from sqlite_master where type = 'table'", new object[0]).Select(f => f[0]).ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> filas = Ejecutar(CommandText == "" ? "select * from " + ProviderName : CommandText, Parametros(Params));
            object[] registros = (Count < 0 ? filas : filas.Take(Count)).ToArray<object>();
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                if (MaxErrors >= 0 && errores.Count > MaxErrors) { break; }
                try { Ejecutar("insert into " + ProviderName + " values (" + string.Join(", ", fila.Select(v => "?")) + ")", fila); }
                catch (SqliteException ex) { errores.Add(ex.Message); }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Ejecutar("pragma table_info(" + ProviderName + ")", new object[0]).Select(f => f[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object columna = ((object[])AS_GetParams(ProviderName, ref OwnerData))[0];
            return Ejecutar("select * from " + ProviderName + " where " + columna + " = ? limit 1", new object[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            object dueno = null;
            return Data.Select(item => AS_RowRequest(ProviderName, item, 0, ref dueno)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(CommandText, Parametros(Params));
            Params = cambios;
        }
    }
}
