/*
 * Holds the names of properties that BuildProperties should skip when it adds fields.
 */
namespace Sellaro.GraphQL.Utility
{
    public class FieldsContext
    {
        public string[] ExcludedProperties { get; set; } = new string[0];
    }
}
