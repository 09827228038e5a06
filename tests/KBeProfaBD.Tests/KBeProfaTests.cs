/*
 * Integration tests that host Servicio through Servidor on a free loopback port and drive it
 * through a KBeProfa client, checking each call's result, how server faults reach the caller as
 * COMException and what lost connections and restarts do. xUnit builds a new instance for each
 * test, so each test gets its own host and client, and Dispose closes both. The SQLite database is
 * a static field of Servicio, so rows written by one test remain for later ones. Most tests log in
 * first through Conectado, because the server refuses calls from a session without a user.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBeProfaWCF;
using Xunit;

namespace KBeProfaBD.Tests
{
    public class KBeProfaTests : IDisposable
    {
        private readonly int puerto;

        private ServiceHost host;

        private KBeProfa appServer = new KBeProfa();

        /// <summary>
        /// Passed by reference to every AS_ call that takes OwnerData; no test reads it.
        /// </summary>
        private object ownerData;

        public KBeProfaTests()
        {
            // Port 0 lets the operating system choose an unused port; the listener is stopped at
            // once so the service host can bind that number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            this.puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            this.host = Servidor.Iniciar(this.puerto);
            this.appServer.Set_Appserver("localhost", this.puerto.ToString());
        }

        public void Dispose()
        {
            this.appServer.Dispose();
            this.host.Close();
        }

        private int Login(string usuario, string clave, out object datos, out string error)
        {
            return this.appServer.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
        }

        /// <summary>
        /// Logs in with the kactus account, fails the test unless the result is 0, and returns the
        /// same client so a call can be chained onto it.
        /// </summary>
        private KBeProfa Conectado()
        {
            object datos;
            string error;
            Assert.Equal(0, this.Login("kactus", "kactus", out datos, out error));
            return this.appServer;
        }

        /// <summary>
        /// Goes through EjecutarSQL, which the server refuses without a logged-in session; each row
        /// comes back as its values joined by tabs.
        /// </summary>
        private object[] SQL(string sql)
        {
            object filas;
            string error;
            Assert.Equal(0, this.appServer.EjecutarSQL(new object[] { sql }, out filas, out error));
            return (object[])filas;
        }

        /// <summary>
        /// Reopening the host on the same port drops every server session, which holds user and
        /// company, while the static database and every row written so far survive.
        /// </summary>
        private void Reiniciar()
        {
            this.host.Close();
            this.host = Servidor.Iniciar(this.puerto);
        }

        [Fact]
        public void ProgramLogin_devuelve_los_datos_del_usuario_o_el_error()
        {
            object datos;
            string error;
            // A wrong password gives 1 and the server's text ending in the user name; the right
            // pair gives 0 and the user code followed by its name.
            Assert.Equal(1, this.Login("kactus", "mala", out datos, out error));
            Assert.Equal("Usuario o clave incorrectos para kactus", error);
            Assert.Equal(0, this.Login("kactus", "kactus", out datos, out error));
            Assert.Equal(new object[] { "kactus", "Administrador Kactus" }, datos);
        }

        [Fact]
        public void ProgramLogin_sin_servidor_devuelve_0_y_el_error_de_la_conexion()
        {
            this.Conectado();
            // With the host gone, the test expects no failure code: 0, datos equal to 0 and the
            // default TimeoutException message in error.
            this.host.Close();
            object datos;
            string error;
            Assert.Equal(0, this.Login("kactus", "kactus", out datos, out error));
            Assert.Equal(0, datos);
            Assert.Equal(new TimeoutException().Message, error);
        }

        [Fact]
        public void AsignaEmpresa_fija_la_empresa_de_la_sesion_y_rechaza_la_que_no_existe()
        {
            this.Conectado().AsignaEmpresa(new object[] { "02" });
            object salida;
            this.appServer.Generic(new object[0], out salida);
            // Generic's output starts with the session user and company, so index 1 is the company
            // just set.
            Assert.Equal("02", ((object[])salida)[1]);
            // A fault raised by the server reaches the caller as a COMException carrying the fault
            // text.
            COMException fallo = Assert.Throws<COMException>(() => this.appServer.AsignaEmpresa(new object[] { "99" }));
            Assert.Equal("La empresa 99 no existe", fallo.Message);
        }

        [Fact]
        public void BuscarFechaServidor_da_la_hora_del_servidor()
        {
            Assert.InRange(this.Conectado().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_registra_la_salida_del_programa()
        {
            this.Conectado().ActualizarSalidas("NMSALIDA");
            Assert.Equal("kactus", this.SQL("SELECT usuario FROM salidas WHERE programa = 'NMSALIDA'")[0]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_la_ruta_de_cada_programa()
        {
            object rutas;
            this.Conectado().BuscarPathProgramaArreglo(new object[] { "NMCONTRA", "NMLIQUID" }, "/e 01", "A", "kactus", out rutas);
            // The server appends the parameter text to each program's stored path after a space;
            // the user type and code do not change the result.
            Assert.Equal(new object[] { @"C:\Kactus\NMCONTRA.exe /e 01", @"C:\Kactus\NMLIQUID.exe /e 01" }, rutas);
        }

        [Fact]
        public void GenerarRMT_registra_los_datos_para_la_empresa()
        {
            this.Conectado().AsignaEmpresa(new object[] { "01" });
            Assert.Equal(2, this.appServer.GenerarRMT(new object[] { "RMT-A", "RMT-B" }));
            // Each value becomes an rmt row of session company and value, and GenerarRMT returns
            // how many values it got, here 2.
            Assert.Equal(new object[] { "01\tRMT-A", "01\tRMT-B" }, this.SQL("SELECT * FROM rmt WHERE dato LIKE 'RMT-%'"));
        }

        [Fact]
        public void Generic_responde_con_el_usuario_y_envia_vacio_por_DBNull()
        {
            object salida;
            Assert.Equal(2, this.Conectado().Generic(new object[] { "a", 7 }, out salida));
            // No company was set in this session, so the second item is null; the result counts
            // the input items.
            Assert.Equal(new object[] { "kactus", null, "a", 7 }, salida);
            // DBNull.Value reaches the server as one empty string, giving a count of 1 and a
            // trailing empty item.
            Assert.Equal(1, this.appServer.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "kactus", null, "" }, salida);
        }

        [Fact]
        public void EjecutarSQL_devuelve_las_filas_o_el_error_de_SQL()
        {
            this.Conectado();
            Assert.Equal(new object[] { "01\tDigital Ware" }, this.SQL("SELECT * FROM empresas WHERE codigo = '01'"));
            object filas;
            string error;
            // An unknown table gives 1 and SQLite's own message in error instead of a fault.
            Assert.Equal(1, this.appServer.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out filas, out error));
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void AS_GetProviderNames_da_las_tablas()
        {
            Assert.Equal("empresas\nprogramas\nrmt\nsalidas\nusuarios", this.Conectado().AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_da_a_lo_sumo_Count_filas_y_envia_vacio_por_DBNull_y_comando_nulo()
        {
            int registros;
            object parametros = DBNull.Value;
            // Count 1 keeps only the first row and sets registros to 1; a null command text reads
            // the whole provider table.
            Assert.Equal("01\tDigital Ware", this.Conectado().AS_GetRecords("empresas", 1, out registros, 0, null, ref parametros, ref this.ownerData));
            Assert.Equal(1, registros);
            // Params comes back as an empty string whatever was sent, DBNull here and "x" below.
            Assert.Equal("", parametros);
            parametros = "x";
            Assert.Equal("NMLIQUID", this.appServer.AS_GetRecords("programas", -1, out registros, 0, "SELECT codigo FROM programas WHERE codigo = 'NMLIQUID'", ref parametros, ref this.ownerData));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_inserta_y_devuelve_DBNull_o_las_filas_fallidas()
        {
            int errores;
            // Each Delta line is one row with a value for each column; the server returns null
            // when no row fails, and the test expects DBNull.Value in its place.
            Assert.Equal(DBNull.Value, this.Conectado().AS_ApplyUpdates("programas", "NMPRIMA\tC:\\Kactus\\NMPRIMA.exe", -1, out errores, ref this.ownerData));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { "NMPRIMA" }, this.SQL("SELECT codigo FROM programas WHERE codigo = 'NMPRIMA'"));
            // Rows are tried one by one: NMCESAN is inserted, while the NMCONTRA line fails and is
            // returned as the only failed row, counted in errores.
            Assert.Equal("NMCONTRA\totra", this.appServer.AS_ApplyUpdates("programas", "NMCESAN\tC:\\Kactus\\NMCESAN.exe\nNMCONTRA\totra", -1, out errores, ref this.ownerData));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void AS_Execute_ejecuta_el_comando_y_el_error_llega_como_COMException()
        {
            object parametros = null;
            this.Conectado().AS_Execute("salidas", "INSERT INTO salidas VALUES ('NMEXEC', 'kactus', '')", ref parametros, ref this.ownerData);
            Assert.Equal(new object[] { "NMEXEC" }, this.SQL("SELECT programa FROM salidas WHERE programa = 'NMEXEC'"));
            // AS_Execute has no error output, so the SQLite error surfaces as a COMException.
            COMException fallo = Assert.Throws<COMException>(() => this.appServer.AS_Execute("salidas", "DELETE FROM nada", ref parametros, ref this.ownerData));
            Assert.Contains("no such table: nada", fallo.Message);
        }

        [Fact]
        public void AS_GetParams_da_las_columnas_del_proveedor()
        {
            Assert.Equal("codigo\tnombre", this.Conectado().AS_GetParams("empresas", ref this.ownerData));
        }

        [Fact]
        public void AS_RowRequest_da_la_fila_de_la_clave()
        {
            Assert.Equal("02\tNomina de Pruebas", this.Conectado().AS_RowRequest("empresas", "02", 0, ref this.ownerData));
        }

        [Fact]
        public void AS_DataRequest_da_las_filas_de_las_claves_y_envia_vacio_por_DBNull()
        {
            // Rows follow the order of the keys given; DBNull.Value yields an empty string.
            Assert.Equal("02\tNomina de Pruebas\n01\tDigital Ware", this.Conectado().AS_DataRequest("empresas", new object[] { "02", "01" }));
            Assert.Equal("", this.appServer.AS_DataRequest("empresas", DBNull.Value));
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            this.Conectado().Dispose();
            // The test expects the COMException text to begin with the full name of
            // ObjectDisposedException once the client is disposed.
            COMException fallo = Assert.Throws<COMException>(() => this.appServer.BuscarFechaServidor());
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, fallo.Message);
        }

        [Fact]
        public void Servidor_reiniciado_reconecta_e_ingresa_de_nuevo_con_el_login_guardado()
        {
            this.Conectado();
            // The restart drops the server session; the call still works because the client is
            // expected to log in again with the login kept from Conectado.
            this.Reiniciar();
            int registros;
            object parametros = DBNull.Value;
            Assert.Equal("01\tDigital Ware", this.appServer.AS_GetRecords("empresas", 1, out registros, 0, null, ref parametros, ref this.ownerData));
        }

        [Fact]
        public void Servidor_reiniciado_con_el_login_rechazado_da_COMException_con_el_texto_del_servidor()
        {
            this.Conectado();
            // The user is added through the kactus session and its password changed afterwards, so
            // the login the client kept no longer matches after the restart.
            this.SQL("INSERT INTO usuarios VALUES ('nomina', 'uno', 'Nomina')");
            object datos;
            string error;
            Assert.Equal(0, this.Login("nomina", "uno", out datos, out error));
            this.SQL("UPDATE usuarios SET clave = 'dos' WHERE usuario = 'nomina'");
            this.Reiniciar();
            int registros;
            object parametros = DBNull.Value;
            COMException fallo = Assert.Throws<COMException>(() => this.appServer.AS_GetRecords("empresas", 1, out registros, 0, null, ref parametros, ref this.ownerData));
            Assert.Equal("Usuario o clave incorrectos para nomina", fallo.Message);
        }

        [Fact]
        public void Llamada_sin_reintento_con_la_conexion_perdida_da_el_mensaje_de_inactividad()
        {
            this.Conectado();
            this.host.Close();
            object salida;
            // Generic is not retried after the lost connection; the message joins the
            // TimeoutException type name directly to the inactivity notice.
            COMException fallo = Assert.Throws<COMException>(() => this.appServer.Generic(new object[0], out salida));
            Assert.Equal(typeof(TimeoutException).FullName + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", fallo.Message);
        }
    }
}
