/*
 * Defines a single-method contract that pages implement to receive a notification once shown.
 */
namespace LormeZo
{
    public interface IPage
    {
        void OnShown();
    }
}
