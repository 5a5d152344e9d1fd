namespace SyteNix;

// An access request, sent as the JSON body of the ObvaRex API's NewAccessFullRequest
public class NewAccessEvent
{
	public string Tag { get; set; }
	public string Member { get; set; }
	public string AppId { get; set; }
	public string App { get; set; }
	/// <summary>
	/// Both 0 when MainPage can't get a location.
	/// </summary>
	public double Latitude { get; set; }
	public double Longitude { get; set; }
}
