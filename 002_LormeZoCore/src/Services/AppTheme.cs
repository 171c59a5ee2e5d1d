/*
 * Three theme values: System, Light and Dark, numbered zero to two.
 */
namespace LormeZo.Core.Services;

public enum AppTheme
{
    System = 0,
    Light = 1,
    Dark = 2,
}
