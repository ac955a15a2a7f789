/*
 * Output object type named after TEntity; ObjectGraphTypeBuilder fills in its fields and is given
 * a new FieldsContext for each constructed type.
 */
using GraphQL.Types;
using Sellaro.GraphQL.Utility;

namespace Sellaro.GraphQL.Query
{
    public class ResultGraphObjectType<TEntity> : ObjectGraphType<TEntity>
    {
        public ResultGraphObjectType(ObjectGraphTypeBuilder objectGraphTypeBuilder)
        { 
            Name = typeof(TEntity).Name;
            objectGraphTypeBuilder.BuildProperties<TEntity>(this, new FieldsContext());
        }
    }
}
