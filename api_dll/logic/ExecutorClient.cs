/*
 * Runs executor requests through one Executor that is created on first use, and returns the result
 * as an ExecutorResponse. Execute creates the Executor with the current Logger, then GetResponse
 * sets IsExecuting for the length of the call. Login failures are rethrown, and any other
 * exception becomes a failed response. Dispose releases the Executor if one was created.
 */
using System;

using Microsoft.Extensions.Logging;

using si.renvilio.next.executor;
using si.renvilio.next.executor.models;

using common.exceptions;

namespace si.renvilio.next.api_dll.logic
{
  public class ExecutorClient : IDisposable
  {
    #region Fields
    private Executor _executor;
    #endregion

    #region Properties

    public bool IsExecuting { get; private set; }
    public DateTime LastAction { get; set; }
    public ILogger Logger { get; set; }

    #endregion

    public ExecutorResponse Execute(ExecutorRequest executorRequest)
    {
      // Logger is handed over only here, so it has to be set before the first Execute; assigning
      // Logger later does not reach the Executor that already exists.
      if (_executor == null) _executor = new Executor(Logger);
      return GetResponse(executorRequest);
    }

    #region Private methods

    private ExecutorResponse GetResponse(ExecutorRequest executorRequest)
    {
      IsExecuting = true;
      ExecutorResponse response = null;
      try
      {
        response = _executor.Execute(executorRequest);
      }
      catch (RenvilioLoginException ex)
      {
        // IsExecuting is cleared before rethrowing because this path skips the shared reset
        // further down.
        IsExecuting = false;
        throw ex;
      }
      catch (Exception ex)
      {
        // Any other failure gives a response with Success false and Message "Restart" instead of
        // an exception, and the exception text is logged.
        response = new ExecutorResponse() { Success = false, Message = "Restart" };
        Logger.LogInformation("ExecutorClient|SendRequestToExecutor|Exception occurred!!: {Exception}", ex.ToString());
      }
      IsExecuting = false;

      // The response, including the one built for a failure, is written to JSON and read back, and
      // that round-tripped object is what callers receive.
      string jsonResponse = response.ToJson();
      response = ExecutorResponse.FromJson(jsonResponse);
      return response;
    }

    #endregion

    #region IDisposable Support

    public void Dispose()
    {
        _executor?.Dispose();
    }
    #endregion
  }
}
