namespace Brarovo.Card.Domain.BO
{
	public enum ActivityStatus
	{
		Active,
		Inactive,
		Deactivated
	}

	public enum LegalPosition
	{
		/// <summary>
		/// Natural person, i. e. "HKP"
		/// </summary>
		Natural,
		/// <summary>
		/// Legal person, i. e. "LTD"
		/// </summary>
		Legal
	}

	public enum EntitiesUpdateType
	{
		Simple,
		EntitiesImport,
		OfflineProcessing
	}

	public enum ServiceRequestStatus
	{
		Processed,
		Aborted
	}

	public enum ServiceRequestType
	{
		Online,
		Offline
	}

	/// <summary>
	/// Values start at 1, so a default-initialised IntervalType (zero) matches none of the named
	/// members.
	/// </summary>
	public enum IntervalType
	{
		Day = 1,
		Week = 2,
		Month = 3,
		Year = 4
	}
}
