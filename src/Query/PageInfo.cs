/*
 * Paging input; ToPagedFieldResolver treats PageIndex as one-based and each Sorts entry as an
 * ordering.
 */
namespace Sellaro.GraphQL.Query
{
    public class PageInfo
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string[] Sorts { get; set; }
    }
}
