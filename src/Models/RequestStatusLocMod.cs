using System;

namespace zendavio.time.Models
{
    public class RequestStatusLocMod : RequestStatus
    {
        public RequestStatusLocMod(int reasonId, Guid deviceId, string status) : base(deviceId, status)
        {
            ReasonId = reasonId;
        }

        public LocationModel LocMod { get; set; }
    }
}
