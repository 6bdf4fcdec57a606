namespace SoldaTix.Network
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class GDI32.
    /// </summary>
    public static class GDI32
    {
        /// <summary>
        /// Deletes a logical pen, brush, font, bitmap, region or palette, freeing all system resources associated with the object.
        /// </summary>
        /// <param name="hObject">A handle to a logical pen, brush, font, bitmap, region, or palette.</param>
        /// <returns>true if the function succeeds.</returns>
        [DllImport("gdi32.dll")]
        #pragma warning disable S2878 // "DllImport" should not be used
        public static extern bool DeleteObject(IntPtr hObject);
        #pragma warning restore S2878 // "DllImport" should not be used
    }
}
