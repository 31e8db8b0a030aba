/*
 * Names three booking states, numbered implicitly from zero in declaration order.
 */
using System.Runtime.CompilerServices;

namespace zendavio.time.Models
{
    public enum BookingState
    {
        Created,
        Send,
        Acknowledged
    }
}
