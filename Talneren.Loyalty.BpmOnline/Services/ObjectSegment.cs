using System;

namespace Talneren.Loyalty.BpmOnline.Services
{
	/// <summary>
	/// Object segment - one of the segments of the object.
	/// </summary>
	public class ObjectSegment
	{    
	/// <summary>
	/// Data schema name.
	/// </summary>
		public string Schema { get; set; }

	/// <summary>
	/// Data schema or object segment name.
	/// </summary>
		public string Name { get; set; }

	/// <summary>
	/// Object segment unique identifier.
	/// </summary>
		public Guid Id { get; set; }

	/// <summary>
	///  Unique identifier of the data type segment Object.
	/// </summary>
		public Guid Type { get; set; }
		/// <summary>
		/// Byte array data.
		/// </summary>
		public byte[] Data { get; set; }
	}
}
