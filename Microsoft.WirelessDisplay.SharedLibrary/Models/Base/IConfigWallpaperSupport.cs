namespace Microsoft.WirelessDisplay.SharedLibrary.Models.Base
{
    /// <summary>
    /// Support for config wallpaper
    /// </summary>
    interface IConfigWallpaperSupport
    {
        /// <summary>
        /// Change image to the correct size
        /// </summary>
        /// <param name="image">Original image</param>
        /// <returns>Resized image</returns>
        byte[] ChangeImageSize(byte[] image);

    }
}
