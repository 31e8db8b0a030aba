/*
 * Names two request statuses, clocked in and clocked out.
 */
using System.Runtime.CompilerServices;

namespace zendavio.time.Models
{
    public enum RequestStatusEnum
    {
        ClockedIn,
        ClockedOut
    }
}
