/*
 * Walks a KNmItoxe client through a session against the server at HOST and PORT. It logs in and
 * stops unless ProgramLogin returns 0, stores the record arguments in PROVIDER, and prints the
 * provider names, the records with their count, and the server date. A COMException from any call
 * is printed instead, and the finally block disposes the client either way.
 */
using System;
using System.Runtime.InteropServices;
using KNmItoxeBD;

namespace Example
{
    /// <summary>
    /// Does what a desktop client does through COM: Example.exe HOST PORT USER PASSWORD PROVIDER
    /// [RECORD ...] logs in, stores the records in the provider and reads them back.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmItoxe server = new KNmItoxe();
            object dataOut;
            string error;
            object ownerData = null;
            object records = "";
            int errors;
            int count;
            int result;

            try
            {
                server.Set_Appserver(args[0], args[1]);
                result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                if (result != 0)
                    return;

                // Start index 5 and count Length-5 join only the record arguments: "h 1 u p
                // clientes a1 b2" sends "a1\nb2", and five arguments send an empty delta.
                server.AS_ApplyUpdates(args[4], string.Join("\n", args, 5, args.Length - 5), 0, out errors, ref ownerData);
                Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
                // Count -1 asks for every record, and the empty records value is contained in
                // every record, so nothing is filtered out.
                Console.WriteLine("AS_GetRecords:\n" + server.AS_GetRecords(args[4], -1, out count, 0, "", ref records, ref ownerData));
                Console.WriteLine("RecsOut: " + count);
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                server.Dispose();
            }
        }
    }
}
