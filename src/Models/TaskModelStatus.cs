/*
 * Names two task statuses; Active is zero, the enum's default value.
 */
using System.Runtime.CompilerServices;

namespace zendavio.time.Models
{
    public enum TaskModelStatus
    {
        Active,
        Inactive
    }
}
