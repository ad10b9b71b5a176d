/*
 * Editable, bindable copy of a session. Name and Description raise change notifications, the other
 * members are plain properties, and ToEntity builds a new Session from the current values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Database.Entities;

namespace Dyno.UI.Views;

public partial class SessionViewModel : ObservableObject
{
    public SessionViewModel()
    {

    }

    public SessionViewModel(Session entity)
    {
        Id = entity.Id;
        Number = entity.Number;
        Name = entity.Name;
        Description = entity.Description;
        InternalDescription = entity.InternalDescription;
    }

    public int Id { get; set; }
    [ObservableProperty]
    private string _name;
    [ObservableProperty]
    private string _description;
    public int Number { get; set; }
    public string InternalDescription { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// CreatedAt and UpdatedAt are neither read from the entity nor written back.
    /// </summary>
    public Session ToEntity()
    {
        return new Session
        {
            Id = Id,
            Name = Name,
            Number = Number,
            Description = Description,
            InternalDescription = InternalDescription,
        };
    }

    /// <summary>
    /// For Name "Dyno day" and Description "Baseline" this gives "Dyno day - Baseline".
    /// </summary>
    public string AsLabel() => Name + " - " + Description;

    /// <summary>
    /// Both fields must contain at least one non-whitespace character.
    /// </summary>
    public bool IsValid()
    {
        return !string.IsNullOrWhiteSpace(Name) && 
               !string.IsNullOrWhiteSpace(Description);
    }
}
