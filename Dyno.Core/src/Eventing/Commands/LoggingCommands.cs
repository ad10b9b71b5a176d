/*
 * Four messages without properties; the type alone starts or stops logging or a losses
 * measurement.
 */
using Dyno.Database.Entities;

namespace Dyno.Core.Eventing.Commands;

public class StartLogging : Message
{
}

public class StopLogging : Message
{
}


public class StartLossesMeasurement : Message
{
}

public class StopLossesMeasurement : Message
{
}
