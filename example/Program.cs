// Does the desktop client's part: loads KNmParpu, points it at the application server, logs in and asks for the server's date.
using System;
using KNmParpuBD;

var parpu = new KNmParpu();
parpu.Set_Appserver(args[0], args[1]);
int result = parpu.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
Console.WriteLine("ProgramLogin: {0} [{1}] {2}", result, dataOut is object[] items ? string.Join(", ", items) : dataOut, error);
Console.WriteLine("BuscarFechaServidor: {0}", parpu.BuscarFechaServidor());
parpu.Dispose();
