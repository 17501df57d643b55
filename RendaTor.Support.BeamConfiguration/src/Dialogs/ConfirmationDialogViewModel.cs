namespace RendaTor.Support.BeamConfiguration.Dialogs
{
    /// <summary>
    /// Question answered with Yes or No.
    /// </summary>
    public class ConfirmationDialogViewModel : DialogViewModel
    {
        private static readonly string[] YesNoButtons = { "Yes", "No" };

        public override string[] Buttons => YesNoButtons;
    }
}
