// Stand-in for Creatio's Terrasoft.Core.Configuration: SysSettings read from the table SysSettings(Code, Value).
using System;
using Terrasoft.Core.DB;

namespace Terrasoft.Core.Configuration
{
    public enum StoringObjectState
    {
        NotChanged = 0,
        New = 1,
        Changed = 2,
        Deleted = 3
    }

    public static class SysSettings
    {
        public static T GetValue<T>(UserConnection userConnection, string code, T defaultValue)
        {
            if (userConnection.EntitySchemaManager.FindInstanceByName("SysSettings") == null)
            {
                return defaultValue;
            }
            var value = new Select(userConnection)
                .Column("Value")
                .From("SysSettings")
                .Where("Code").IsEqual(Column.Parameter(code)).ExecuteScalar<string>();
            return string.IsNullOrEmpty(value) ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
