/*
 * Carries a list of error messages, each optionally tied to a field name.
 */
namespace DordaNix.Library.Api.Responses
{
    public class ErrorResponse
    {
        public List<ErrorModel> Errors { get; set; } = [];
    }

    public class ErrorModel
    {
        public string? FieldName { get; set; }

        public string? Message { get; set; }
    }
}
