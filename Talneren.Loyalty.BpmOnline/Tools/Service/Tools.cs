// Talneren.Tools services that the BpmOnline Startup registers and nothing calls: they exist with what their
// registration needs and nothing more.
namespace Talneren.Tools.Service
{
    public interface ISearcherService
    {
    }

    /// <summary>
    /// Empty on purpose: registration needs only a concrete type for each interface.
    /// </summary>
    public class SearcherService : ISearcherService
    {
    }
}

namespace Talneren.Tools.Service.JsonRequest
{
    public interface IJsonRequest
    {
    }

    public class JsonRequest : IJsonRequest
    {
    }
}
