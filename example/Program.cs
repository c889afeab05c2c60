// Does the COM host's part: Example.exe HOST PORT USER PASSWORD
using System;
using KBiExameBD;


namespace Example
{
  static class Program
  {
    static void Main(string[] args)
    {
      using (KBiExame exame = new KBiExame())
      {
        exame.Set_Appserver(args[0], args[1]);
        object salida;
        string error;
        int codigo = exame.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
        Console.WriteLine("ProgramLogin: " + codigo + " " + error);
        // A return code of 1 means the login was refused and error says why. Later calls on a
        // session that is not logged in would fail, so the example stops here.
        if (codigo == 1)
        {
          return;
        }
        object ownerData = null;
        int errores;
        exame.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errores, ref ownerData);
        // With DBNull.Value as Params and -1 as Count, the read asks for every row with no
        // parameters. Each item in the returned array is one row, given as an object[].
        object parametros = DBNull.Value;
        int registros;
        foreach (object[] fila in (object[])exame.AS_GetRecords("Clientes", -1, out registros, 0, null, ref parametros, ref ownerData))
        {
          Console.WriteLine("Fila: " + string.Join(", ", fila));
        }
        Console.WriteLine("Proveedores: " + string.Join(", ", (object[])exame.AS_GetProviderNames()));
        Console.WriteLine("Fecha del servidor: " + exame.BuscarFechaServidor());
      }
    }
  }
}
