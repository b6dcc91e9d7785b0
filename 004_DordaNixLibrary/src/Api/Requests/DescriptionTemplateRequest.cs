using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class DescriptionTemplateRequest
    {
        public string HTMLContent { get; set; }
        public RunTimeEnvironmentEnum RunTimeEnvironment { get; set; }
        public string Title { get; set; }
    }
}
