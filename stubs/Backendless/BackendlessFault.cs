// Stand-in for BackendlessAPI.Exception.BackendlessFault (Backendless .NET SDK): an error answered through a callback.
namespace BackendlessAPI.Exception
{
    public class BackendlessFault
    {
        public BackendlessFault(string message) : this(null, message, null) { }
        public BackendlessFault(string faultCode, string message, string detail)
        {
            FaultCode = faultCode;
            Message = message;
            Detail = detail;
        }

        public string FaultCode { get; }
        public string Message { get; }
        public string Detail { get; }

        public override string ToString() => $"Backendless BackendlessFault. Code: {FaultCode}, Message: {Message}, Detail: {Detail}";
    }
}
