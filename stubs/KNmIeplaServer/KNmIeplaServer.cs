// Stand-in for the payroll application service behind IKNmIeplaWCF, which cannot be had here. It
// hosts the contract at net.tcp://localhost:PORT/KNmIeplaWCF, one instance per session, over an
// in-memory SQLite database made at start from datos.sql. Start: mono KNmIeplaServer.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmIeplaBD.ServiceReference;
using Mono.Data.Sqlite;
using ValreviaDiscovery;

namespace KNmIeplaServer
{
    // Mono sends a thrown FaultException's own text only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmIeplaService : IKNmIeplaWCF
    {
        static readonly SqliteConnection Db = CreateDatabase();

        string user;
        object company;

        static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("KNmIeplaServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(KNmIeplaService));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmIeplaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmIeplaWCF");
            KnownTypesSerializerBehavior.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        static SqliteConnection CreateDatabase()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql"));
            using (var command = new SqliteCommand(script, db))
                command.ExecuteNonQuery();
            return db;
        }

        /// <summary>Runs sql with args bound as @p1...; the rows read, each an object[], with DBNull as null.</summary>
        static object[] Run(string sql, IList<object> args, out int affected)
        {
            lock (Db)
            {
                try
                {
                    using (var command = new SqliteCommand(sql, Db))
                    {
                        for (int i = 0; args != null && i < args.Count; i++)
                            command.Parameters.AddWithValue("@p" + (i + 1), args[i]);
                        var rows = new List<object>();
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
                            }
                            affected = reader.RecordsAffected;
                        }
                        return rows.ToArray();
                    }
                }
                catch (Exception e) when (e is SqliteException || e is ArgumentException)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        static object[] Run(string sql, params object[] args)
        {
            int affected;
            return Run(sql, args, out affected);
        }

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("Debe iniciar sesión antes de llamar al servidor");
        }

        /// <summary>The provider's table, once the caller is logged in; only the database's own tables pass.</summary>
        string Table(string provider)
        {
            CheckLogin();
            string table = Tables().FirstOrDefault(name => string.Equals(name, provider, StringComparison.OrdinalIgnoreCase));
            if (table == null)
                throw new FaultException("Proveedor desconocido: " + provider);
            return table;
        }

        static IEnumerable<string> Tables()
        {
            return Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => (string)((object[])row)[0]);
        }

        static object[] Columns(string table)
        {
            return Run("PRAGMA table_info(" + table + ")").Select(row => ((object[])row)[1]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] rows = Run("SELECT CODUSUA, NOMBRE, TIPUSUA FROM USUARIOS WHERE CODUSUA = @p1 AND CLAVE = @p2", pDataIN[0], pDataIN[1]);
            if (rows.Length == 0)
            {
                pDataOUT = null;
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            pDataOUT = (object[])rows[0];
            pStError = "";
            user = (string)pDataOUT[0];
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            object[] rows = Run("SELECT CODEMPR FROM EMPRESAS WHERE CODEMPR = @p1", pDataIN[0]);
            if (rows.Length == 0)
                throw new FaultException("Empresa desconocida: " + pDataIN[0]);
            company = ((object[])rows[0])[0];
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            if (company == null)
                throw new FaultException("No hay empresa asignada");
            int affected;
            Run("INSERT OR REPLACE INTO RMT (PERIODO, CODEMPR, CODEMPL, SUELDO) SELECT @p1, CODEMPR, CODEMPL, SUELDO FROM EMPLEADOS WHERE CODEMPR = @p2",
                new[] { pDataIN[0], company }, out affected);
            return affected;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Run("INSERT INTO SALIDAS (CODPROG, CODUSUA, FECHA) VALUES (@p1, @p2, @p3)", pStCodProg, user, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(program =>
            {
                object[] rows = Run("SELECT PATH FROM PROGRAMAS WHERE CODPROG = @p1 AND TIPUSUA = @p2", program, pStTipUsua);
                if (rows.Length == 0)
                    return "";
                return ((object[])rows[0])[0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
            }).ToArray<object>();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pStError = "";
                return Generic(pDataIN, out pDataOUT);
            }
            catch (FaultException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return -1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            int affected;
            pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out affected);
            return pDataOUT.Length > 0 ? pDataOUT.Length : Math.Max(affected, 0);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", Tables());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columns(Table(ProviderName));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string table = Table(ProviderName);
            int affected;
            IEnumerable<object> rows = Run(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + table : CommandText, Params, out affected);
            object[] records = (Count < 0 ? rows : rows.Take(Count)).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string table = Table(ProviderName);
            return Run("SELECT * FROM " + table + " WHERE " + Columns(table)[0] + " = @p1", Row).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string table = Table(ProviderName);
            string keys = string.Join(", ", Data.Select((value, i) => "@p" + (i + 1)));
            return Run("SELECT * FROM " + table + " WHERE " + Columns(table)[0] + " IN (" + keys + ")", Data);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string table = Table(ProviderName);
            var failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    string values = string.Join(", ", row.Select((value, i) => "@p" + (i + 1)));
                    Run("INSERT OR REPLACE INTO " + table + " VALUES (" + values + ")", row);
                }
                catch (FaultException)
                {
                    failed.Add(row);
                    if (MaxErrors >= 0 && failed.Count > MaxErrors)
                        break;
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Run(CommandText, Params as object[] ?? new[] { Params });
        }
    }
}
