namespace SyteNix;

/// <summary>
/// Basic class to define resource constants.
/// </summary>
public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
{}
