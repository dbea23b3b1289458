/// <summary>
/// The picture of a location for the travel map. A location view only holds one (mapPhoto);
/// nothing in the scripts reads it.
/// </summary>
public class MapPhotoData {
}
