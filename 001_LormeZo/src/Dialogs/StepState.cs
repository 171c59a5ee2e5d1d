namespace LormeZo.Dialogs;

/// <summary>
/// States a step in the uninstall window's step list can take.
/// </summary>
public enum StepState
{
    Pending,
    Active,
    Done,
    Skipped,
    Warning,
}
