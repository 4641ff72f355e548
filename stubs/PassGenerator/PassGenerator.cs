// Stand-in for dotnet-passbook's Passbook.Generator.PassGenerator (package not served here):
// the BpmOnline Startup only registers it, so it has no members.
namespace Passbook.Generator
{
    public class PassGenerator
    {
    }
}
