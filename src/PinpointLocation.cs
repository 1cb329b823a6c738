/// <summary>
/// Holds one location's link and name as public strings.
/// </summary>
public class PinpointLocation
{
    public string link;
    public string name;
}
