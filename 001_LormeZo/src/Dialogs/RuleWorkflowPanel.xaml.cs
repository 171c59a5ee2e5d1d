using System.Windows;
using System.Windows.Controls;

namespace LormeZo.Dialogs;

/// <summary>
/// States a step in the guided rule workflow can take.
/// </summary>
public enum StepState
{
    Pending,
    Active,
    Done,
    Skipped,
    Warning,
}
