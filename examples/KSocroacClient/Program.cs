// Does the Delphi DataSnap client's part: creates KSocroac, points it at the app server, logs in,
// and makes one short session of calls. Usage: KSocroacClient host port user password
using System;
using System.Runtime.InteropServices;
using KSocroacBD;

// Dispose in the finally block runs on every path, including the early return after a refused
// login.
var server = new KSocroac();
try
{
    server.Set_Appserver(args[0], args[1]);
    // 0 means a good login. Any other value ends the program with exit code 1, and error holds the
    // server's text.
    int login = server.ProgramLogin(new object[] { args[2], args[3] }, out object user, out string error);
    Console.WriteLine($"ProgramLogin: {login} {Show(user)} {error}");
    if (login != 0)
        return 1;

    // Both are passed by ref, so each call may change them. DBNull.Value is how the parameters are
    // sent when there are none.
    object ownerData = null, parameters = DBNull.Value;
    Console.WriteLine("AS_ApplyUpdates: " + Show(server.AS_ApplyUpdates("Empleados", new object[] { "1001", "Ana" }, 0, out int errorCount, ref ownerData)) + ", errors " + errorCount);
    Console.WriteLine("AS_GetRecords: " + Show(server.AS_GetRecords("Empleados", -1, out int records, 0, null, ref parameters, ref ownerData)) + ", records " + records);
    Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
    Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
    Console.WriteLine($"Generic: {server.Generic(new object[] { "EMPRESA", 1 }, out object generic)} {Show(generic)}");
    Console.WriteLine($"EjecutarSQL: {server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out object rows, out error)} {Show(rows)} {error}");
    server.ActualizarSalidas(args[2]);
    Console.WriteLine("ActualizarSalidas: done");
}
catch (COMException ex)
{
    // Failed calls, including faults thrown by the server, reach here as COMException and give
    // exit code 2.
    Console.WriteLine("COMException: " + ex.Message);
    return 2;
}
finally
{
    server.Dispose();
}
return 0;

// Flattens nested object arrays recursively, so { "1001", new object[] { 1 } } prints as [1001,
// [1]]. DBNull prints as its name, and null gives an empty string through Convert.ToString.
static string Show(object value) => value is object[] items ? "[" + string.Join(", ", Array.ConvertAll(items, Show)) + "]" : value is DBNull ? "DBNull" : Convert.ToString(value);
