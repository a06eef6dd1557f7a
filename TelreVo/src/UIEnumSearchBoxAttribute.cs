using System;

/// <summary>
/// Marks a string field that holds an enum member's name (a localization id); the editor offers a
/// searchable list of the names for it.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class UIEnumSearchBoxAttribute : Attribute
{
}
