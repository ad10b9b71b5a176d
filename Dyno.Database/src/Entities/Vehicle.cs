/*
 * Vehicle entity record: identity and description fields, dyno settings such as inertia, drive
 * type and engine RPM source, a link to driveline losses, timestamps and its sessions, plus a
 * helper that turns a sort key name into a property selector.
 */
using System;
using System.Collections.Generic;

namespace Dyno.Database.Entities;

public class Vehicle
{
    public int Id { get; set; }

    public string? Brand { get; set; }
    public string? Type { get; set; }
    public int? Year { get; set; }

    public string? EngineCode { get; set; }
    public string? TransmissionCode { get; set; }
    public string? NumberOfGears { get; set; }

    public string? LicensePlate { get; set; }
    public string? Vin { get; set; }
    public string? Customer { get; set; }

    public decimal Inertia { get; set; }

    public int DriveType { get; set; }

    public int EngineRpmSource { get; set; }

    public decimal EngineRpmRatio { get; set; }

    public int? DriveLineLossesId { get; set; }

    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// Maps a column name to a selector returning the boxed property; "License Plate" contains a
    /// space, unlike the property name, and a null or unrecognised key, such as "LicensePlate",
    /// falls back to sorting by Brand.
    /// </summary>
    public static Func<Vehicle, object> GetKeySelector(string? key) => key switch
    {
        "Brand" => (Vehicle x) => x.Brand,
        "Type" => (Vehicle x) => x.Type,
        "Year" => (Vehicle x) => x.Year,
        "EngineCode" => (Vehicle x) => x.EngineCode,
        "Vin" => (Vehicle x) => x.Vin,
        "License Plate" => (Vehicle x) => x.LicensePlate,
        "Customer" => (Vehicle x) => x.Customer,
        _ => (Vehicle x) => x.Brand!,
    };

    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<Session> Sessions { get; set; } = [];
}
