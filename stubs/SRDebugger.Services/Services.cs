// Stand-in for the SRDebugger.Services types that the in-src fragment
// src/SRDebugger/Services/ServiceTypes.cs uses but doesn't hold (IConsoleService, BugReport).
namespace SRDebugger.Services
{
    public interface IConsoleService
    {
    }

    public class BugReport
    {
        public string UserDescription;
        public string Email;
    }
}
