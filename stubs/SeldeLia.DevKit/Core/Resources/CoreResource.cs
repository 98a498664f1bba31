// Replaces the maker's framework: the shared messages, read from CoreResource.resx beside this file.
namespace SeldeLia.DevKit.Core.Resources;

public class CoreResource
{
}
