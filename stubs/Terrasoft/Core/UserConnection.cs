// Stand-in for Creatio's Terrasoft.Core connections: AppConnection, UserConnection, SystemUserConnection,
// SysUserInfo and DBSecurityEngine, over a PostgreSQL database.
using System;
using System.Collections.Generic;
using System.Globalization;
using Npgsql;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Terrasoft.Core.Entities.Events;

namespace Terrasoft.Core
{
    public class AppConnection
    {
        public AppConnection(string connectionString)
        {
            ConnectionString = connectionString;
            EntitySchemaManager = new EntitySchemaManager(this);
        }

        public string ConnectionString { get; }

        public EntitySchemaManager EntitySchemaManager { get; }

        /// <summary>Listeners that entity saves and deletes call, as Creatio calls its entity event listeners.</summary>
        public List<BaseEntityEventListener> EntityEventListeners { get; } = new List<BaseEntityEventListener>();

        internal NpgsqlConnection OpenConnection()
        {
            var connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }
    }

    public class UserConnection
    {
        public UserConnection(AppConnection appConnection)
        {
            AppConnection = appConnection;
            CurrentUser = new SysUserInfo();
            DBSecurityEngine = new DBSecurityEngine(this);
        }

        public AppConnection AppConnection { get; }

        public SysUserInfo CurrentUser { get; protected set; }

        public DBSecurityEngine DBSecurityEngine { get; }

        public EntitySchemaManager EntitySchemaManager => AppConnection.EntitySchemaManager;

        public DBExecutor EnsureDBConnection() => new DBExecutor(AppConnection.OpenConnection());
    }

    public class SystemUserConnection : UserConnection
    {
        public SystemUserConnection(AppConnection appConnection) : base(appConnection)
        {
        }

        // Creatio loads its caches here; the stand-in has none.
        public void Initialize()
        {
        }

        public void Login(string userName, string timeZoneCode, bool isSystemUser)
        {
            CurrentUser = new SysUserInfo { Name = userName };
        }
    }

    public class SysUserInfo
    {
        public string Name { get; set; }

        public Guid ContactId { get; set; }

        public Guid SysCultureId { get; set; }

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

        /// <summary>
        /// Returns the machine's local time; Creatio's SysUserInfo gives the current time in the
        /// user's time zone.
        /// </summary>
        public DateTime GetCurrentDateTime() => DateTime.Now;
    }

    public class DBSecurityEngine
    {
        private readonly UserConnection _userConnection;

        public DBSecurityEngine(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        /// <summary>True when the admin unit is granted the operation (SysAdminOperationGrantee.CanExecute).</summary>
        public bool GetCanExecuteOperation(string operationCode, Guid adminUnitId)
        {
            var select = new Select(_userConnection)
                .Column(Func.Count("g", "Id"))
                .From("SysAdminOperationGrantee").As("g")
                .InnerJoin("SysAdminOperation").As("o").On("o", "Id").IsEqual("g", "SysAdminOperationId")
                .Where("o", "Code").IsEqual(Column.Parameter(operationCode))
                .And("g", "SysAdminUnitId").IsEqual(Column.Parameter(adminUnitId))
                .And("g", "CanExecute").IsEqual(Column.Parameter(true));
            return select.ExecuteScalar<int>() > 0;
        }
    }
}
