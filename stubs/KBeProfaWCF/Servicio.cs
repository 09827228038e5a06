// Stand-in for the Kactus application server: each call answers from its input, the session and an in-memory SQLite database.
// A set of rows crosses the wire as one string: a line a row, its values separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KBeProfaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBeProfaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servicio : IKBeProfaWCF
    {
        private static readonly SqliteConnection db = Abrir();

        private string usuario;

        private string empresa;

        private static SqliteConnection Abrir()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (StreamReader seed = new StreamReader(typeof(Servicio).Assembly.GetManifestResourceStream("seed.sql")))
            using (SqliteCommand comando = new SqliteCommand(seed.ReadToEnd(), conexion))
            {
                comando.ExecuteNonQuery();
            }
            return conexion;
        }

        private static List<string> Filas(string sql, params object[] valores)
        {
            lock (db)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, db))
                {
                    for (int i = 0; i < valores.Length; i++)
                    {
                        comando.Parameters.AddWithValue("@p" + i, valores[i]);
                    }
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        List<string> filas = new List<string>();
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(string.Join("\t", fila));
                        }
                        return filas;
                    }
                }
            }
        }

        private static string Proveedor(string nombre)
        {
            if (Filas("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0", nombre).Count == 0)
            {
                throw new FaultException("Proveedor desconocido: " + nombre);
            }
            return nombre;
        }

        private static List<string> Columnas(string proveedor)
        {
            return Filas("SELECT name FROM pragma_table_info(@p0)", Proveedor(proveedor));
        }

        private static string PorClave(string proveedor)
        {
            return "SELECT * FROM " + proveedor + " WHERE " + Columnas(proveedor)[0] + " = @p0";
        }

        private string Sesion()
        {
            if (this.usuario == null)
            {
                throw new FaultException("Sesion sin usuario: ingrese primero");
            }
            return this.usuario;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            List<string> nombre = Filas("SELECT nombre FROM usuarios WHERE usuario = @p0 AND clave = @p1", pDataIN[0], pDataIN[1]);
            if (nombre.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos para " + pDataIN[0];
                return 1;
            }
            this.usuario = pDataIN[0].ToString();
            pDataOUT = new object[] { pDataIN[0], nombre[0] };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Sesion();
            if (Filas("SELECT codigo FROM empresas WHERE codigo = @p0", pDataIN[0]).Count == 0)
            {
                throw new FaultException("La empresa " + pDataIN[0] + " no existe");
            }
            this.empresa = pDataIN[0].ToString();
        }

        public DateTime BuscarFechaServidor()
        {
            this.Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Filas("INSERT INTO salidas VALUES (@p0, @p1, @p2)", pStCodProg, this.Sesion(), DateTime.Now.ToString("s"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(Filas("SELECT ruta || ' ' || @p1 FROM programas WHERE codigo = @p0", p, pStParams).FirstOrDefault() ?? "")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Sesion();
            foreach (object dato in pDataIN)
            {
                Filas("INSERT INTO rmt VALUES (@p0, @p1)", this.empresa, dato);
            }
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { this.Sesion(), this.empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Sesion();
            try
            {
                pDataOUT = Filas((string)pDataIN[0]).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException exception)
            {
                pDataOUT = new object[0];
                pStError = exception.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            this.Sesion();
            return string.Join("\n", Filas("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.Sesion();
            List<string> filas = Filas(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Proveedor(ProviderName) : CommandText);
            filas = Count < 0 ? filas : filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.Sesion();
            string insert = "INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", Columnas(ProviderName).Select((c, i) => "@p" + i)) + ")";
            List<string> fallidas = new List<string>();
            foreach (string fila in Delta.ToString().Split('\n'))
            {
                try
                {
                    Filas(insert, fila.Split('\t'));
                }
                catch (Exception)
                {
                    fallidas.Add(fila);
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : string.Join("\n", fallidas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Sesion();
            Filas(CommandText);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.Sesion();
            return string.Join("\t", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Sesion();
            return Filas(PorClave(ProviderName), Row).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Sesion();
            string sql = PorClave(ProviderName);
            return string.Join("\n", Data.SelectMany(clave => Filas(sql, clave)));
        }
    }
}
