namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Language info
    /// </summary>
    public class LanguageInfo
    {
        /// <summary>
        /// Gets or sets display content
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// Gets or sets value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets whether it's selected
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Returns string
        /// </summary>
        /// <returns>a string to display </returns>
        public override string ToString()
        {
            return this.Display;
        }
    }
}
