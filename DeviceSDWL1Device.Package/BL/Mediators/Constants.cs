namespace DeviceSDWL1Device.BL.Mediators
{
    /// <summary>
    /// Product type codes used by the mediators: EC (2) shows zero follow and OX (3) shows pressure
    /// correction; Zero is the value that SetDefaultValue clears.
    /// </summary>
    internal struct DetectorInfoConstants
    {
        /// <summary>
        /// Common value 0
        /// </summary>
        public const int Zero = 0;

        /// <summary>
        /// Product type EC
        /// </summary>
        public const int ProductTypeEC = 2;

        /// <summary>
        /// Product type OX
        /// </summary>
        public const int ProductTypeOX = 3;
    }

    internal struct MainMenuConstants
    {
        /// <summary>
        /// Common zero for widget value.
        /// </summary>
        public const int Zero = 0;
        /// <summary>
        /// Common One for widget value.
        /// </summary>
        public const int One = 1;

        /// <summary>
        /// Common two for widget value.
        /// </summary>
        public const int Two = 2;

        /// <summary>
        /// Common Three for widget value.
        /// </summary>
        public const int Three = 3;
    }

    internal struct SwitchDeviceType
    {
        public const int IRIImageDefinition = 1;
        public const int IECImageDefinition = 2;
        public const int IOXImageDefinition = 3;
    }

    /// <summary>
    /// Values written to reset_energy_left: 1 asks for a reset and 0 asks for none.
    /// </summary>
    internal struct ResetEnergyLeft
    {
        public const int ResetEnable = 1;
        public const int ResetDisable = 0;
    }

    /// <summary>
    /// String forms, kept for comparing with values that arrive as text.
    /// </summary>
    internal struct ValidityConstants
    {
        /// <summary>
        /// Common Validity one.
        /// </summary>
        public const string ValidityOne = "1";

        /// <summary>
        /// Common validity two.
        /// </summary>
        public const string ValidityTwo = "2";

        /// <summary>
        /// Common validity three.
        /// </summary>
        public const string ValidityThree = "3";
    }
}
