/*
 * Stores the Confetti string as one value under the current user's key, creating the key when
 * saving. Loading gives an empty string when the key or the value is missing, or when the value is
 * not a string.
 */
using Microsoft.Win32;
using DrareVia.Core.Unlock;

namespace DrareVia.Win.Helpers
{
    /// <summary>
    /// Keeps the unlock code under the current user's registry key of the program.
    /// </summary>
    public class RegistryConfettiRepository : IConfettiRepository
    {
        private const string KeyPath = @"Software\Raldavia Software\DrareVia";
        private const string ValueName = "Confetti";

        public void Save(string confetti)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                // A null is saved as empty, so Load cannot tell the two apart.
                key.SetValue(ValueName, confetti ?? string.Empty);
            }
        }

        public string Load()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(ValueName) as string ?? string.Empty;
            }
        }
    }
}
