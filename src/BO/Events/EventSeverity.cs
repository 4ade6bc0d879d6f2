/*
 * Severity levels for events, listed from Low up to Critical.
 */
namespace Brarovo.Card.Domain.BO.Events
{
	public enum EventSeverity
	{
		Low,
		Medium,
		High,
		Critical
	}
}
