/*
 * Implements IDateTimeProvider by returning the local current time each time Now is read.
 */
using System;

namespace Dyno.Core.Helpers
{
	public class DateTimeProvider : IDateTimeProvider
	{
		public DateTime Now { get { return DateTime.Now; } }
	}
}
