namespace Mibelix.Banco.Wizard
{
    /// <summary>
    /// Nummern der Knöpfe für MibelixWizard.EnableButton
    /// </summary>
    public static class MibelixWizardButton
    {
        public const int BACK = 0;
        public const int NEXT = 1;
        public const int FINISH = 2;
        public const int CLOSE = 3;
    }
}
