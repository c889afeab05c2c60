/*
 * Exposes a WCF session service to COM clients: each IKBiExame and Midas.IAppServer call is
 * forwarded through the channel in com, with variant-style object arguments cast or wrapped into
 * object[] on the way in and exceptions translated into COMException on the way out. Set_Appserver
 * must run before any other call because it creates the channel. ProgramLogin should follow it,
 * since it saves the login data that InicializaServer replays. Several methods catch a
 * CommunicationException, rebuild the channel, log in again through InicializaServer and then
 * repeat their call once; the rest only translate the error. Dispose releases the channel.
 */
using System;
using System.Runtime.InteropServices;
using KBiExameBD.ServiceReference;
using KactusDiscovery;


namespace KBiExameBD
{
  [Guid("8592AF6A-1864-4E16-AAB0-A5A8738CFE9B")]
  [ProgId("KBiExameBD.KBiExame")]
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.AutoDual)]
  public class KBiExame : IKBiExame, Midas.IAppServer, IDisposable
  {

    #region "Declaración de variables globales"

    /// <summary>
    /// Null until Set_Appserver runs, so an earlier call fails with a NullReferenceException that
    /// the catch-all clauses turn into a COMException.
    /// </summary>
    private IKBiExameWCF com;
    /// <summary>
    /// Appended to the exception type name for timeouts and, in several general methods, for
    /// communication errors. The AS_ methods and Generic append it with no separator, while the
    /// other methods put two spaces in between.
    /// </summary>
    private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

    /// <summary>
    /// Login input and output kept by ProgramLogin; g_data_in is what InicializaServer sends again
    /// on each reconnect.
    /// </summary>
    private object g_data_in;
    private object g_data_out;
    private string g_Txterror;
    /// <summary>
    /// Address from the last Set_Appserver call, reused by InicializaServer to rebuild the channel.
    /// </summary>
    private string g_servidor;
    private string g_puerto;

    #endregion "Declaración de variables globales"

    #region "Constructor"
    public KBiExame()
    {
       
    }
    #endregion "Constructor"
    #region "Métodos AppServer"

    /// <summary>
    /// Applies a delta through the service. A null result is returned as DBNull.Value, so the COM
    /// caller receives a null variant instead of an empty one.
    /// </summary>
    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      try
      {
        object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        return (valor == null) ? (DBNull.Value) : (valor);
      }
      catch (System.ServiceModel.FaultException exception)
      {
        // FaultException derives from CommunicationException, so it must be caught first. This way
        // a fault raised by the service is passed on as a COMException without reconnecting.
        throw new COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException)
      {
        // The channel failed rather than the service, so it is rebuilt with a fresh login and the
        // call is repeated once. If the repeated call throws, the sibling catch clauses do not see
        // it, and it reaches the COM caller unchanged.
        this.InicializaServer();
        object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        return (valor == null) ? (DBNull.Value) : (valor);
      }
      catch (System.TimeoutException exception)
      {
        // Yields, for example, "System.TimeoutException" followed directly by Message.
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
      }
      catch (Exception exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
      }
    }

    /// <summary>
    /// Normalizes the arguments before the call. A null CommandText becomes "", and a DBNull Params
    /// becomes the one-element array {""}. An object[] Params is sent as is, and any other value is
    /// wrapped in a one-element array.
    /// </summary>
    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
    {
      if (CommandText == null)
      {
        CommandText = "";
      }
      if (Params is DBNull)
      {
        Params = "";
      }
      object[] vLocal;
      if (Params is System.Object[])
      {
        vLocal = (object[])Params;
      }
      else
      {
        vLocal = new object[1] { Params };
      }
      try
      {
        object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vLocal, ref OwnerData);
        // Params is reset to "" after the call, so the array the service passes back by ref is not
        // handed to the caller.
        Params = "";
        return retorno;
      }
      catch (System.ServiceModel.FaultException exception)
      {
        throw new COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException)
      {
        this.InicializaServer();
        object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vLocal, ref OwnerData);
        Params = "";
        return retorno;

      }
      catch (System.TimeoutException)
      {
        // Unlike the other AS_ methods, a timeout here also triggers a reconnect and a single
        // retry instead of a COMException.
        this.InicializaServer();
        object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vLocal, ref OwnerData);
        Params = "";
        return retorno;
      }
      catch (Exception exception)
      {
        throw new COMException(exception.GetType().FullName + exception.Message);
      }
    }

    public object AS_DataRequest(string ProviderName, object Data)
    {
      // Runs before the try. A DBNull Data becomes {""}, but any other non-array value raises an
      // InvalidCastException that none of the catch clauses below handles.
      object[] vLocal = (Data is DBNull) ? (new object[1] { "" }) : ((object[])Data);
      try
      {
        return com.AS_DataRequest(ProviderName, vLocal);
      }
      catch (System.ServiceModel.FaultException exception)
      {
        throw new COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException)
      {
        // Reconnect and login, then the same request is sent once more on the new channel.
        this.InicializaServer();
        return com.AS_DataRequest(ProviderName, vLocal);
      }
      catch (System.TimeoutException exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
      }
      catch (Exception exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
      }
    }

    /// <summary>
    /// Takes no arguments, so a retry after reconnecting simply repeats the request.
    /// </summary>
    public object AS_GetProviderNames()
    {
      try
      {
        return com.AS_GetProviderNames();
      }
      catch (System.ServiceModel.FaultException exception)
      {
        throw new COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException)
      {
        this.InicializaServer();
        return com.AS_GetProviderNames();
      }
      catch (System.TimeoutException exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
      }
      catch (Exception exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
      }
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      try
      {
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (System.ServiceModel.FaultException exception)
      {
        throw new COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException)
      {
        this.InicializaServer();
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (System.TimeoutException exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
      }
      catch (Exception exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
      }
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      try
      {
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (System.ServiceModel.FaultException exception)
      {
        throw new COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException)
      {
        this.InicializaServer();
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (System.TimeoutException exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
      }
      catch (Exception exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
      }
    }

    /// <summary>
    /// Unlike the other AS_ methods, this one never reconnects: a CommunicationException is
    /// reported as a COMException carrying its own message.
    /// </summary>
    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      try
      {
        com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
      }
      catch (System.ServiceModel.FaultException exception)
      {
        throw new COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
        throw new COMException(exception.Message);
      }
      catch (System.TimeoutException exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
      }
      catch (Exception exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
      }
    }

    #endregion "Métodos AppServer"

    #region "Función para inicializar Servidor"

    //Inicializa Servidor
    private void InicializaServer()
    {
      // Rebuilds the channel from the saved server and port, which aborts the old one, and then
      // replays the saved login on the new session. The login must come after the rebuild because
      // it belongs to the channel it was sent on.
      Set_Appserver(g_servidor, g_puerto);

      // Only a result of 1 counts as a failed login here. ProgramLogin returns 0 for communication
      // and timeout failures, so those fall through, and the caller's retry then runs on the new
      // channel.
      if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
      {
          throw new COMException(g_Txterror);
      }
    }
    #endregion "Función para inicializar Servidor"

    #region "Metodos Generales"

    public void Set_Appserver(string servidor, string puerto)
    {
      // Saved before the channel is replaced, so that InicializaServer can reconnect to the same
      // address later.
      g_servidor = servidor;
      g_puerto = puerto;
      // Aborts the previous channel and replaces it; the service contract requires a session, so
      // state set by earlier calls such as the login belonged to the old channel.
      if (com != null)
      {
        ((System.ServiceModel.IClientChannel)com).Abort();
      }
      // The new channel is taken from a ServiceWrapper built for this server and port.
      com = new ServiceWrapper<IKBiExameWCF>(servidor, puerto).Channel;
    }

    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
    {
      try
      {
        // Saved before the call, so the input of a login that fails is still what InicializaServer
        // will replay.
        g_data_in = p_data_in;
        // A non-array p_data_in raises an InvalidCastException here, which the last catch clause
        // reports as a COMException.
        object[] pDataIN = (object[])p_data_in;
        object[] pDataOUT;
        int retorno = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
        p_data_out = pDataOUT;
        return retorno;
      }
      catch (System.ServiceModel.FaultException exception)
      {
        throw new COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
        // Communication and timeout failures are not thrown. The method returns 0, with p_data_out
        // set to 0 and the exception message in p_txtError.
        p_data_out = 0;
        p_txtError = exception.Message;
        return 0;
      }
      catch (TimeoutException exception)
      {
        p_data_out = 0;
        p_txtError = exception.Message;
        return 0;
      }
      catch (Exception exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
    }



    public int Generic(object pDataIN, out object pDataOUT)
    {
      // Outside the try. DBNull becomes {""}, and any other non-array value throws an
      // InvalidCastException straight to the caller.
      object[] vBidimensional = (pDataIN is DBNull) ? (new object[1] { "" }) : ((object[])pDataIN);
      try
      {
        object[] vBidimensionalSalida;
        int retorno = com.Generic(vBidimensional, out vBidimensionalSalida);
        // The object[] filled by the service is handed to the COM caller through the object out
        // parameter.
        pDataOUT = vBidimensionalSalida;
        return retorno;
      }
      catch (System.ServiceModel.FaultException exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
        // No reconnect here; the caller gets the exception type name followed directly by Message.
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
      }
      catch (System.TimeoutException exception)
      {
        throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
      }
      catch (Exception exception)
      {
        throw new COMException(exception.GetType().FullName + exception.Message);
      }

    }

    /// <summary>
    /// Returns the DateTime reported by the service.
    /// </summary>
    public System.DateTime BuscarFechaServidor() {
      try
      {
        return com.BuscarFechaServidor();
      }
      catch (System.ServiceModel.FaultException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
          // Here and in the general methods below, the type name and the text are joined by two
          // spaces, for example "System.ServiceModel.CommunicationException  " followed by
          // Message.
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (System.TimeoutException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (Exception exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
      }
    
    }

    public void ActualizarSalidas(string pStCodProg) {
      try
      {
        com.ActualizarSalidas(pStCodProg);
      }
      catch (System.ServiceModel.FaultException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (System.TimeoutException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch(Exception exception){
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
      }
    
    }

    /// <summary>
    /// The program array is cast inside the try, so a non-array argument surfaces as a COMException
    /// that starts with "System.InvalidCastException  ".
    /// </summary>
    public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT){
      try
      {
        object[] vBidimensional = (object[])pArrPrograma;
        object[] Pathresults;
        com.BuscarPathProgramaArreglo(vBidimensional, pStParams, pStTipUsua, pStCodUsua, out Pathresults);
        // The service's result array is passed back through the object out parameter.
        pDataOUT = Pathresults;
      }
      catch (System.ServiceModel.FaultException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (System.TimeoutException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch(Exception exception){
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
      }
    }

    /// <summary>
    /// Returns the service's integer result unchanged once pDataIN is cast to object[].
    /// </summary>
    public int GenerarRMT(Object pDataIN)
    {
      try
      {
        Object[] vBidimensional = (object[])pDataIN;
        return com.GenerarRMT(vBidimensional);
      }
      catch (System.ServiceModel.FaultException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (System.TimeoutException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch(Exception exception){
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
      }
    
    }

    /// <summary>
    /// Sends the array to the service and returns nothing. Errors, including a failed cast, come
    /// back as COMException.
    /// </summary>
    public void AsignaEmpresa(Object pDataIN){
      try
      {
        Object[] vBidimensional = (object[])pDataIN;
        com.AsignaEmpresa(vBidimensional);
      }
      catch (System.ServiceModel.FaultException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (System.TimeoutException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (Exception exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
      }
    
    }

    /// <summary>
    /// Of the general methods, only this one reconnects and retries on a CommunicationException.
    /// </summary>
    public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
    {
      try
      {
        object[] vBidimensional = (object[])pDataIN;
        object[] vBidimensionalSalida;
        int retorno = com.EjecutarSQL(vBidimensional, out vBidimensionalSalida, out pStError);
        pDataOUT = vBidimensionalSalida;
        return retorno;
      }
      catch (System.ServiceModel.FaultException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException)
      {
      	  // Reconnects and logs in again, then casts pDataIN anew and runs the request once more.
      	  // pStError and pDataOUT come from that second call.
      	  InicializaServer();
          Object[] vBidimensional = (object[])pDataIN;
          object[] vBidimensionalSalida;
          int retorno = com.EjecutarSQL(vBidimensional, out vBidimensionalSalida, out pStError);
          pDataOUT = vBidimensionalSalida;
          return retorno;
      }
      catch (System.TimeoutException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (Exception exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
      }
    }

    /// <summary>
    /// Calls a server function by name with the array in pDataIn. Communication errors are not
    /// retried.
    /// </summary>
    public int ExecRemoteFunction(string FunctionName, object pDataIn, out object pDataOut, out string pStError){
      try
      {
        object[] vBidimensional = (object[])pDataIn;
        object[] a_DataOUT;
        int retorno = com.ExecRemoteFunction(FunctionName, vBidimensional, out a_DataOUT, out pStError);
        pDataOut = a_DataOUT;
        return retorno;
      }
      catch (System.ServiceModel.FaultException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.Message);
      }
      catch (System.ServiceModel.CommunicationException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (System.TimeoutException exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
      }
      catch (Exception exception)
      {
          throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
      }
    }
    #endregion "Metodos Generales"

    #region "Eventos WCF"

    private void OnChannelFaulted(object sender, EventArgs e)
    {
    }

    #endregion "Eventos WCF"

    #region "Destructor"

    /// <summary>
    /// A faulted WCF channel cannot be closed gracefully, so it is aborted, while a channel in any
    /// other state is closed normally. Nothing happens when Set_Appserver was never called.
    /// </summary>
    public void Dispose()
    {
      if (com != null)
      {
        if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
        {
          ((System.ServiceModel.IClientChannel)com).Abort();
        }
        else
        {
          ((System.ServiceModel.IClientChannel)com).Close();
        }
      }
    }

    #endregion "Destructor"
  }
}
