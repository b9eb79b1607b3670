/*
 * Each test runs its own KNmIeplaService host on a free loopback port and drives a KNmIepla client
 * through its IKNmIepla and IAppServer calls against the server's SQLite data. Connect comes first
 * in most tests, since every server call except ProgramLogin faults until the session has a user.
 * The server keeps one static database for the whole process, so rows written by one test stay for
 * later ones. The writes here use company 9 and program codes that the counted queries never read.
 * Besides results, the tests pin the client's conversions of faults, nulls and DBNull, and its
 * handling of lost sessions.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmIeplaBD;
using KNmIeplaServer;
using Midas;
using Xunit;

public class KNmIeplaTests : IDisposable
{
    const string SessionExpired = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    readonly int port;
    ServiceHost host;

    public KNmIeplaTests()
    {
        // Port 0 lets the system pick a free port; the listener is stopped at once so the service
        // can bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = KNmIeplaService.Open(port);
    }

    public void Dispose()
    {
        host.Abort();
    }

    KNmIepla Connect()
    {
        var library = new KNmIepla();
        object user;
        string error;
        library.Set_Appserver("localhost", port.ToString());
        // Code 0 means the USUARIOS row matched, and the server session now holds the user that
        // later calls need.
        Assert.Equal(0, library.ProgramLogin(new object[] { "ADMIN", "secreto" }, out user, out error));
        return library;
    }

    static object[][] Rows(object result)
    {
        // A result is one object[] whose items are the rows, each an object[] of column values.
        return ((object[])result).Cast<object[]>().ToArray();
    }

    [Fact]
    public void ProgramLogin_ReturnsUserOrReason()
    {
        IKNmIepla client = new KNmIepla();
        object user;
        string error;
        client.Set_Appserver("localhost", port.ToString());
        Assert.Equal(1, client.ProgramLogin(new object[] { "ADMIN", "mala" }, out user, out error));
        Assert.Equal("Usuario o clave incorrectos", error);
        Assert.Equal(0, client.ProgramLogin(new object[] { "ADMIN", "secreto" }, out user, out error));
        Assert.Equal(new object[] { "ADMIN", "Administrador", "A" }, (object[])user);
    }

    [Fact]
    public void ProviderData_IsRead()
    {
        IAppServer server = Connect();
        object ownerData = null;
        Assert.Contains("EMPLEADOS", ((string)server.AS_GetProviderNames()).Split(','));
        Assert.Equal(new object[] { "CODEMPL", "CODEMPR", "NOMBRE", "SUELDO" }, (object[])server.AS_GetParams("EMPLEADOS", ref ownerData));

        int count;
        object parameters = DBNull.Value;
        Assert.Equal(2, Rows(server.AS_GetRecords("EMPLEADOS", 2, out count, 0, null, ref parameters, ref ownerData)).Length);
        Assert.Equal(2, count);
        parameters = new object[] { 2 };
        object[][] rows = Rows(server.AS_GetRecords("EMPLEADOS", -1, out count, 0,
            "SELECT NOMBRE FROM EMPLEADOS WHERE CODEMPR = @p1", ref parameters, ref ownerData));
        Assert.Equal(new object[] { "Rosa Fuentes" }, rows.Single());
        // The server never assigns Params, so this empty string is what the client hands back in
        // place of the array it sent.
        Assert.Equal("", parameters);

        // The server finds the row by the table's first column, CODEMPL; index 2 is NOMBRE.
        Assert.Equal("Marta Soto", ((object[])server.AS_RowRequest("EMPLEADOS", 102, 0, ref ownerData))[2]);
        // Two keys become IN (@p1, @p2); integer columns read back as long, hence 101L and 201L.
        Assert.Equal(new object[] { 101L, 201L }, Rows(server.AS_DataRequest("EMPLEADOS", new object[] { 101, 201 })).Select(row => row[0]));
    }

    [Fact]
    public void ProviderData_IsWritten()
    {
        IAppServer server = Connect();
        object ownerData = null;
        int errors;
        // The second row has two values for a four-column table, so its insert fails and is
        // returned while the first is written; MaxErrors -1 sets no limit.
        object delta = new object[] { new object[] { 301, 9, "Nora Paz", 500000 }, new object[] { 302, 9 } };
        object failed = server.AS_ApplyUpdates("EMPLEADOS", delta, -1, out errors, ref ownerData);
        Assert.Equal(1, errors);
        Assert.Equal(new object[] { 302, 9 }, Rows(failed).Single());
        // With no failed row the server returns null, which the client gives back as DBNull.
        Assert.Same(DBNull.Value, server.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 303, 9, "Iván Ruiz", 600000 } }, 0, out errors, ref ownerData));
        Assert.Equal(0, errors);

        object parameters = new object[] { 510000, 301 };
        server.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET SUELDO = @p1 WHERE CODEMPL = @p2", ref parameters, ref ownerData);
        Assert.Equal(510000.0, ((object[])server.AS_RowRequest("EMPLEADOS", 301, 0, ref ownerData))[3]);
    }

    [Fact]
    public void EjecutarSQL_ReturnsRowsOrError()
    {
        IKNmIepla client = Connect();
        object rows;
        string error;
        // The count is the number of rows read, the three employees of company 1; a statement with
        // no rows would give the rows changed instead.
        Assert.Equal(3, client.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPLEADOS WHERE CODEMPR = @p1", 1 }, out rows, out error));
        Assert.Equal("Luis Rojas", Rows(rows)[0][0]);
        Assert.Equal(-1, client.EjecutarSQL(new object[] { "SELECT * FROM NOEXISTE" }, out rows, out error));
        Assert.Contains("no such table", error);
    }

    [Fact]
    public void Generic_ReturnsRows()
    {
        IKNmIepla client = Connect();
        object rows;
        // COUNT(*) yields one row, so the result is 1, and the value in it, 2, is a long.
        Assert.Equal(1, client.Generic(new object[] { "SELECT COUNT(*) FROM EMPRESAS" }, out rows));
        Assert.Equal(2L, Rows(rows).Single()[0]);
    }

    [Fact]
    public void ServerCalls_Work()
    {
        IKNmIepla client = Connect();
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

        client.ActualizarSalidas("VAC");
        object rows;
        string error;
        Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT CODUSUA FROM SALIDAS WHERE CODPROG = 'VAC'" }, out rows, out error));

        object paths;
        client.BuscarPathProgramaArreglo(new object[] { "REMU", "VAC", "NADA" }, "-e 1", "A", "ADMIN", out paths);
        Assert.Equal(new object[] { @"C:\Nomina\Remuneraciones.exe -e 1", @"C:\Nomina\Vacaciones.exe -e 1", "" }, (object[])paths);

        client.AsignaEmpresa(new object[] { 1 });
        // AsignaEmpresa must come first or GenerarRMT faults; 3 is the rows written to RMT, one
        // per employee of company 1.
        Assert.Equal(3, client.GenerarRMT(new object[] { "202612" }));
    }

    [Fact]
    public void ServiceFault_ReachesCallerWithServerText()
    {
        var error = Assert.Throws<COMException>(() => Connect().AsignaEmpresa(new object[] { 99 }));
        Assert.Equal("Empresa desconocida: 99", error.Message);
    }

    [Fact]
    public void Dispose_ClosesChannel()
    {
        KNmIepla library = Connect();
        library.Dispose();
        Assert.Throws<COMException>(() => library.BuscarFechaServidor());

        library = Connect();
        host.Close();
        library.Dispose();
    }

    [Fact]
    public void RestartedServer_ReplaysLogin()
    {
        KNmIepla library = Connect();
        // The new host starts a session with no user, so the next call succeeds only if the client
        // logs in again.
        host.Close();
        host = KNmIeplaService.Open(port);

        int count;
        object parameters = DBNull.Value, ownerData = null, rows;
        string error;
        Assert.Single(Rows(library.AS_GetRecords("EMPRESAS", 1, out count, 0, "", ref parameters, ref ownerData)));
        host.Close();
        host = KNmIeplaService.Open(port);
        Assert.Equal(2, library.EjecutarSQL(new object[] { "SELECT * FROM EMPRESAS" }, out rows, out error));

        host.Close();
        // With no host listening the call fails, and its message ends with the session-expired
        // text.
        var expired = Assert.Throws<COMException>(() => library.Generic(new object[] { "SELECT 1" }, out rows));
        Assert.EndsWith(SessionExpired, expired.Message);
    }

    [Fact]
    public void DBNullInput_GoesOutAsEmptyString()
    {
        KNmIepla library = Connect();
        int count;
        object parameters = DBNull.Value, ownerData = null, rows;
        // SELECT @p1 returns the bound value, so the DBNull parameters reached the server as an
        // empty string.
        Assert.Equal(new object[] { "" }, Rows(library.AS_GetRecords("EMPLEADOS", -1, out count, 0, "SELECT @p1", ref parameters, ref ownerData)).Single());
        library.ActualizarSalidas("");
        Assert.Equal("", Rows(library.AS_DataRequest("SALIDAS", DBNull.Value)).Single()[0]);
        Assert.Equal("Empty SQL statement", Assert.Throws<COMException>(() => library.Generic(DBNull.Value, out rows)).Message);
    }

    [Fact]
    public void NonArrayInput_Throws()
    {
        KNmIepla library = Connect();
        // A non-array Data fails in the client with InvalidCastException instead of reaching the
        // server as a fault.
        Assert.Throws<InvalidCastException>(() => library.AS_DataRequest("EMPLEADOS", 101));
        Assert.Throws<COMException>(() => library.GenerarRMT("202612"));
    }
}
