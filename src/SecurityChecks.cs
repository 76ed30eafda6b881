using System;
using System.Security.Principal;

namespace CSWinDiag
{
    /// <summary>
    /// Reports the account the tool runs under, since many of the checks depend on its rights.
    /// </summary>
    public class SecurityChecks
    {
        public string CurrentUser()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                bool isAdministrator = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                return "Current user: " + identity.Name + " (Administrator: " + isAdministrator + ")";
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }
    }
}
