/*
 * Names four kinds of booking: begin, end, project start and project end.
 */
using System.Runtime.CompilerServices;

namespace zendavio.time.Models
{
    public enum BookingModelType
    {
        Begin,
        End,
        ProjectStart,
        ProjectEnd
    }
}
