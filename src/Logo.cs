/*
 * Loads the embedded logo.ico at a requested pixel size, as a plain Bitmap or as an OLE picture
 * object for Office buttons. Picture caches one Icon per size for the life of the process and
 * hands out a copied icon handle each call, so the OLE picture and the cache never share a handle.
 * Both methods return null when the resource is missing or any step throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DordeZo.OutlookAddin
{
    /// <summary>The add-in's glyph, from the embedded logo.ico.</summary>
    public static class Logo
    {
        /// <summary>
        /// Filled only by Picture, keyed by pixel size; entries are never removed or disposed.
        /// </summary>
        private static readonly Dictionary<int, Icon> Icons = new Dictionary<int, Icon>();

        public static Bitmap Bitmap(int size)
        {
            try
            {
                using (var stream = typeof(Logo).Assembly.GetManifestResourceStream("logo.ico"))
                {
                    if (stream == null) return null;
                    // The Icon is disposed once ToBitmap has made its own bitmap, so nothing is
                    // cached here.
                    using (var icon = new Icon(stream, new Size(size, size)))
                        return icon.ToBitmap();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>An OLE picture of the glyph, for Office buttons.</summary>
        public static object Picture(int size)
        {
            try
            {
                Icon icon;
                if (!Icons.TryGetValue(size, out icon))
                {
                    using (var stream = typeof(Logo).Assembly.GetManifestResourceStream("logo.ico"))
                    {
                        if (stream == null) return null;
                        icon = new Icon(stream, new Size(size, size));
                        // Kept for the process: each picture gets its own copy.
                        Icons[size] = icon;
                    }
                }

                // The copy goes to the OLE picture, which destroys it when released (own is true
                // below), so the cached Icon's handle stays valid.
                IntPtr hIcon = CopyIcon(icon.Handle);
                if (hIcon == IntPtr.Zero) return null;

                var desc = new PictDesc
                {
                    Size = Marshal.SizeOf(typeof(PictDesc)),
                    Type = 3, // PICTYPE_ICON
                    Handle = hIcon,
                };
                Guid pictureDispIid = new Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB");
                // PreserveSig = false turns a failing HRESULT into an exception, which the catch
                // turns into null.
                return OleCreatePictureIndirect(ref desc, ref pictureDispIid, true);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>The copy is the picture's to destroy; the cached icon stays ours.</summary>
        [DllImport("user32.dll")]
        private static extern IntPtr CopyIcon(IntPtr icon);

        [DllImport("oleaut32.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        private static extern object OleCreatePictureIndirect(
            ref PictDesc desc, ref Guid iid, [MarshalAs(UnmanagedType.Bool)] bool own);

        /// <summary>
        /// Laid out to match PICTDESC; the two trailing ints stay zero for an icon.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PictDesc
        {
            public int Size;
            public int Type;
            public IntPtr Handle;
            public int Extra1;
            public int Extra2;
        }
    }
}
