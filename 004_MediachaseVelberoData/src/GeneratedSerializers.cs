// SKELETON
namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
	public class MetaClassSerializer {}
}
