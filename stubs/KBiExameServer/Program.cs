// Stand-in for the application server, which can't be had here: it hosts the bridge's own contract
// IKBiExameWCF and answers every call from the values the caller sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiExameBD.ServiceReference;
using KactusDiscovery;


namespace KBiExameServer
{
  public static class Program
  {
    /// <summary>
    /// Opens the service at net.tcp://localhost:port/IKBiExameWCF.
    /// </summary>
    public static ServiceHost Abrir(int port)
    {
      ServiceHost host = new ServiceHost(typeof(Servicio));
      ObjectArrayKnownType.AddTo(host.AddServiceEndpoint(typeof(IKBiExameWCF), new NetTcpBinding(SecurityMode.None),
        "net.tcp://localhost:" + port + "/IKBiExameWCF"));
      host.Open();
      return host;
    }

    static void Main(string[] args)
    {
      ServiceHost host = Abrir(int.Parse(args[0]));
      Console.WriteLine("KBiExameServer escuchando en el puerto " + args[0] + "; Enter para terminar");
      // Without a console (started in the background) it runs until it is stopped.
      if (Console.ReadLine() == null)
      {
        Thread.Sleep(Timeout.Infinite);
      }
      host.Close();
    }
  }

  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
  public class Servicio : IKBiExameWCF
  {
    // Rows and params of each provider, shared by all sessions for the life of the process.
    private static readonly Dictionary<string, List<object>> filas = new Dictionary<string, List<object>>();
    private static readonly Dictionary<string, object> parametros = new Dictionary<string, object>();

    private bool conectado;

    private void Recibir(string operacion, params object[] valores)
    {
      Console.WriteLine(operacion + "(" + string.Join(", ", valores.Select(Mostrar)) + ")");
      if (!conectado)
      {
        throw new FaultException(operacion + ": la sesión no ha hecho ProgramLogin");
      }
    }

    private static string Mostrar(object valor)
    {
      if (valor is object[])
      {
        return "{ " + string.Join(", ", ((object[])valor).Select(Mostrar)) + " }";
      }
      return (valor == null) ? "null" : (valor is string) ? "\"" + valor + "\"" : valor.ToString();
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      Console.WriteLine("ProgramLogin(" + Mostrar(pDataIN) + ")");
      pDataOUT = null;
      if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
      {
        pStError = "Usuario o clave vacíos";
        return 1;
      }
      conectado = true;
      pDataOUT = new object[] { pDataIN[0] };
      pStError = "";
      return 0;
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      Recibir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
      lock (filas)
      {
        if (!filas.ContainsKey(ProviderName))
        {
          filas[ProviderName] = new List<object>();
        }
        filas[ProviderName].AddRange((object[])Delta);
      }
      ErrorCount = 0;
      return null;
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
      Recibir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
      lock (filas)
      {
        if (!filas.ContainsKey(ProviderName))
        {
          throw new FaultException("El proveedor " + ProviderName + " no tiene filas");
        }
        object[] resultado = filas[ProviderName].Take(Count >= 0 ? Count : int.MaxValue).ToArray();
        RecsOut = resultado.Length;
        parametros[ProviderName] = Params;
        return resultado;
      }
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
      Recibir("AS_DataRequest", ProviderName, Data);
      return Data;
    }

    public object AS_GetProviderNames()
    {
      Recibir("AS_GetProviderNames");
      lock (filas)
      {
        return filas.Keys.ToArray<object>();
      }
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      Recibir("AS_GetParams", ProviderName, OwnerData);
      lock (filas)
      {
        object valor;
        return parametros.TryGetValue(ProviderName, out valor) ? valor : null;
      }
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      Recibir("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
      lock (filas)
      {
        List<object> lista;
        return filas.TryGetValue(ProviderName, out lista) ? lista.FirstOrDefault(fila => Equals(((object[])fila)[0], Row)) : null;
      }
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      Recibir("AS_Execute", ProviderName, CommandText, Params, OwnerData);
      lock (filas)
      {
        parametros[ProviderName] = Params;
      }
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
      Recibir("Generic", (object)pDataIN);
      pDataOUT = pDataIN;
      return pDataIN.Length;
    }

    public DateTime BuscarFechaServidor()
    {
      Recibir("BuscarFechaServidor");
      return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      Recibir("ActualizarSalidas", pStCodProg);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
      Recibir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
      pDataOUT = pArrPrograma;
    }

    public int GenerarRMT(object[] pDataIN)
    {
      Recibir("GenerarRMT", (object)pDataIN);
      return pDataIN.Length;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
      Recibir("AsignaEmpresa", (object)pDataIN);
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      Recibir("EjecutarSQL", (object)pDataIN);
      pDataOUT = pDataIN;
      pStError = "";
      return pDataIN.Length;
    }

    public int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError)
    {
      Recibir("ExecRemoteFunction", FunctionName, pDataIn);
      pDataOut = pDataIn;
      pStError = "";
      return pDataIn.Length;
    }
  }
}
