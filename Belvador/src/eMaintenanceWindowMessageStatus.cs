namespace Belvador
{
    /// <summary>
    /// Pending: still to be told; All: every notice sent; Error: sending failed.
    /// </summary>
    public enum eMaintenanceWindowMessageStatus
    {
        Pending = 0,
        All = 1,
        Error = 2
    }
}
