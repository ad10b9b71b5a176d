/*
 * Observable view model for one vehicle, converted from and back to the database Vehicle entity.
 * The entity constructor copies every field and casts the stored integers for drive type and
 * engine RPM source to their enums. ToEntity casts them back, so enum members and stored integers
 * must keep the same values. The generated properties raise change notifications when they are
 * set, so edits reach bound views.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models.Enums;
using Dyno.Database.Entities;

namespace Dyno.UI.Views;

public partial class VehicleViewModel : ObservableObject
{
    #region Observable Properties

    /// <summary>
    /// ToEntity copies Id back unchanged. It is 0 for a view model built with the parameterless
    /// constructor.
    /// </summary>
    [ObservableProperty]
    public partial int Id { get; set; }
    [ObservableProperty]
    public partial string Brand { get; set; }
    [ObservableProperty]
    public partial string Type { get; set; }
    [ObservableProperty]
    public partial int? Year { get; set; }
    [ObservableProperty]
    public partial string EngineCode { get; set; }
    [ObservableProperty]
    public partial string TransmissionCode { get; set; }
    [ObservableProperty]
    public partial string NumberOfGears { get; set; }
    [ObservableProperty]
    public partial string LicensePlate { get; set; }
    [ObservableProperty]
    public partial string Vin { get; set; }
    [ObservableProperty]
    public partial string Customer { get; set; }
    [ObservableProperty]
    public partial DriveType DriveType { get; set; }
    [ObservableProperty]
    public partial decimal Inertia { get; set; }
    [ObservableProperty]
    public partial EngineRpmSource EngineRpmSource { get; set; }
    /// <summary>
    /// New vehicles start with a ratio of 1, and the entity constructor overwrites it.
    /// </summary>
    [ObservableProperty]
    public partial decimal EngineRpmRatio { get; set; } = 1;
    /// <summary>
    /// Not edited here; kept so saving the vehicle keeps its drive line losses run.
    /// </summary>
    [ObservableProperty]
    public partial int? DriveLineLossesId { get; set; }

    #endregion

    public VehicleViewModel() { }
    /// <summary>
    /// The enum casts are unchecked. An integer with no matching member is kept as that number, and
    /// ToEntity writes it back unchanged.
    /// </summary>
    public VehicleViewModel(Vehicle entity)
    {
        Id = entity.Id;
        Brand = entity.Brand;
        Type = entity.Type;
        Year = entity.Year;
        EngineCode = entity.EngineCode;
        TransmissionCode = entity.TransmissionCode;
        NumberOfGears = entity.NumberOfGears;
        LicensePlate = entity.LicensePlate;
        Vin = entity.Vin;
        Customer = entity.Customer;
        Inertia = entity.Inertia;
        EngineRpmSource = (EngineRpmSource)entity.EngineRpmSource;
        EngineRpmRatio = entity.EngineRpmRatio;
        DriveType = (DriveType)entity.DriveType;
        DriveLineLossesId = entity.DriveLineLossesId;
    }

    public Vehicle ToEntity()
    {
        return new Vehicle
        {
            Id = Id,
            Brand = Brand,
            Type = Type,
            Year = Year,
            EngineCode = EngineCode,
            TransmissionCode = TransmissionCode,
            NumberOfGears = NumberOfGears,
            LicensePlate = LicensePlate,
            Vin = Vin,
            Customer = Customer,
            Inertia = Inertia,
            EngineRpmSource = (int)EngineRpmSource,
            EngineRpmRatio = EngineRpmRatio,
            DriveType = (int)DriveType,
            DriveLineLossesId = DriveLineLossesId
        };
    }

    /// <summary>
    /// Joins brand, type, engine code and customer. Null parts become empty and leave extra spaces:
    /// Brand "A", Type "B", EngineCode null and Customer "C" give "A B  - C".
    /// </summary>
    public string AsLabel()
    {
        return $"{Brand} {Type} {EngineCode} - {Customer}";
    }
}
