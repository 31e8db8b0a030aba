using zendavio.time.Models;

namespace zendavio.time.LocationService;

public class GeoLoc
{
    /// <summary>Current location, null while none is known.</summary>
    public LocationModel CLocObj { get; private set; }

    /// <summary>Last known location, null while none is known.</summary>
    public LocationModel LLocObj { get; private set; }

    public async Task GetCurrentLocation()
    {
        CLocObj = ToLocationModel(await Geolocation.GetLocationAsync());
    }

    public async Task GetLastLocation()
    {
        LLocObj = ToLocationModel(await Geolocation.GetLastKnownLocationAsync());
    }

    private static LocationModel ToLocationModel(Location location)
    {
        if (location == null)
        {
            return null;
        }
        return new LocationModel
        {
            Latitude = location.Latitude,
            Longitude = location.Longitude,
            Accuracy = location.Accuracy,
            Time = location.Timestamp
        };
    }
}
