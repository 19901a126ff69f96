using System;
using System.Linq;
using KNmPlaudBD;

namespace Example
{
    // Does what an old COM client does. Mono has no COM activation, so the class is made with new
    // where a client on Windows creates it by its ProgId "KNmPlaudBD.KNmPlaud".
    class Program
    {
        static void Main(string[] args)
        {
            KNmPlaud plaud = new KNmPlaud();
            plaud.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (plaud.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return;
            }
            Console.WriteLine("Fecha del servidor: " + plaud.BuscarFechaServidor());
            int result = plaud.EjecutarSQL(args.Skip(4).ToArray<object>(), out datos, out error);
            Console.WriteLine("EjecutarSQL: " + result + " '" + error + "' " + string.Join(", ", (object[])datos));
            plaud.Dispose();
        }
    }
}
