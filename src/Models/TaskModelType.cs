/*
 * Names two task types, custom and favorite; Custom is the default.
 */
using System.Runtime.CompilerServices;

namespace zendavio.time.Models
{
    public enum TaskModelType
    {
        Custom,
        Favorite
    }
}
