/*
 * Declares a dialog prompt contract with one parameterless Close method.
 */
namespace DraroBex.DialogWindowPrompts
{
    public interface IDialogWindowPrompt
    {
        void Close();
    }
}
