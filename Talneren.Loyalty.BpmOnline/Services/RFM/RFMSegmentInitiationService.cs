/*
 * Recomputes the recency, frequency and monetary segment of every contact and writes back only
 * what changed, reporting progress over a notification channel. All contacts and all three kinds
 * of segment are loaded into memory. RFMSegmentService assigns each contact to segments and counts
 * how many contacts fall into each segment. Changed contact segment ids and changed segment
 * quantities are then written in batched SQL. A SegmentationMetrics object shared by the main flow
 * and a one-second timer accumulates counters, and the timer turns those counters into a
 * percentage posted to the channel. The final message always carries Complete, and on failure it
 * also carries Error.
 */
using Common.Logging;
using Talneren.Loyalty.Achievements;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
	public class RFMSegmentInitiationService : IRFMSegmentInitiationService
    {
        private readonly UserConnection _userConnection;
        /// <summary>
        /// Does the per-contact segment assignment and the per-segment contact counting; this class
        /// only loads data, compares results and persists them.
        /// </summary>
        private readonly IRFMSegmentService _segmentService;
        private readonly ILog _logger;


        public RFMSegmentInitiationService(UserConnection userConnection, IRFMSegmentService segmentateService)
        {
            _userConnection = userConnection;
            _segmentService = segmentateService;
            _logger = LogManager.GetLogger("Loyalty");
        }

		public void SegmentAllContacts(INotificationChannel notificationChannel)
		{
			var metrics = new SegmentationMetrics(notificationChannel);
			
			try
			{
				// Progress is first posted one second after the start and then every second after
				// that, from a timer thread. Meanwhile this thread keeps changing the counters on
				// the same metrics object.
				var timer = new Timer(SendMetrics, metrics, 1000, 1000);
				var contacts = LoadContacts();
				metrics.ContactsCount = contacts.Count;
				// Until the real number of changed contacts is known, every contact is assumed to
				// need an update, which weights the progress formula toward the update phase.
				metrics.ContactsForUpdateCount = metrics.ContactsCount;
				var recencySegments = LoadRecencySegments();
				var frequencySegments = LoadFrequencySegments();
				var monetarySegments = LoadMonetarySegments();
				// SegmentsCount and SegmentsForUpdateCount must be set before segment counting
				// begins, because Progress divides by them.
				metrics.SegmentsCount = recencySegments.Count + frequencySegments.Count + monetarySegments.Count;
				metrics.SegmentsForUpdateCount = metrics.SegmentsCount;
				var contactsForUpdate = Segment(contacts, recencySegments, frequencySegments, monetarySegments, metrics);
				// From here on, only contacts whose segment ids differ count as pending updates,
				// and Progress re-weights its contact phases accordingly.
				metrics.ContactsForUpdateCount = contactsForUpdate.Count;
				// Quantities are counted against all loaded contacts, not just the changed ones,
				// so every segment's stored Quantity is checked.
				var segmentedRecency = CountSegmentsQuantity(contacts, recencySegments, metrics);
				var segmentedFrequency = CountSegmentsQuantity(contacts, frequencySegments, metrics);
				var segmentedMonetary = CountSegmentsQuantity(contacts, monetarySegments, metrics);
				metrics.SegmentsForUpdateCount = segmentedRecency.Count + segmentedFrequency.Count + segmentedMonetary.Count;
				UpdateContactsSegments(contactsForUpdate, metrics);
				UpdateSegmentsQuantity(segmentedRecency, metrics);
				UpdateSegmentsQuantity(segmentedFrequency, metrics);
				UpdateSegmentsQuantity(segmentedMonetary, metrics);
				// The timer is stopped before the final send so that the last message posted
				// carries Complete.
				timer.Dispose();
				metrics.Complete = true;
				SendMetrics(metrics);
			}
			catch (Exception ex)
			{
				_logger.Error("RFM segmentation error", ex);
				metrics.Complete = true;
				metrics.Error = true;
				SendMetrics(metrics);
			}
		}
		
        /// <summary>
        /// Returns new Contact objects for contacts whose recency, frequency or monetary segment id
        /// came out different from the stored one. ContactRFMCalculatedCount is advanced once per
        /// contact for progress reporting.
        /// </summary>
        private IList<Contact> Segment(IDictionary<Guid, Contact> contacts, IList<RecencySegment> recencySegments, IList<FrequencySegment> frequencySegments, IList<MonetarySegment> monetarySegments, SegmentationMetrics metrics)
        {
            var contactsForUpdate = new List<Contact>(100);
            foreach (var cNode in contacts)
            {
                var segmentedContact = _segmentService.Segment(cNode.Value, recencySegments, frequencySegments, monetarySegments);
				metrics.ContactRFMCalculatedCount++;
                if (CheckValuesChanged(cNode.Value, segmentedContact))
                {
                    contactsForUpdate.Add(segmentedContact);
                }
            }

            return contactsForUpdate;
        }

        /// <summary>
        /// Only the three segment ids are compared. The raw recency, frequency and monetary values
        /// are not written back by this class, so they are not part of the check. A change from
        /// null to an id or back counts as a change.
        /// </summary>
        private bool CheckValuesChanged(Contact oldContact, Contact contact)
        {
            if (oldContact.RecencySegmentId != contact.RecencySegmentId ||
                oldContact.FrequencySegmentId != contact.FrequencySegmentId ||
                oldContact.MonetarySegmentId != contact.MonetarySegmentId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For each segment, counts the contacts whose value falls in its range and returns a copy
        /// carrying the new count. Only segments whose count differs from the stored Quantity are
        /// returned. For example, if segment A stores 40 and now counts 40 while segment B stores
        /// 12 and now counts 15, only B is returned, with Quantity 15.
        /// </summary>
        private IList<IRFMSegment> CountSegmentsQuantity(IDictionary<Guid, Contact> contacts, IEnumerable<IRFMSegment> segments, SegmentationMetrics metrics)
        {
            var segmentsForUpdate = new List<IRFMSegment>(10);
            foreach (var segment in segments)
            {
                int quantity = _segmentService.CountSegmentQuantity(segment, contacts);
				metrics.SegmentQuantityCalculatedCount++;
				if (quantity != segment.Quantity)
                {
                    IRFMSegment s = null;
                    if (segment is RecencySegment)
                    {
                        // The copy keeps the segment's id and bounds and takes the new count.
                        // Recency and frequency bounds are cast to int for their constructors,
                        // while monetary bounds keep their type.
                        s = new RecencySegment(segment.Id, (int)segment.From, (int)segment.Before, quantity);
                    }
                    else if (segment is FrequencySegment)
                    {
                        s = new FrequencySegment(segment.Id, (int)segment.From, (int)segment.Before, quantity);
                    }
                    else if (segment is MonetarySegment)
                    {
                        s = new MonetarySegment(segment.Id, segment.From, segment.Before, quantity);
                    }
                    segmentsForUpdate.Add(s);
                }
            }

            return segmentsForUpdate;
        }

        /// <summary>
        /// Loads every row of the Contact table into a dictionary keyed by contact id. The three
        /// raw metrics are read as non-null values, and the three segment ids as nullable, with a
        /// database null becoming null.
        /// </summary>
        private IDictionary<Guid, Contact> LoadContacts()
        {
            var contacts = new Dictionary<Guid, Contact>();

            var contactSelect = new Select(_userConnection)
                .From("Contact")
                .Column("Id")
                .Column("SmrRecency")
                .Column("SmrFrequency")
                .Column("SmrMonetary")
                .Column("SmrRecencySegmentId")
                .Column("SmrFrequencySegmentId")
                .Column("SmrMonetarySegmentId") as Select;
            contactSelect.SpecifyNoLockHints(true);

            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = contactSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        // Values are read by ordinal, so the order of the Column calls above must
                        // match these indexes.
                        Guid id = reader.GetGuid(0);
                        int recency = reader.GetInt32(1);
                        int frequency = reader.GetInt32(2);
                        decimal monetary = reader.GetDecimal(3);
                        Guid? recencySegmentId = reader.IsDBNull(4) ? (Guid?)null : reader.GetGuid(4);
                        Guid? frequencySegmentId = reader.IsDBNull(5) ? (Guid?)null : reader.GetGuid(5);
                        Guid? monetarySegmentId = reader.IsDBNull(6) ? (Guid?)null : reader.GetGuid(6);
                        var contact = new Contact(id, recency, frequency, monetary, recencySegmentId, frequencySegmentId, monetarySegmentId);
                        contacts.Add(contact.Id, contact);
                    }
                }
            }

            return contacts;
        }

        /// <summary>
        /// Loads all recency segments with their bounds and stored Quantity. The frequency and
        /// monetary loaders below follow the same shape against their own tables.
        /// </summary>
        private IList<RecencySegment> LoadRecencySegments()
        {
            var segments = new List<RecencySegment>();

            var segmentSelect = new Select(_userConnection)
                .From("SmrRecencySegment")
                .Column("Id")
                .Column("From")
                .Column("Before")
                .Column("Quantity") as Select;
            segmentSelect.SpecifyNoLockHints(true);

            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = segmentSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var segment = new RecencySegment(reader.GetGuid(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3));
                        segments.Add(segment);
                    }
                }
            }

            return segments;
        }

        private IList<FrequencySegment> LoadFrequencySegments()
        {
            var segments = new List<FrequencySegment>();

            var segmentSelect = new Select(_userConnection)
                .From("SmrFrequencySegment")
                .Column("Id")
                .Column("From")
                .Column("Before")
                .Column("Quantity") as Select;
            segmentSelect.SpecifyNoLockHints(true);

            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = segmentSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var segment = new FrequencySegment(reader.GetGuid(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3));
                        segments.Add(segment);
                    }
                }
            }

            return segments;
        }

        private IList<MonetarySegment> LoadMonetarySegments()
        {
            var segments = new List<MonetarySegment>();

            var segmentSelect = new Select(_userConnection)
                .From("SmrMonetarySegment")
                .Column("Id")
                .Column("From")
                .Column("Before")
                .Column("Quantity") as Select;
            segmentSelect.SpecifyNoLockHints(true);

            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = segmentSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        // Monetary segments read their bounds as decimal, unlike the int bounds of
                        // recency and frequency.
                        var segment = new MonetarySegment(reader.GetGuid(0), reader.GetDecimal(1), reader.GetDecimal(2), reader.GetInt32(3));
                        segments.Add(segment);
                    }
                }
            }

            return segments;
        }

        /// <summary>
        /// Sends the contact updates as semicolon-joined SQL texts, 500 statements per CustomQuery,
        /// all on one connection. For example, 1203 changed contacts become batches of 500, 500 and
        /// 203, and ContactsUpdatedCount grows by each batch size after that batch runs.
        /// </summary>
        private void UpdateContactsSegments(IList<Contact> contacts, SegmentationMetrics metrics)
        {
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
			{
				int counter = 0;
				var sb = new StringBuilder();
				foreach (var contact in contacts)
                {
                    sb.Append(GetContactSegmentsUpdate(contact).GetSqlText());
                    sb.Append(';');
                    counter++;
                    if (counter == 500)
                    {
						new CustomQuery(_userConnection, sb.ToString()).Execute(dbExecutor);
						metrics.ContactsUpdatedCount += counter;
						counter = 0;
						sb.Clear();
                    }
                }


                // This flushes the final partial batch. An empty list sends nothing.
                if (counter > 0)
                {
                    new CustomQuery(_userConnection, sb.ToString()).Execute(dbExecutor);
                    metrics.ContactsUpdatedCount += counter;
                }
            }
        }

        /// <summary>
        /// Writes changed segment quantities using the same 500-statement batching as the contact
        /// updates, advancing SegmentsUpdatedCount per batch. It is called once for each of the
        /// three segment kinds.
        /// </summary>
        private void UpdateSegmentsQuantity(IList<IRFMSegment> segments, SegmentationMetrics metrics)
        {
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
			{
				int counter = 0;
				var sb = new StringBuilder();
				foreach (var segment in segments)
                {
                    sb.Append(GetSegmentQuantityUpdate(segment).GetSqlText());
                    sb.Append(';');
                    counter++;
					if (counter == 500)
					{
						new CustomQuery(_userConnection, sb.ToString()).Execute(dbExecutor);
						metrics.SegmentsUpdatedCount += counter;
						counter = 0;
						sb.Clear();
					}
				}

                if (counter > 0)
                {
                    new CustomQuery(_userConnection, sb.ToString()).Execute(dbExecutor);
                    metrics.SegmentsUpdatedCount += counter;
                }
            }
        }

        /// <summary>
        /// Builds an Update statement that sets all three segment ids at once, so a null id in the
        /// contact writes a null to its column.
        /// </summary>
        private Update GetContactSegmentsUpdate(Contact contact)
        {
            var update = new Update(_userConnection, "Contact")
                .Set("SmrRecencySegmentId", Column.Const(contact.RecencySegmentId))
                .Set("SmrFrequencySegmentId", Column.Const(contact.FrequencySegmentId))
                .Set("SmrMonetarySegmentId", Column.Const(contact.MonetarySegmentId))
                .Where("Id").IsEqual(Column.Const(contact.Id));
            return update;
        }

        /// <summary>
        /// Dispatches on the runtime type to the table-specific overload and returns null when the
        /// segment is none of the three known kinds.
        /// </summary>
        private Update GetSegmentQuantityUpdate(IRFMSegment segment)
        {
            var recencySegment = segment as RecencySegment;
            if (recencySegment != null)
            {
                return GetSegmentQuantityUpdate(recencySegment);
            }
            var frequencySegment = segment as FrequencySegment;
            if (frequencySegment != null)
            {
                return GetSegmentQuantityUpdate(frequencySegment);
            }

            var monetarySegment = segment as MonetarySegment;
            if (monetarySegment != null)
            {
                return GetSegmentQuantityUpdate(monetarySegment);
            }

            return null;
        }

        private Update GetSegmentQuantityUpdate(RecencySegment segment)
        {
            var update = new Update(_userConnection, "SmrRecencySegment")
                .Set("Quantity", Column.Const(segment.Quantity))
                .Where("Id").IsEqual(Column.Const(segment.Id));
            return update;
        }

        private Update GetSegmentQuantityUpdate(FrequencySegment segment)
        {
            var update = new Update(_userConnection, "SmrFrequencySegment")
                .Set("Quantity", Column.Const(segment.Quantity))
                .Where("Id").IsEqual(Column.Const(segment.Id));
            return update;
        }

        private Update GetSegmentQuantityUpdate(MonetarySegment segment)
        {
            var update = new Update(_userConnection, "SmrMonetarySegment")
                .Set("Quantity", Column.Const(segment.Quantity))
                .Where("Id").IsEqual(Column.Const(segment.Id));
            return update;
        }
		
		/// <summary>
		/// Serves as the timer callback, so it takes an object. Failures to post are logged and
		/// swallowed so that reporting never stops the segmentation.
		/// </summary>
		private void SendMetrics(object metricsObj)
        {
			try
			{
				var metrics = (SegmentationMetrics)metricsObj;
				metrics.Send();
			}
			catch (Exception ex)
			{
				_logger.Error("RFM segmentation metric error", ex);
			}
		}

		/// <summary>
		/// Holds the counters for one segmentation run and turns them into a 0–100 progress value.
		/// </summary>
		private class SegmentationMetrics
        {
			public INotificationChannel NotificationChannel { get; }

			public SegmentationMetrics(INotificationChannel notificationChannel)
			{
				NotificationChannel = notificationChannel;
			}

			/// <summary>
			/// The weights add up to 100. Loading contacts gives 2 and loading segments gives 1.
			/// Another 90 is split between calculating and updating contacts, and 7 between
			/// counting and updating segments. The update shares are sized by how much actually
			/// needs updating. For example, with 1000 contacts of which 200 changed, updates get
			/// 200/1000*65 = 13 and calculation gets 77. With 30 segments of which 6 changed,
			/// updates get 1 and counting gets 6. When everything is done, 2+1+77+6+13+1 = 100.
			/// </summary>
			public int Progress
			{
				get
				{
					// A zero count is replaced by 1 so the divisions below never divide by zero.
					// An empty stage then simply contributes nothing.
					int contactsCount = this.ContactsCount > 0 ? this.ContactsCount : 1;
					int contactsForUpdateCount = this.ContactsForUpdateCount > 0 ? this.ContactsForUpdateCount : 1;
					int segmentsCount = this.SegmentsCount > 0 ? this.SegmentsCount : 1;
					int segmentsForUpdateCount = this.SegmentsForUpdateCount > 0 ? this.SegmentsForUpdateCount : 1;
					double contactsUpdatedPercent = (double)contactsForUpdateCount / contactsCount * 65;
					double segmentsUpdatedPercent = (double)(segmentsForUpdateCount) / segmentsCount * 5;
					double contactRFMCalculatedPercent = 90 - contactsUpdatedPercent;
					double segmentQuantityCalculatedPercent = 7 - segmentsUpdatedPercent;

					return (int)((this.ContactsCount > 0 ? 2 : 0) +
						(this.SegmentsCount > 0 ? 1 : 0) +
						this.ContactRFMCalculatedCount / (double)contactsCount * contactRFMCalculatedPercent +
						this.SegmentQuantityCalculatedCount / (double)segmentsCount * segmentQuantityCalculatedPercent +
						this.ContactsUpdatedCount / (double)contactsForUpdateCount * contactsUpdatedPercent +
						this.SegmentsUpdatedCount / (double)segmentsForUpdateCount * segmentsUpdatedPercent);
				}
			}
			public int ContactRFMCalculatedCount { get; set; }
			public int ContactsUpdatedCount { get; set; }
			public int ContactsCount { get; set; }
			public int ContactsForUpdateCount { get; set; }
			public int SegmentQuantityCalculatedCount { get; set; }
			public int SegmentsUpdatedCount { get; set; }
			public int SegmentsCount { get; set; }
			public int SegmentsForUpdateCount { get; set; }
			public bool Complete { get; set; }
			public bool Error { get; set; }
			
			/// <summary>
			/// Posts only the progress percentage and the two flags. The raw counters are not sent.
			/// </summary>
			public void Send()
			{
				var mes = new Message()
				{
					Progress = Progress,
					Complete = Complete,
					Error = Error
				};
				
				NotificationChannel.PostMessage("loyalty_rfm_segmentation", mes);
			}
			
			private class Message
			{
				public int Progress { get; set; }
				public bool Complete { get; set; }
				public bool Error { get; set; }
			}
		}
	}
}
