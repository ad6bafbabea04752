// Stands in for the Windows Runtime: Windows.Graphics.Display.
using System;

namespace Windows.Graphics.Display
{
    [Flags]
    public enum DisplayOrientations
    {
        None = 0,
        Landscape = 1,
        Portrait = 2,
        LandscapeFlipped = 4,
        PortraitFlipped = 8,
    }

    public sealed class DisplayInformation
    {
        private DisplayInformation()
        {
        }

        /// <summary>
        /// Only stored here; Windows applies it to rotation.
        /// </summary>
        public static DisplayOrientations AutoRotationPreferences { get; set; }
    }
}
