// Plays the desktop client's part: creates KNmIepla and calls it through IKNmIepla and IAppServer.
// Usage: mono KNmIeplaExample.exe HOST PORT USER PASSWORD COMPANY
using System;
using KNmIeplaBD;
using Midas;

static class Program
{
    static int Main(string[] args)
    {
        var library = new KNmIepla();
        // Both variables refer to the one library object, so calls through either interface reach
        // the same instance.
        IKNmIepla client = library;
        IAppServer appServer = library;
        client.Set_Appserver(args[0], args[1]);
        object user;
        string error;
        // A nonzero result counts as a failed login: the error text is printed and the program
        // exits with code 1 before any data is requested.
        if (client.ProgramLogin(new object[] { args[2], args[3] }, out user, out error) != 0)
        {
            Console.WriteLine(error);
            return 1;
        }
        client.AsignaEmpresa(new object[] { args[4] });
        Console.WriteLine("Fecha del servidor: " + client.BuscarFechaServidor());
        int count;
        // The company code is the only element, matching the single @p1 placeholder in the query.
        object parameters = new object[] { args[4] };
        object ownerData = null;
        // The result is cast to object[] and each row to object[]; any other shape throws
        // InvalidCastException.
        var rows = (object[])appServer.AS_GetRecords("EMPLEADOS", -1, out count, 0,
            "SELECT * FROM EMPLEADOS WHERE CODEMPR = @p1", ref parameters, ref ownerData);
        foreach (object[] row in rows)
            Console.WriteLine(string.Join(" | ", row));
        library.Dispose();
        return 0;
    }
}
