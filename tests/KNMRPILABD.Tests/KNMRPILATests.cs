/*
 * xUnit tests that drive the KNMRPILA client against ServidorKactus. For most cases the server is
 * hosted in this process; for server-loss cases it runs as a separate mono process that can be
 * killed and restarted. xUnit builds a new instance for each test, so every test gets its own
 * client and host, and Dispose closes both and kills any child process. Tests log in with Entrar
 * and run SQL through Sql, which fails the test on any nonzero result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusServer;
using Xunit;

namespace KNMRPILABD.Tests
{
    public class KNMRPILATests : IDisposable
    {
        static int puerto = PuertoLibre();
        ServiceHost host = ServidorKactus.Abrir(puerto);
        KNMRPILA kactus = new KNMRPILA();
        Process servidor;
        object dueno = null;

        public KNMRPILATests()
        {
            kactus.Set_Appserver("localhost:" + puerto, "KNMRPILAWCF");
        }

        public void Dispose()
        {
            kactus.Dispose();
            host.Close();
            if (servidor != null) { servidor.Kill(); }
        }

        /// <summary>
        /// Binding to port 0 makes the OS assign a free loopback port. The listener is stopped at
        /// once, so a host can bind that number afterwards.
        /// </summary>
        static int PuertoLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int libre = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return libre;
        }

        void ReiniciarServidor(int puertoProceso)
        {
            // Waiting for exit lets the old process release the port before the new one binds the
            // same number.
            if (servidor != null) { servidor.Kill(); servidor.WaitForExit(); }
            servidor = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KactusServer.exe") + "\" " + puertoProceso) { UseShellExecute = false, RedirectStandardOutput = true });
            // This blocks until the server prints its first line. Its Main writes that line only
            // after the host is open, so the calls that follow find it listening.
            servidor.StandardOutput.ReadLine();
        }

        void Entrar()
        {
            object salida;
            string error;
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ADMIN", "clave" }, out salida, out error));
            // A fresh GUID company gives each test its own empty in-memory database, because the
            // server keeps its databases in a static dictionary that every in-process host in the
            // run shares.
            kactus.AsignaEmpresa(new object[] { Guid.NewGuid().ToString() });
        }

        object[] Sql(string sql, params object[] parametros)
        {
            object salida;
            string error;
            // The SQL text goes first in pDataIN and the parameters follow it, since the server
            // binds pDataIN.Skip(1) to the ? placeholders.
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { sql }.Concat(parametros).ToArray(), out salida, out error));
            return (object[])salida;
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaVacioOServidorPerdido()
        {
            object salida;
            string error;
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ADMIN", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ADMIN" }, salida);
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ADMIN", "" }, out salida, out error));
            Assert.Contains("vacíos", error);
            // The client is moved to a separate server process and logs in there, then that
            // process is restarted. The new process has no session, and the test expects
            // ProgramLogin to report failure with a message rather than throw.
            int puertoProceso = PuertoLibre();
            ReiniciarServidor(puertoProceso);
            kactus.Set_Appserver("localhost:" + puertoProceso, "KNMRPILAWCF");
            Entrar();
            ReiniciarServidor(puertoProceso);
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ADMIN", "clave" }, out salida, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaFechaDelServidor()
        {
            Entrar();
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_SeparaLosDatosDeCadaEmpresa()
        {
            Entrar();
            Sql("create table NOMINA(VALOR)");
            kactus.AsignaEmpresa(new object[] { "EMPRESA2" });
            // Only the three tables that every new company database starts with are expected,
            // which shows NOMINA stayed in the first company.
            Assert.Equal(new object[] { "SALIDAS", "RMT", "PROGRAMAS" }, kactus.AS_GetProviderNames());
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaConParametrosYConsulta()
        {
            Entrar();
            Sql("create table EMPLEADOS(CODIGO, NOMBRE)");
            Sql("insert into EMPLEADOS values (?, ?), (?, ?)", 1, "ANA", 2, null);
            object[] filas = Sql("select * from EMPLEADOS order by CODIGO");
            // Integers come back as long (1L), the type SQLite's reader gives. The null parameter
            // comes back as null because the server turns null into DBNull on the way in and back
            // into null on the way out.
            Assert.Equal(new object[] { 1L, "ANA" }, filas[0]);
            Assert.Equal(new object[] { 2L, null }, filas[1]);
        }

        [Fact]
        public void EjecutarSQL_ErrorDeSqlDevuelveUnoConElMensaje()
        {
            Entrar();
            object salida;
            string error;
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "select * from NOEXISTE" }, out salida, out error));
            Assert.Contains("NOEXISTE", error);
        }

        [Fact]
        public void Generic_DevuelveFilasYConDBNullNinguna()
        {
            Entrar();
            object salida;
            Assert.Equal(2, kactus.Generic(new object[] { "select ? union select ?", "A", "B" }, out salida));
            Assert.Equal(new object[] { new object[] { "A" }, new object[] { "B" } }, salida);
            // The test expects DBNull.Value passed as pDataIN to give zero rows and an empty
            // array, not an error.
            Assert.Equal(0, kactus.Generic(DBNull.Value, out salida));
            Assert.Empty((object[])salida);
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalidaDelUsuario()
        {
            Entrar();
            kactus.ActualizarSalidas("NMRPILA");
            object[] fila = (object[])Sql("select PROGRAMA, USUARIO from SALIDAS").Single();
            Assert.Equal(new object[] { "NMRPILA", "ADMIN" }, fila);
        }

        [Fact]
        public void GenerarRMT_InsertaCadaDato()
        {
            Entrar();
            Assert.Equal(2, kactus.GenerarRMT(new object[] { "R1", "R2" }));
            Assert.Equal(2, Sql("select * from RMT").Length);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaElPathOVacio()
        {
            Entrar();
            Sql("insert into PROGRAMAS values ('NMRPILA', 'C:\\Kactus\\NMRPILA.exe')");
            object salida;
            kactus.BuscarPathProgramaArreglo(new object[] { "NMRPILA", "NOEXISTE" }, "/E", "A", "ADMIN", out salida);
            // A found path gets a space and the params appended ("...NMRPILA.exe /E"), while an
            // unknown code gives an empty string in its slot.
            Assert.Equal(new object[] { "C:\\Kactus\\NMRPILA.exe /E", "" }, salida);
        }

        [Fact]
        public void Proveedor_GetRecordsConDBNullDaTodasLasFilas()
        {
            Entrar();
            Sql("create table CLIENTES(CODIGO primary key, NOMBRE)");
            Sql("insert into CLIENTES values (1, 'A'), (2, 'B')");
            int registros;
            object parametros = DBNull.Value;
            // Count -1 asks for all rows. With a null command text and DBNull params, the test
            // expects the whole table back and params returned as "".
            object filas = kactus.AS_GetRecords("CLIENTES", -1, out registros, 0, null, ref parametros, ref dueno);
            Assert.Equal(2, registros);
            Assert.Equal(new object[] { new object[] { 1L, "A" }, new object[] { 2L, "B" } }, filas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void Proveedor_ApplyUpdatesCuentaLosErrores()
        {
            Entrar();
            Sql("create table CLIENTES(CODIGO primary key, NOMBRE)");
            int errores;
            // MaxErrors -1 means no error limit. A batch without errors is expected to return
            // DBNull.Value and a count of 0.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 1, "A" } }, -1, out errores, ref dueno));
            Assert.Equal(0, errores);
            // Row 1 repeats the primary key inserted above and row 2 succeeds, so exactly one
            // message comes back, naming CLIENTES.CODIGO.
            object[] mensajes = (object[])kactus.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 1, "B" }, new object[] { 2, "C" } }, -1, out errores, ref dueno);
            Assert.Equal(1, errores);
            Assert.Contains("CLIENTES.CODIGO", (string)mensajes.Single());
        }

        [Fact]
        public void Proveedor_ParamsFilasYExecute()
        {
            Entrar();
            Sql("create table CLIENTES(CODIGO, NOMBRE)");
            Sql("insert into CLIENTES values (1, 'A'), (2, 'B')");
            Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, kactus.AS_GetParams("CLIENTES", ref dueno));
            // RowRequest matches on the table's first column, CODIGO, so 2 finds (2, 'B'). In
            // DataRequest, code 3 matches nothing and gives null.
            Assert.Equal(new object[] { 2L, "B" }, kactus.AS_RowRequest("CLIENTES", 2, 0, ref dueno));
            Assert.Equal(new object[] { new object[] { 1L, "A" }, null }, kactus.AS_DataRequest("CLIENTES", new object[] { 1, 3 }));
            object parametros = new object[] { "Z", 1 };
            kactus.AS_Execute("CLIENTES", "update CLIENTES set NOMBRE = ? where CODIGO >= ?", ref parametros, ref dueno);
            // The update matches both rows (CODIGO >= 1), and the server replaces Params with the
            // count of changed rows, 2.
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void SinLogin_ElErrorDelServidorLlegaComoCOMException()
        {
            // This client never logged in, so the server throws a fault asking for ProgramLogin,
            // and the test expects it to arrive as a COMException carrying that text.
            COMException ex = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Contains("login", ex.Message);
        }

        [Fact]
        public void ServidorReiniciado_EjecutarSQLYGetRecordsReingresanYGenericNo()
        {
            int puertoProceso = PuertoLibre();
            ReiniciarServidor(puertoProceso);
            kactus.Set_Appserver("localhost:" + puertoProceso, "KNMRPILAWCF");
            Entrar();
            // After each restart the new process has lost the session. The test expects
            // EjecutarSQL and AS_GetRecords to keep working, and Generic to throw a COMException
            // about inactivity.
            ReiniciarServidor(puertoProceso);
            Assert.Equal(new object[] { 7L }, Sql("select 7").Single());
            ReiniciarServidor(puertoProceso);
            int registros;
            object parametros = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, kactus.AS_GetRecords("SALIDAS", -1, out registros, 0, "select 1 union select 2", ref parametros, ref dueno));
            ReiniciarServidor(puertoProceso);
            object salida;
            COMException ex = Assert.Throws<COMException>(() => kactus.Generic(new object[] { "select 1" }, out salida));
            Assert.Contains("inactividad", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Entrar();
            // After Dispose, any call is expected to fail with a COMException.
            kactus.Dispose();
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
