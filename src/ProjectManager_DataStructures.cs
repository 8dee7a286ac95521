#region Sort types

// Defines in which order are projects sorted.

public enum ProjectSortType
{
    /// <summary>
    /// Title is the default (zero) sort order.
    /// </summary>
    Title,
    Author,
    ModificationDate,
    CreationDate,
    Color
}

#endregion

#region Interaction mode

// Defines different modes of a project card interactivity.

public enum ProjectInteractionMode
{
    /// <summary>
    /// Usage is the default value (zero) for an unset interaction mode.
    /// </summary>
    Usage,
    Selection,
    LongPress
}

#endregion
