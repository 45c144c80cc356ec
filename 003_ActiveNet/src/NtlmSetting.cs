/*
 * Reads the machine's LMCompatibilityLevel from the registry when constructed. ShowWarning is set
 * true for levels 3 to 5, and any other value, including -1 when the value is absent, leaves it
 * false.
 */
namespace ActiveNet
{
    internal class NtlmSetting
    {
        private bool _showWarning;

        public bool ShowWarning
        {
            get { return _showWarning; }
            set { _showWarning = value; }
        }

        internal NtlmSetting()
        {
            // -1 is the default returned when the value is absent; the stored value must be a
            // DWORD for the int cast to work.
            int ntlmLevel = (int)Microsoft.Win32.Registry.GetValue(
                "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\LSA", "LMCompatibilityLevel", -1);

            if (ntlmLevel >= (int)NtlmLevel.Level3_NTLM2 && ntlmLevel <= (int)NtlmLevel.Level5_RefuseLM_NTLM)
            {
                _showWarning = true;
            }
        }

        /// <summary>
        /// Names the LMCompatibilityLevel values 0 to 5; only the bounds 3 and 5 are tested.
        /// </summary>
        private enum NtlmLevel
        {
            Level0_LM_NTLM = 0,
            Level1_NTLM2_IF_NEGOTIATED = 1,
            Level2_NTLM = 2,
            Level3_NTLM2 = 3,
            Level4_RefuseLM = 4,
            Level5_RefuseLM_NTLM = 5
        }
    }
}
