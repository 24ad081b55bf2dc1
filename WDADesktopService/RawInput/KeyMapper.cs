/*
 * Turns an integer key code into the name of the matching Windows Forms Keys value, so 65 becomes
 * "A".
 */
using System.Windows.Forms;

namespace WDADesktopService.RawInput
{
    public static class KeyMapper
    {
        /// <summary>
        /// Get the key name by its value
        /// </summary>
        /// <param name="value">Key value</param>
        /// <returns>Key's name</returns>
        public static string GetKeyName(int value)
        {
            return ((Keys)value).ToString();
        }
    }
}
