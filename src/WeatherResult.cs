/*
 * Holds a list of PinpointLocation entries, each with a link and a name.
 */
using System.Collections.Generic;

public class WeatherResult
{
    public List<PinpointLocation> pinpointLocations;
}
