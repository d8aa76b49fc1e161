// Stand-in for BackendlessAPI.Async.AsyncCallback (Backendless .NET SDK): the response and fault handlers of a call.
using BackendlessAPI.Exception;

namespace BackendlessAPI.Async
{
    public delegate void ResponseHandler<T>(T response);
    public delegate void ErrorHandler(BackendlessFault fault);

    public class AsyncCallback<T>
    {
        public ResponseHandler<T> ResponseHandler;
        public ErrorHandler ErrorHandler;

        public AsyncCallback(ResponseHandler<T> responseHandler, ErrorHandler errorHandler)
        {
            ResponseHandler = responseHandler;
            ErrorHandler = errorHandler;
        }
    }
}
