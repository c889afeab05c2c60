/*
 * Drives KBiExame over real net.tcp calls. Each test instance takes a free loopback port, opens
 * KBiExameServer.Program.Abrir on it in this process and closes that host in Dispose, so every
 * test gets its own host. The server keeps rows and params in static dictionaries that outlive any
 * one host, so each test uses a provider name of its own. Several tests redirect Console.Out to
 * read the server's call log, which shows the arguments that reached the server and how many times
 * a call ran.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;


namespace KBiExameBD.Tests
{
  /// <summary>
  /// Drives KBiExame as the COM host does, against the stand-in server opened in this process.
  /// </summary>
  public class KBiExameTests : IDisposable
  {
    /// <summary>
    /// The expected end of the COMException message when a call fails on a dropped or timed-out
    /// channel. It is matched with EndsWith, so the bridge may put other text before it.
    /// </summary>
    private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    private readonly int port;
    /// <summary>
    /// Not readonly, because the drop test closes this host and replaces it on the same port.
    /// </summary>
    private ServiceHost host;

    public KBiExameTests()
    {
      // Listening on port 0 makes the OS pick a free port. The listener is stopped at once so that
      // Abrir can bind the same port.
      TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
      libre.Start();
      port = ((IPEndPoint)libre.LocalEndpoint).Port;
      libre.Stop();
      host = KBiExameServer.Program.Abrir(port);
    }

    public void Dispose()
    {
      host.Close();
    }

    /// <summary>
    /// The login result is ignored. An empty clave makes the server refuse the login and leave the
    /// session unconnected, which later calls need in order to get the "no ha hecho ProgramLogin"
    /// fault.
    /// </summary>
    private KBiExame Conectar(string clave = "clave")
    {
      KBiExame exame = new KBiExame();
      exame.Set_Appserver("localhost", port.ToString());
      object salida;
      string error;
      exame.ProgramLogin(new object[] { "ana", clave }, out salida, out error);
      return exame;
    }

    private static object Guardar(KBiExame exame, string proveedor, object[] filas)
    {
      object ownerData = null;
      int errores;
      return exame.AS_ApplyUpdates(proveedor, filas, 0, out errores, ref ownerData);
    }

    private static object Leer(KBiExame exame, string proveedor, int count, ref object parametros)
    {
      object ownerData = null;
      int registros;
      return exame.AS_GetRecords(proveedor, count, out registros, 0, null, ref parametros, ref ownerData);
    }

    [Fact]
    public void ProgramLogin_DevuelveCeroConLosDatosOUnoConElError()
    {
      KBiExame exame = new KBiExame();
      exame.Set_Appserver("localhost", port.ToString());
      object salida;
      string error;
      Assert.Equal(0, exame.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
      Assert.Equal(new object[] { "ana" }, salida);
      Assert.Equal(1, exame.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
      Assert.Equal("Usuario o clave vacíos", error);
    }

    [Fact]
    public void AS_ApplyUpdatesYAS_GetRecords_GuardanYLeenLasFilas()
    {
      KBiExame exame = Conectar();
      // The server returns null from AS_ApplyUpdates, so this expects the bridge to hand it back
      // as DBNull.Value.
      Assert.Equal(DBNull.Value, Guardar(exame, "Filas", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }));
      object parametros = DBNull.Value, ownerData = null;
      int registros;
      Assert.Equal(new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, Leer(exame, "Filas", -1, ref parametros));
      // With Count 1 the server takes only the first row, so RecsOut comes back as 1.
      Assert.Equal(new object[] { new object[] { 1, "a" } }, exame.AS_GetRecords("Filas", 1, out registros, 0, "", ref parametros, ref ownerData));
      Assert.Equal(1, registros);
    }

    [Fact]
    public void AS_GetRecords_AjustaSusArgumentos()
    {
      KBiExame exame = Conectar();
      Guardar(exame, "Argumentos", new object[] { new object[] { 1 } });
      object ownerData = null;
      object parametros = 5;
      StringWriter log = new StringWriter();
      TextWriter consola = Console.Out;
      // Recibir prints each call to Console.Out in this same process. The finally block restores
      // the console even if the read throws.
      Console.SetOut(log);
      try
      {
        Leer(exame, "Argumentos", -1, ref parametros);
      }
      finally
      {
        Console.SetOut(consola);
      }
      // The log shows what the server received. The scalar 5 arrived wrapped as { 5 }, the null
      // CommandText arrived as "", and OwnerData arrived as null.
      Assert.Contains("AS_GetRecords(\"Argumentos\", -1, 0, \"\", { 5 }, null)", log.ToString());
      Assert.Equal("", parametros);
      Assert.Equal(new object[] { 5 }, exame.AS_GetParams("Argumentos", ref ownerData));
      parametros = DBNull.Value;
      Leer(exame, "Argumentos", -1, ref parametros);
      // A DBNull.Value Params is expected to reach the server as { "" }, which the server stores
      // and AS_GetParams returns.
      Assert.Equal(new object[] { "" }, exame.AS_GetParams("Argumentos", ref ownerData));
    }

    [Fact]
    public void LlamadasDeProveedor_DevuelvenLoQueCalculaElServidor()
    {
      KBiExame exame = Conectar();
      Guardar(exame, "Proveedor", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } });
      object ownerData = null;
      Assert.Contains("Proveedor", (object[])exame.AS_GetProviderNames());
      // AS_RowRequest returns the stored row whose first column equals Row, so 2 selects { 2, "b"
      // }.
      Assert.Equal(new object[] { 2, "b" }, exame.AS_RowRequest("Proveedor", 2, 0, ref ownerData));
      object parametros = new object[] { "x", 7 };
      exame.AS_Execute("Proveedor", "update", ref parametros, ref ownerData);
      Assert.Equal(new object[] { "x", 7 }, exame.AS_GetParams("Proveedor", ref ownerData));
      // The server echoes Data, so this shows DBNull.Value arriving as { "" }, as with Params.
      Assert.Equal(new object[] { "" }, exame.AS_DataRequest("Proveedor", DBNull.Value));
    }

    [Fact]
    public void MetodosGenerales_DevuelvenLoQueCalculaElServidor()
    {
      KBiExame exame = Conectar();
      object salida;
      string error;
      // Generic returns the length of what it received, and DBNull.Value arrives as a one-item {
      // "" }.
      Assert.Equal(1, exame.Generic(DBNull.Value, out salida));
      Assert.Equal(new object[] { "" }, salida);
      Assert.Equal(DateTime.Today, exame.BuscarFechaServidor().Date);
      exame.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "A", "ana", out salida);
      Assert.Equal(new object[] { "P1", "P2" }, salida);
      Assert.Equal(3, exame.GenerarRMT(new object[] { 1, 2, 3 }));
      Assert.Equal(2, exame.EjecutarSQL(new object[] { "select", 1 }, out salida, out error));
      Assert.Equal(new object[] { "select", 1 }, salida);
      Assert.Equal(1, exame.ExecRemoteFunction("Funcion", new object[] { "z" }, out salida, out error));
      Assert.Equal(new object[] { "z" }, salida);
      exame.ActualizarSalidas("P1");
      exame.AsignaEmpresa(new object[] { "E1" });
      // The login was refused, so the server throws a FaultException from Recibir, which is
      // expected to surface as a COMException.
      KBiExame sinLogin = Conectar("");
      Assert.Throws<COMException>(() => sinLogin.ActualizarSalidas("P1"));
      Assert.Throws<COMException>(() => sinLogin.AsignaEmpresa(new object[] { "E1" }));
    }

    [Fact]
    public void UnFalloDelServicio_LlegaComoCOMExceptionConSuTexto()
    {
      object salida;
      Assert.Equal("Generic: la sesión no ha hecho ProgramLogin",
        Assert.Throws<COMException>(() => Conectar("").Generic(DBNull.Value, out salida)).Message);
      object parametros = DBNull.Value;
      Assert.Equal("El proveedor Ninguno no tiene filas",
        Assert.Throws<COMException>(() => Leer(Conectar(), "Ninguno", -1, ref parametros)).Message);
    }

    [Fact]
    public void TrasUnaCaida_LasLlamadasQueReintentanRepitenElLogin()
    {
      // Each bridge makes the first call on its dropped channel; Mono fails later calls on it with IOException.
      KBiExame generico = Conectar(), lectura = Conectar(), rechazado = Conectar(""), login = Conectar();
      Guardar(lectura, "Caida", new object[] { new object[] { 1 } });
      // Reopening the host drops every open channel. New sessions start logged out, but the static
      // rows survive, so "Caida" still holds its row.
      host.Close();
      host = KBiExameServer.Program.Abrir(port);

      object salida, parametros = DBNull.Value;
      string error;
      // Generic is expected not to log in again and to fail with the inactivity message instead.
      Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => generico.Generic(DBNull.Value, out salida)).Message);
      // AS_GetRecords is expected to log in again and retry, which reads the row that survived the
      // restart.
      Assert.Equal(new object[] { new object[] { 1 } }, Leer(lectura, "Caida", -1, ref parametros));
      // This bridge's renewed login uses the empty clave again, so the server's refusal text is
      // what comes back.
      Assert.Equal("Usuario o clave vacíos",
        Assert.Throws<COMException>(() => Leer(rechazado, "Caida", -1, ref parametros)).Message);
      Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
      // A successful server login sets the error to an empty string, so a non-empty error with
      // code 0 must be text the bridge adds after the drop.
      Assert.NotEmpty(error);
    }

    [Fact]
    public void UnaEsperaAgotada_NoRepiteLasEscrituras()
    {
      KBiExame guardar = Conectar(), sql = Conectar();
      // Only the bridge holds its channel, so its wait is shortened there.
      foreach (KBiExame exame in new[] { guardar, sql })
      {
        ((IContextChannel)typeof(KBiExame).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(exame))
          .OperationTimeout = TimeSpan.FromMilliseconds(200);
      }
      // On the server side, each Recibir log line is followed by a one-second pause. That pause is
      // longer than the 200 ms timeout, so each call reaches the server before the bridge gives
      // up.
      Retenido log = new Retenido();
      TextWriter consola = Console.Out;
      Console.SetOut(log);
      try
      {
        object salida;
        string error;
        Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => Guardar(guardar, "Espera", new object[] { 1 })).Message);
        Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "insert" }, out salida, out error)).Message);
      }
      finally
      {
        // The server may still be writing or sleeping after the client has timed out. Waiting up
        // to 5 seconds for the EjecutarSQL line keeps it from going to the real console once that
        // console is restored.
        SpinWait.SpinUntil(() => log.ToString().Contains("EjecutarSQL"), 5000);
        Console.SetOut(consola);
      }
      // One log line per operation shows that the timed-out write was not sent again. A retry
      // would have logged the operation a second time.
      Assert.Single(Regex.Matches(log.ToString(), "AS_ApplyUpdates"));
      Assert.Single(Regex.Matches(log.ToString(), "EjecutarSQL"));
    }

    /// <summary>
    /// Holds back the stand-in after it logs each call, so the bridge's wait runs out after the server has the call.
    /// </summary>
    private class Retenido : StringWriter
    {
      public override void WriteLine(string value)
      {
        base.WriteLine(value);
        Thread.Sleep(1000);
      }
    }

    [Fact]
    public void Dispose_CierraElCanal()
    {
      KBiExame exame = Conectar();
      exame.Dispose();
      // After Dispose the bridge's channel is closed, so any further call is expected to fail as a
      // COMException.
      Assert.Throws<COMException>(() => exame.BuscarFechaServidor());
    }
  }
}
