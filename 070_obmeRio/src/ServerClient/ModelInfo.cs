using System;

namespace obmeRio.ServerClient
{
	/// <summary>
	/// Revit model information
	/// </summary>
	public class ModelInfo
	{
		/// <summary>
		/// Path in the Revit Server storage (ex: "Project|partition2|level03.rvt")
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Model creation date.
		/// </summary>
		public string DateCreated { get; set; }

		/// <summary>
		/// Model modification date
		/// </summary>
		public string DateModified { get; set; }

		/// <summary>
		/// The name of the user who last modified the model
		/// </summary>
		public string LastModifiedBy { get; set; }

		/// <summary>
		/// Model GUID
		/// </summary>
		public Guid ModelGUID { get; set; }

		/// <summary>
		/// Model size in bytes
		/// </summary>
		public long ModelSize { get; set; }

		/// <summary>
		/// Support files – worksets and family library – total size in bytes
		/// </summary>
		public long SupportSize { get; set; }

		/// <summary>
		/// Convert creation date
		/// </summary>
		/// <returns></returns>
		public DateTime GetDateCreated()
		{
			return ConvertToDateTime(DateCreated);
		}

		/// <summary>
		/// Convert date modifitacion
		/// </summary>
		/// <returns></returns>
		public DateTime GetDateModified()
		{
			return ConvertToDateTime(DateModified);
		}

		/// <summary>
		/// This expects the "/Date(ms)/" form, optionally quoted. "/Date(1700000000000)/" is
		/// stripped to 1700000000000 milliseconds since the Unix epoch, and the result is in UTC.
		/// </summary>
		private DateTime ConvertToDateTime(string date)
		{
			date = date.Replace("/", string.Empty)
				.Replace("\"", string.Empty)
				.Replace("Date(", string.Empty)
				.Replace(")", string.Empty);

			// Throws if the input is null or if anything but a number remains after stripping,
			// such as an offset suffix.
			long times = long.Parse(date);
			var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(times);
			return dateTimeOffset.UtcDateTime;
		}
	}
}
