// Stand-in for the device's Microsoft.WindowsCE.Forms assembly (.NET Compact Framework).
// It only holds the screen orientation: Angle0 at start; on the device setting it turned
// the screen, here it is only stored.
namespace Microsoft.WindowsCE.Forms
{
    public enum ScreenOrientation
    {
        Angle0 = 0,
        Angle90 = 90,
        Angle180 = 180,
        Angle270 = 270
    }

    public static class SystemSettings
    {
        public static ScreenOrientation ScreenOrientation { get; set; }
    }
}
