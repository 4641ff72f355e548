/*
 * Reads and writes the processing settings kept in the first row of the SmrProcessingSettings
 * schema. GetSettingsEntity fetches that single row, and the three public methods map its columns
 * to and from ProcessingSettings. The load methods log query errors and fall back to a default
 * instance. Save never creates the row, so it only has an effect once a row exists.
 */
using System;
using Common.Logging;
using Terrasoft.Core;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.Settings
{
    public class ProcessingSettingsStorage
    {
        private readonly UserConnection _userConnection;
        private readonly ILog _logger;

        public ProcessingSettingsStorage(UserConnection userConnection)
        {
            _userConnection = userConnection;
            _logger = LogManager.GetLogger("Loyalty");
        }

        /// <summary>
        /// Copies six fields onto the existing row. Exchange and queue names are not written.
        /// Unlike the load methods, this does not catch errors from the query.
        /// </summary>
        public void Save(ProcessingSettings settings)
        {
            var processingEntity = GetSettingsEntity();
            // No row means nothing is saved and no error is raised, so the call silently does
            // nothing on an empty table.
            if (processingEntity == null)
                return;
            processingEntity.SetColumnValue("RabbitMqHost", settings.RabbitMqHost);
            processingEntity.SetColumnValue("RabbitMqUser", settings.RabbitMqUser);
            processingEntity.SetColumnValue("RabbitMqPassword", settings.RabbitMqPassword);
            processingEntity.SetColumnValue("RabbitMqVirtualHost", settings.RabbitMqVirtualHost);
            processingEntity.SetColumnValue("ProcessingUrl", settings.ProcessingUrl);
            processingEntity.SetColumnValue("AuthToken", settings.AuthToken);

            processingEntity.Save(false, true);
        }

        /// <summary>
        /// A query exception is logged and treated like a missing row, so callers always get an
        /// instance back, never null.
        /// </summary>
        public ProcessingSettings Load()
        {
            Entity processingEntity = null;
            try
            {
                processingEntity = GetSettingsEntity();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
            // Fallback example: with no row, the result has exchange "talneren.loyalty", queue
            // "bpm", and null for host, user, password, virtual host, URL and token.
            if (processingEntity == null)
                return new ProcessingSettings();
            // With a row present, the exchange and queue names come from the row and replace the
            // property defaults.
            return new ProcessingSettings
            {
                RabbitMqHost = processingEntity.GetTypedColumnValue<string>("RabbitMqHost"),
                RabbitMqUser = processingEntity.GetTypedColumnValue<string>("RabbitMqUser"),
                RabbitMqPassword = processingEntity.GetTypedColumnValue<string>("RabbitMqPassword"),
                RabbitMqVirtualHost = processingEntity.GetTypedColumnValue<string>("RabbitMqVirtualHost"),
                ProcessingUrl = processingEntity.GetTypedColumnValue<string>("ProcessingUrl"),
                AuthToken = processingEntity.GetTypedColumnValue<string>("AuthToken"),
                RabbitMqExchangeName = processingEntity.GetTypedColumnValue<string>("RabbitMqExchangeName"),
                RabbitMqQueueName = processingEntity.GetTypedColumnValue<string>("RabbitMqQueueName")
            };
        }

        /// <summary>
        /// Selects every column with RowCount 1 and no ordering. With several rows, which one comes
        /// back is up to the database. Returns null when the table is empty.
        /// </summary>
        private Entity GetSettingsEntity()
        {
            var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("SmrProcessingSettings"))
                {
                    UseAdminRights = false
                };
            esq.AddAllSchemaColumns();
            esq.RowCount = 1;
            var settingses = esq.GetEntityCollection(_userConnection);
            return settingses.Count == 0 ? null : settingses[0];
        }

        /// <summary>
        /// Same lookup and error handling as Load, but fills only ProcessingUrl and AuthToken.
        /// Every other field keeps its constructor value.
        /// </summary>
        public ProcessingSettings TestingSettingsLoad()
        {
            Entity processingEntity = null;
            try
            {
                processingEntity = GetSettingsEntity();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
            if (processingEntity == null)
                return new ProcessingSettings();
            return new ProcessingSettings
            {
                ProcessingUrl = processingEntity.GetTypedColumnValue<string>("ProcessingUrl"),
                AuthToken = processingEntity.GetTypedColumnValue<string>("AuthToken")
            };
        }
    }
}
