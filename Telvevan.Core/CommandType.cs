namespace Telvevan.Core
{
    /// <summary>
    /// Kinds of command sent to the connected devices and clients.
    /// </summary>
    public enum CommandType
    {
        ExamCreated,
        PatientAssigned,
        ServiceToDevice,
        ServiceNotification
    }

    /// <summary>
    /// Authenticates the service's callers.
    /// </summary>
    public interface IAuthenticationService
    {
    }
}
