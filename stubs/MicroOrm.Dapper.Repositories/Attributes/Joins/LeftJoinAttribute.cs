// Stand-in for MicroOrm.Dapper.Repositories (not served): marks a navigation property that FindAllAsync<TChild1, TChild2>
// fills from another table, where that table's externalKey equals this entity's key.
using System;

namespace MicroOrm.Dapper.Repositories.Attributes.Joins
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LeftJoinAttribute : Attribute
    {
        public LeftJoinAttribute(string tableName, string key, string externalKey)
        {
            TableName = tableName;
            Key = key;
            ExternalKey = externalKey;
        }

        public string TableName { get; }
        public string Key { get; }
        public string ExternalKey { get; }
    }
}
