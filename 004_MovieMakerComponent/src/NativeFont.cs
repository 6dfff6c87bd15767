/*
 * Builds a System.Drawing.Font by asking GDI for a bold, antialiased, ANSI-charset font of a given
 * face name and height, then converting the native handle into a managed font. GetFont is the only
 * public entry point: it calls CreateFont with flag values from the private enums, wraps the
 * handle with Font.FromHfont, and then frees the handle with DeleteObject. The caller gets success
 * as a bool and the font through the ref parameter.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace MovieMakerComponent
{
    public class NativeFont
    {
        /// <summary>
        /// Binding the A entry point means the face name is marshalled as an ANSI string.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateFontA")]
        private static extern int CreateFont(
            int nHeight, int nWidth, int nEscapement, int nOrientation,
            eFW fnWeight, int fdwItalic, int fdwUnderline, int fdwStrikeOut, int fdwCharSet,
            eOP fdwOutputPrecision, eCP fdwClipPrecision, eOQ fdwQuality,
            ePF fdwPitchAndFamily, string lpszFace
            );
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern int DeleteObject(int hObject);
        private const int ANSI_CHARSET = 0;
        /// <summary>
        /// CLIP_MASK (15) covers the low four bits that hold the precision values 0 to 2, while
        /// CLIP_LH_ANGLES, CLIP_TT_ALWAYS and CLIP_EMBEDDED sit above that mask as separate flags.
        /// </summary>
        private enum eCP
        {
            CLIP_CHARACTER_PRECIS = 1,
            CLIP_DEFAULT_PRECIS = 0,
            CLIP_EMBEDDED = 128,
            CLIP_LH_ANGLES = 16,
            CLIP_MASK = 15,
            CLIP_STROKE_PRECIS = 2,
            CLIP_TT_ALWAYS = 32,
        }
        /// <summary>
        /// Some names are aliases with the same value, such as FW_NORMAL and FW_REGULAR at 400.
        /// </summary>
        private enum eFW
        {
            FW_DONTCARE = 0,
            FW_THIN = 100,
            FW_EXTRALIGHT = 200,
            FW_ULTRALIGHT = 200,
            FW_LIGHT = 300,
            FW_NORMAL = 400,
            FW_REGULAR = 400,
            FW_MEDIUM = 500,
            FW_SEMIBOLD = 600,
            FW_DEMIBOLD = 600,
            FW_BOLD = 700,
            FW_EXTRABOLD = 800,
            FW_ULTRABOLD = 800,
            FW_HEAVY = 900,
            FW_BLACK = 900,
        }
        /// <summary>
        /// Returns true only when GDI gives a nonzero handle and FromHfont succeeds. On failure
        /// fntDet keeps whatever the caller passed in, and any exception from the conversion is
        /// swallowed and reported as false.
        /// </summary>
        public static bool GetFont(string sFontName, int iHeight, ref Font fntDet)
        {
            bool bRet = false;
            // Width 0 lets GDI pick a width that matches the height. A positive height asks for
            // cell height, and a negative one asks for character height.
            int hFont = CreateFont(iHeight, 0, 0, 0, eFW.FW_BOLD, 0, 0, 0, ANSI_CHARSET, eOP.OUT_DEFAULT_PRECIS,
                eCP.CLIP_DEFAULT_PRECIS, eOQ.ANTIALIASED_QUALITY, ePF.DEFAULT_PITCH, sFontName);
            // A zero handle means CreateFont failed, so there is nothing to convert or delete.
            if (hFont != 0)
            {
                try
                {
                    fntDet = Font.FromHfont(new IntPtr(hFont));
                    bRet = true;
                }
                catch (Exception)
                {
                }
                // FromHfont copies the font, so the GDI handle is no longer needed.
                DeleteObject(hFont);
            }
            return bRet;
        }
        private enum eOP
        {
            OUT_CHARACTER_PRECIS = 2,
            OUT_DEFAULT_PRECIS = 0,
            OUT_DEVICE_PRECIS = 5,
            OUT_OUTLINE_PRECIS = 8,
            OUT_RASTER_PRECIS = 6,
            OUT_STRING_PRECIS = 1,
            OUT_STROKE_PRECIS = 3,
            OUT_TT_ONLY_PRECIS = 7,
            OUT_TT_PRECIS = 4,
        }
        private enum eOQ
        {
            ANTIALIASED_QUALITY = 4,
            DEFAULT_QUALITY = 0,
            DRAFT_QUALITY = 1,
            NONANTIALIASED_QUALITY = 3,
            PROOF_QUALITY = 2,
        }
        /// <summary>
        /// Pitch values use the low bits and family values use multiples of 16, so one of each can
        /// be OR-ed together; for example, VARIABLE_PITCH | FF_SWISS gives 34.
        /// </summary>
        private enum ePF
        {
            DEFAULT_PITCH = 0,
            FIXED_PITCH = 1,
            VARIABLE_PITCH = 2,
            FF_DONTCARE = 0,
            FF_ROMAN = 16,
            FF_SWISS = 32,
            FF_MODERN = 48,
            FF_SCRIPT = 64,
            FF_DECORATIVE = 80,
        }
    }
}
