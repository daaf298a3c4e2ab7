namespace Lantedor.Mobile.Core;

public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
	public Resource() : base() { }
}
