/*
 * Renders the 128 ASCII glyphs of a named font into a grid of 16 by 16 cells. The grid goes either
 * to the control's own paint surface as a preview, or to an offscreen bitmap that is saved as a
 * 32-bit TGA. OnPaint and SaveToTga both call fDrawFont, which builds a memory DC and bitmap,
 * draws with GDI through P/Invoke, and blits the result to the target DC. When saving, fDrawFont
 * also hands the bitmap to fSave, which flips it, copies one colour channel into alpha through
 * fCopyAlpha, and writes an 18-byte header followed by the raw pixels. Font and save failures go
 * out through the Error event, and timing traces go out through the Debug event while DebugMessage
 * is on.
 */
namespace MovieMakerComponent
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class FontToHudchars : Control
    {
        private const int FW_BOLD = 700;
        private const int ANSI_CHARSET = 0;
        private const int OUT_DEFAULT_PRECIS = 0;
        private const int CLIP_DEFAULT_PRECIS = 0;
        private const int ANTIALIASED_QUALITY = 4;
        private const int FF_DONTCARE = 0;
        private const int DEFAULT_PITCH = 0;
        private const int ETO_OPAQUE = 2;
        private const int SRCCOPY = 0xcc0020;
        /// <summary>
        /// Base path for the saved TGA; fSave strips ".tga" and ".pk3" from it and appends
        /// "_MovieMaker.tga".
        /// </summary>
        private string msSavePath = string.Empty;
        private string msFontName;
        private Size mszControl = new Size(0x100, 0x100);
        /// <summary>
        /// Default size used by the parameterless SaveToTga; 512 divided by 16 gives 32-pixel cells
        /// and a font 32 pixels high.
        /// </summary>
        private Size mszTGA = new Size(0x200, 0x200);
        /// <summary>
        /// Only the value 1 makes fInit add this control to the parent panel.
        /// </summary>
        private int DoPopup;
        /// <summary>
        /// Preview colours, text first and background second, taken from the control's ForeColor
        /// and BackColor in fInit.
        /// </summary>
        private Color[] mPvwColors = new Color[2];
        /// <summary>
        /// TGA colours are fixed as white text on black, which is what turns fCopyAlpha's channel
        /// copy into a usable coverage mask.
        /// </summary>
        private Color[] mTgaColors = new Color[2];
        /// <summary>
        /// When true and a TGA is being saved, fDrawFont also writes a file of character widths
        /// named after the font.
        /// </summary>
        private bool mbCreatesCwFile;
        private bool mbDebug;
        /// <summary>
        /// Tick value of the previous debug message, used to append the elapsed milliseconds to the
        /// next one.
        /// </summary>
        private int miDebugTime;
        /// <summary>
        /// Latched after the first failed timeGetTime call, so later calls go straight to
        /// Environment.TickCount.
        /// </summary>
        private bool mbTimeGetTimeError;
        /// <summary>
        /// Hidden control whose window DC is borrowed when fDrawFont gets no destination DC, as
        /// happens on the SaveToTga path.
        /// </summary>
        private Control mControlForDC = new Control();
        /// <summary>
        /// DoPopup is set before fInit because fInit reads it to decide whether to attach to the
        /// parent.
        /// </summary>
        public FontToHudchars(Panel parent, int popup)
        {
            this.DoPopup = popup;
            this.fInit(parent);
        }

        /// <summary>
        /// This overload leaves DoPopup at 0, so the control is not added to the parent; setting
        /// FontName refreshes it.
        /// </summary>
        public FontToHudchars(Panel parent, string sFontName)
        {
            this.fInit(parent);
            this.FontName = sFontName;
        }

        [DllImport("gdi32.dll", EntryPoint="CreateFontA")]
        private static extern int CreateFont(int nHeight, int nWidth, int nEscapement, int nOrientation, int fnWeight, int fdwItalic, int fdwUnderline, int fdwStrikeOut, int fdwCharSet, int fdwOutputPrecision, int fdwClipPrecision, int fdwQuality, int fdwPitchAndFamily, string lpszFace);
        [DllImport("user32.dll", EntryPoint="DrawTextA")]
        private static extern int DrawText(int hdc, string lpStr, int nCount, ref RECT lpRect, eDTF wFormat);
        private void fDebugPrint(string sMsg)
        {
            this.fDebugPrint(sMsg, false);
        }

        /// <summary>
        /// Sends sMsg with a trailing CRLF only when DebugMessage is on and a handler is attached.
        /// bClear starts a new timing run, so that message carries no elapsed time but the next one
        /// does: ticks of 1000 and then 1250 give the second message a " 250" suffix.
        /// </summary>
        private void fDebugPrint(string sMsg, bool bClear)
        {
            if (this.mbDebug)
            {
                int ticks = this.fGetTickCount();
                if (bClear)
                {
                    this.miDebugTime = 0;
                }
                else if (this.miDebugTime > 0)
                {
                    sMsg = sMsg + " " + Convert.ToString(ticks - this.miDebugTime);
                }
                this.miDebugTime = ticks;
                if (this.Debug != null)
                {
                    this.Debug(this, new DebugEventArgs(sMsg + "\r\n"));
                }
            }
        }

        [DllImport("gdi32.dll", EntryPoint="DeleteObject")]
        private static extern int DeleteObject(int hObject);
        [DllImport("gdi32.dll", EntryPoint="SelectObject")]
        private static extern int SelectObject(int hdc, int hObject);
        [DllImport("gdi32.dll", EntryPoint="SetTextColor")]
        private static extern int SetTextColor(int hdc, int crColor);
        [DllImport("gdi32.dll", EntryPoint="SetBkColor")]
        private static extern int SetBkColor(int hdc, int crColor);
        [DllImport("gdi32.dll", EntryPoint="ExtTextOutA")]
        private static extern int ExtTextOut(int hdc, int x, int y, int wOptions, ref RECT lpRect, string lpString, int nCount, int lpDx);
        [DllImport("user32.dll", EntryPoint="GetWindowDC")]
        private static extern int GetWindowDC(int hwnd);
        [DllImport("user32.dll", EntryPoint="GetDC")]
        private static extern int GetDC(int hwnd);
        [DllImport("user32.dll", EntryPoint="ReleaseDC")]
        private static extern int ReleaseDC(int hwnd, int hdc);
        [DllImport("gdi32.dll", EntryPoint="CreateCompatibleDC")]
        private static extern int CreateCompatibleDC(int hdc);
        [DllImport("gdi32.dll", EntryPoint="DeleteDC")]
        private static extern int DeleteDC(int hdc);
        [DllImport("gdi32.dll", EntryPoint="CreateCompatibleBitmap")]
        private static extern int CreateCompatibleBitmap(int hdc, int nWidth, int nHeight);
        [DllImport("gdi32.dll", EntryPoint="BitBlt")]
        private static extern int BitBlt(int hDestDC, int x, int y, int nWidth, int nHeight, int hSrcDC, int xSrc, int ySrc, int dwRop);
        [DllImport("user32.dll", EntryPoint="FillRect")]
        private static extern int FillRect(int hdc, ref RECT lpRect, int hBrush);
        [DllImport("gdi32.dll", EntryPoint="CreateSolidBrush")]
        private static extern int CreateSolidBrush(int crColor);
        public event ErrorEventHandler Error;
        public event DebugEventHandler Debug;
        /// <summary>
        /// Returns milliseconds from the multimedia timer, and switches to Environment.TickCount
        /// for good once that call throws.
        /// </summary>
        private int fGetTickCount()
        {
            int iRet = 0;
            if (!this.mbTimeGetTimeError)
            {
                try
                {
                    iRet = timeGetTime();
                }
                catch (Exception)
                {
                    this.mbTimeGetTimeError = true;
                    iRet = Environment.TickCount;
                }
            }
            else
            {
                iRet = Environment.TickCount;
            }
            return iRet;
        }

        [DllImport("winmm.dll", EntryPoint="timeGetTime")]
        private static extern int timeGetTime();
        /// <summary>
        /// In the second constructor this runs before FontName is set, so the preview colours come
        /// from the control's default ForeColor and BackColor.
        /// </summary>
        private void fInit(Panel parent)
        {
            this.mPvwColors[0] = this.ForeColor;
            this.mPvwColors[1] = this.BackColor;
            this.mTgaColors[0] = Color.White;
            this.mTgaColors[1] = Color.Black;
            Console.WriteLine("dfasdhsaojdasndaoshdosahdhasdnh    " + parent);
            if (this.DoPopup == 1)
            {
                parent.Controls.Add(this);
            }
        }

        /// <summary>
        /// Packs a colour into a Win32 COLORREF laid out as 0x00BBGGRR; for example R=255, G=128,
        /// B=0 gives 0x80FF.
        /// </summary>
        private int fColorToColorRef(Color clr)
        {
            return (((clr.B * 0x10000) + (clr.G * 0x100)) + clr.R);
        }

        /// <summary>
        /// Treats the buffer as 32-bit pixels stored B, G, R, X and sets each fourth byte to that
        /// pixel's blue byte. With white-on-black rendering, blue equals the antialiased
        /// brightness, so the background gets alpha 0 and glyph edges get partial alpha.
        /// </summary>
        private void fCopyAlpha(ref byte[] bytes)
        {
            for (int i = 3; i < bytes.Length; i += 4)
            {
                bytes[i] = bytes[i - 3];
            }
        }

        /// <summary>
        /// Draws into a temporary memory bitmap and then blits it to hdcDest; a zero hdcDest makes
        /// this method fetch the hidden control's window DC and release it at the end. The size is
        /// split into a 16 by 16 grid, so a 512 by 512 target gives 32-pixel cells and a 32-pixel
        /// font; only the top half of the grid receives glyphs.
        /// </summary>
        private void fDrawFont(int hdcDest, Size size, bool bSaveToTga, Color[] colors)
        {
            int iBlockHeight = size.Height / 0x10;
            int iBlockWidth = size.Width / 0x10;
            int iMaxWidth = 0;
            this.fDebugPrint("fDrawFont() enter", true);
            RECT rc = new RECT {
                Right = size.Width,
                Bottom = size.Height
            };
            int hwnd = 0;
            if (hdcDest == 0)
            {
                hwnd = this.mControlForDC.Handle.ToInt32();
                hdcDest = GetWindowDC(hwnd);
            }
            // The compatible bitmap takes the destination DC's format; selecting it into hdcTmp
            // makes all later drawing land in it.
            int hdcTmp = CreateCompatibleDC(hdcDest);
            int hBmpTmp = CreateCompatibleBitmap(hdcDest, size.Width, size.Height);
            SelectObject(hdcTmp, hBmpTmp);
            // Bold, antialiased and ANSI charset; a width of 0 lets GDI choose the width that
            // matches the height.
            int hFont = CreateFont(iBlockHeight, 0, 0, 0, FW_BOLD, 0, 0, 0, ANSI_CHARSET, OUT_DEFAULT_PRECIS, CLIP_DEFAULT_PRECIS, ANTIALIASED_QUALITY, DEFAULT_PITCH | FF_DONTCARE, this.msFontName);
            // A zero handle means font creation failed: the Error event fires and nothing is
            // drawn, but the DC and bitmap are still freed below.
            if (hFont == 0)
            {
                this.fRaiseError(new Exception("invalid font"));
            }
            else
            {
                int hOldFont = SelectObject(hdcTmp, hFont);
                int colRef = this.fColorToColorRef(colors[0]);
                int colRefBg = this.fColorToColorRef(colors[1]);
                // The brush first fills the whole bitmap with the background colour, so empty
                // cells match it.
                int hBrush = CreateSolidBrush(colRefBg);
                FillRect(hdcTmp, ref rc, hBrush);
                SetBkColor(hdcTmp, colRefBg);
                SetTextColor(hdcTmp, colRef);
                FileStream stream = null;
                BinaryWriter writer = null;
                // The width file is created in the current directory, named after the font.
                bool bWriteAscii = bSaveToTga && this.mbCreatesCwFile;
                if (bWriteAscii)
                {
                    stream = new FileStream(this.msFontName + ".cw", FileMode.Create);
                    writer = new BinaryWriter(stream);
                }
                // Measures all 256 codes even though only 128 are drawn, so a written width file
                // always holds 256 bytes.
                for (int i = 0; i <= 0xff; i++)
                {
                    // A fresh empty RECT is needed each time because DT_CALCRECT reads the
                    // rectangle as input and returns the text's extent in Right, which leaves
                    // Right as the glyph width.
                    rc = new RECT();
                    DrawText(hdcTmp, Convert.ToString((char) i), 1, ref rc, eDTF.DT_NOPREFIX | eDTF.DT_CALCRECT | eDTF.DT_LEFT);
                    if (rc.Right > iMaxWidth)
                    {
                        iMaxWidth = rc.Right;
                    }
                    // Two pixels are added to each width, matching the 2-pixel left inset used
                    // when drawing. Codes 128 and above are stored as a fixed width of 32, and
                    // each width is written as a single byte, so values above 255 wrap.
                    rc.Right += 2;
                    if (bWriteAscii)
                    {
                        if (i >= 0x80)
                        {
                            rc.Right = 0x20;
                        }
                        writer.Write((byte) rc.Right);
                    }
                }
                if (bWriteAscii)
                {
                    writer.Close();
                }
                RECT rc2 = new RECT();
                // Only codes 0-127 are drawn, filling the top 8 of the 16 rows.
                for (int i = 0; i < 0x80; i++)
                {
                    // Code 65 with 32-pixel cells falls in column 65 % 16 = 1 and row 65 / 16 = 4,
                    // so its cell starts at x=32, y=128.
                    rc.Left = (i % 0x10) * iBlockWidth;
                    rc.Top = (i / 0x10) * iBlockHeight;
                    rc.Right = rc.Left + iBlockWidth;
                    rc.Bottom = rc.Top + iBlockHeight;
                    // ETO_OPAQUE paints each glyph with the background colour behind it.
                    ExtTextOut(hdcTmp, rc.Left + 2, rc.Top, ETO_OPAQUE, ref rc2, Convert.ToString((char) i), 1, 0);
                }
                // The previous font is selected back into the DC before the new one is deleted,
                // because a font still selected in a DC should not be deleted.
                SelectObject(hdcTmp, hOldFont);
                DeleteObject(hFont);
                // Copies the finished grid to the destination, which is the paint DC for a preview
                // or the borrowed window DC for a save.
                BitBlt(hdcDest, 0, 0, size.Width, size.Height, hdcTmp, 0, 0, SRCCOPY);
                // fSave reads hBmpTmp, so it has to run before that bitmap is deleted below.
                if (bSaveToTga)
                {
                    this.fDebugPrint("fDrawFont() - before fSave()");
                    this.fSave(hBmpTmp, size);
                }
                DeleteObject(hBrush);
                this.fDebugPrint("fDrawFont() - leave");
            }
            DeleteDC(hdcTmp);
            DeleteObject(hBmpTmp);
            // hwnd is nonzero only when this method borrowed the window DC itself.
            if (hwnd != 0)
            {
                ReleaseDC(hwnd, hdcDest);
            }
        }

        /// <summary>
        /// With no handler attached, the exception is dropped.
        /// </summary>
        private void fRaiseError(Exception exc)
        {
            if (this.Error != null)
            {
                this.Error(this, new ErrorEventArgs(exc));
            }
        }

        /// <summary>
        /// Builds an uncompressed 32-bit true-colour TGA; the header fields left at zero mean no
        /// image ID, no colour map and a bottom-left origin.
        /// </summary>
        private void fSave(int hBmp, Size size)
        {
            TGA_Header th = new TGA_Header {
                bpp = 0x20,
                w = (ushort) size.Width,
                h = (ushort) size.Height,
                ImageType = (byte) IMAGETYPE.IMAGETYPE_COLOR
            };
            this.fDebugPrint("fSave() - before byte array");
            Bitmap bmp = Image.FromHbitmap(new IntPtr(hBmp));
            // A TGA with a bottom-left origin stores rows bottom to top, while the bitmap stores
            // them top to bottom; Rotate180FlipX amounts to a vertical flip that reverses the row
            // order.
            bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
            try
            {
                byte[] bytes = this.fGetBmpBytes(bmp);
                this.fCopyAlpha(ref bytes);
                this.fDebugPrint("fSave() - before write()");
                string file = this.msSavePath;
                // For example, a SavePath of "fonts\hud.pk3" becomes "fonts\hud_MovieMaker.tga";
                // every occurrence of the two extensions is removed, not only a trailing one.
                file = file.Replace(".tga", "");
                file = file.Replace(".pk3", "");
                using (FileStream oStream = new FileStream(file + "_MovieMaker.tga", FileMode.Create))
                {
                    BinaryWriter oWriter = new BinaryWriter(oStream);
                    oWriter.Write(th.ToByteArray());
                    oWriter.Write(bytes);
                    oWriter.Close();
                }
            }
            catch (Exception exception)
            {
                this.fRaiseError(exception);
            }
            bmp.Dispose();
        }

        /// <summary>
        /// Locks the bitmap as 32bpp, so each pixel is 4 bytes and Stride times Height covers the
        /// whole image: 2048 × 512 = 1,048,576 bytes for a 512 by 512 bitmap.
        /// </summary>
        private byte[] fGetBmpBytes(Bitmap bmp)
        {
            BitmapData bmpDat = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            int arraysize = bmpDat.Stride * bmp.Height;
            byte[] bytes = new byte[arraysize];
            Marshal.Copy(bmpDat.Scan0, bytes, 0, arraysize);
            bmp.UnlockBits(bmpDat);
            return bytes;
        }

        /// <summary>
        /// Previews at the control's current size with the preview colours and writes no file; it
        /// is skipped until a font name is set.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.msFontName != null)
            {
                Graphics g = e.Graphics;
                this.fDrawFont(g.GetHdc().ToInt32(), this.Size, false, this.mPvwColors);
                // GetHdc has to be paired with ReleaseHdc before the Graphics object is used again
                // by the base paint.
                g.ReleaseHdc();
            }
            base.OnPaint(e);
        }

        public void SaveToTga()
        {
            this.SaveToTga(this.mszTGA);
        }

        /// <summary>
        /// Draws white on black into an offscreen DC at the given size and writes the TGA; does
        /// nothing when no font name is set.
        /// </summary>
        public void SaveToTga(Size size)
        {
            if (this.msFontName != null)
            {
                this.fDrawFont(0, size, true, this.mTgaColors);
            }
        }

        public void setSize(Size size)
        {
            base.Size = size;
        }

        public string FontName
        {
            get
            {
                return this.msFontName;
            }
            set
            {
                // Refresh repaints at once, so the preview shows the new font.
                this.msFontName = value;
                this.Refresh();
            }
        }
        public string SavePath
        {
            get
            {
                return this.msSavePath;
            }
            set
            {
                this.msSavePath = value;
            }
        }
        public bool DebugMessage
        {
            get
            {
                return this.mbDebug;
            }
            set
            {
                this.mbDebug = value;
            }
        }
        /// <summary>
        /// DT_CALCRECT makes DrawText measure without drawing; DT_NOPREFIX stops '&amp;' being
        /// treated as a mnemonic marker.
        /// </summary>
        private enum eDTF
        {
            DT_LEFT = 0,
            DT_CALCRECT = 0x400,
            DT_NOPREFIX = 0x800
        }

        /// <summary>
        /// Matches the Win32 RECT layout of four 32-bit integers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            internal int Left;
            internal int Top;
            internal int Right;
            internal int Bottom;
        }

        /// <summary>
        /// Pack=1 keeps the fields unpadded, so the marshaled size is the 18-byte TGA header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct TGA_Header
        {
            public byte NumIden;
            public byte ColorMapType;
            public byte ImageType;
            public ushort colourmapstart;
            public ushort colourmaplength;
            public byte colourmapbits;
            public ushort OrigX;
            public ushort OrigY;
            public ushort w;
            public ushort h;
            public byte bpp;
            public byte ImageDes;
            /// <summary>
            /// Pins a new buffer of the header size and marshals the struct into it, with fields in
            /// declaration order and multi-byte values little-endian.
            /// </summary>
            public byte[] ToByteArray()
            {
                byte[] result = new byte[THSize.Size];
                GCHandle h = GCHandle.Alloc(result, GCHandleType.Pinned);
                Marshal.StructureToPtr(this, h.AddrOfPinnedObject(), false);
                h.Free();
                return result;
            }
        }

        /// <summary>
        /// TGA image type codes; fSave uses only IMAGETYPE_COLOR, which is uncompressed true
        /// colour.
        /// </summary>
        private enum IMAGETYPE
        {
            IMAGETYPE_MAPPED = 1,
            IMAGETYPE_COLOR = 2,
            IMAGETYPE_GRAY = 3,
            IMAGETYPE_MAPPED_RLE = 9,
            IMAGETYPE_COLOR_RLE = 10,
            IMAGETYPE_GRAY_RLE = 11
        }

        /// <summary>
        /// Computes the marshaled header size once, in the static constructor, for ToByteArray to
        /// size its buffer.
        /// </summary>
        internal sealed class THSize
        {
            public static int _size;
            static THSize()
            {
                _size = Marshal.SizeOf(typeof(TGA_Header));
            }

            public static int Size
            {
                get
                {
                    return _size;
                }
            }
        }

        /// <summary>
        /// Message holds the text exactly as handed to handlers, including the trailing CRLF added
        /// by fDebugPrint.
        /// </summary>
        public class DebugEventArgs : EventArgs
        {
            public string Message = string.Empty;
            public DebugEventArgs(string sMsg)
            {
                this.Message = sMsg;
            }
        }
        public delegate void DebugEventHandler(object sender, DebugEventArgs e);
    }
}
