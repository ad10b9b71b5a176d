/*
 * Declares abstractions for reading the current time and filtering decimal values.
 */
using System;

namespace Dyno.Core.Helpers
{
    public interface IDateTimeProvider
    {
        DateTime Now { get; }
    }

    public interface IFilter
    {
        decimal FilterValue(decimal value);
    }
}
