/*
 * Draws on a window that uses desktop-composition glass, through raw GDI and UxTheme calls. Both
 * public methods follow the same pattern. They make a memory DC and select a 32-bit top-down DIB
 * section sized to the target rectangle into it. They draw into that bitmap, copy it to the real
 * DC with BitBlt, then deselect and free the GDI objects. FillBlackRegion copies the untouched,
 * zero-filled bitmap so the glass shows through. DrawTextOnGlass first renders themed text with a
 * glow into the bitmap, and it runs only while composition is on. The private structs mirror the
 * native layouts these calls expect.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.VisualStyles;

namespace JaldaRel.OutlookFoldersBackup
{
  partial class AeroToolbar
  {
    class AeroGlass
    {
      #region Draw Text using API
      /// <summary>
      /// Flags for DTTOPTS.dwFlags and for DrawThemeTextEx's text-format argument; they are OR-ed
      /// together, so each must be a distinct bit.
      /// </summary>
      const int DTT_COMPOSITED = 8192;
      const int DTT_GLOWSIZE = 2048;
      const int DT_SINGLELINE = 0x00000020;
      const int DT_CENTER = 0x00000001;
      const int DT_VCENTER = 0x00000004;
      const int DT_NOPREFIX = 0x00000800;

      /// <summary>
      /// BI_RGB marks uncompressed pixels, so a 32-bit bitmap needs no colour table.
      /// </summary>
      const int SRCCOPY = 0x00CC0020;
      const int BI_RGB = 0;
      const int DIB_RGB_COLORS = 0;
      #endregion

      [DllImport("dwmapi.dll")]
      static extern void DwmIsCompositionEnabled(ref int enabledptr);

      [DllImport("dwmapi.dll")]
      static extern void DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins margin);

      [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
      static extern IntPtr GetDC(IntPtr hWnd);
      [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
      static extern int SaveDC(IntPtr hdc);
      [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
      static extern bool RestoreDC(IntPtr hdc, int state);
      [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
      static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

      [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
      static extern IntPtr CreateCompatibleDC(IntPtr hDC);
      [DllImport("gdi32.dll", ExactSpelling = true)]
      static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
      [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
      static extern bool DeleteObject(IntPtr hObject);
      [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
      static extern bool DeleteDC(IntPtr hdc);

      [DllImport("gdi32.dll")]
      static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

      [DllImport("UxTheme.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
      static extern int DrawThemeTextEx(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, string text, int iCharCount, int dwFlags, ref RECT pRect, ref DTTOPTS pOptions);
      [DllImport("UxTheme.dll", ExactSpelling = true, SetLastError = true)]
      static extern int DrawThemeText(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, string text, int iCharCount, int dwFlags1, int dwFlags2, ref RECT pRect);


      [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
      static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, int ppvBits, IntPtr hSection, uint dwOffset);

      /// <summary>
      /// Returns false for any OS major version below 6 without calling into dwmapi.dll; otherwise
      /// any positive flag from DwmIsCompositionEnabled counts as enabled.
      /// </summary>
      private bool IsCompositionEnabled()
      {
        if (Environment.OSVersion.Version.Major < 6) return false;
        int compositionEnabled = 0;
        DwmIsCompositionEnabled(ref compositionEnabled);
        return compositionEnabled > 0 ? true : false;
      }

      /// <summary>
      /// Fills a region in a graphics surface with black respecting the alpha channel.
      /// This must be applied to a control's graphic's surface to avoid flickering while drawing text with an opaque background color.
      /// </summary>
      /// <param name="gph">The graphic's surface on which the region is located.</param>
      /// <param name="rgn">Is the area on the surface of the border which is going to be filled with black</param>
      public void FillBlackRegion(Graphics gph, Rectangle rgn)
      {
        // Win32 RECT stores edges, not a size, so width is right minus left and height is bottom
        // minus top.
        RECT winRect = new RECT();
        winRect.left = rgn.Left;
        winRect.right = rgn.Right;
        winRect.top = rgn.Top;
        winRect.bottom = rgn.Bottom;

        #region BitBlit
        // The HDC borrowed from the Graphics must go back through ReleaseHdc before that Graphics
        // is used again; this happens at the end even when SaveDC fails.
        IntPtr hdc = gph.GetHdc();
        IntPtr hdcmem = CreateCompatibleDC(hdc);

        IntPtr hbitmap = IntPtr.Zero, holdmap = IntPtr.Zero;

        BITMAPINFO dib = new BITMAPINFO();
        // A negative height makes the DIB top-down, so row 0 is the top line and the bitmap maps
        // onto the rectangle without flipping. Example: a rectangle from top 0 to bottom 30 gives
        // biHeight -30.
        dib.bmiHeader.biHeight = -(winRect.bottom - winRect.top);
        dib.bmiHeader.biWidth = winRect.right - winRect.left;
        dib.bmiHeader.biPlanes = 1;
        // biSize tells the API which header layout it is reading, so it must equal the marshalled
        // header size.
        dib.bmiHeader.biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
        // 32 bits per pixel. A new DIB section is zero-filled, so every pixel is black with alpha 0,
        // which the glass shows through.
        dib.bmiHeader.biBitCount = 32;
        dib.bmiHeader.biCompression = BI_RGB;

        // SaveDC records the memory DC's starting state so RestoreDC(-1) can undo the selections
        // before the DC is deleted; if saving fails, nothing is drawn.
        if (SaveDC(hdcmem) != 0)
        {
          // ppvBits is passed as 0, so no pointer to the pixel memory comes back; the pixels are
          // reached only through the DC.
          hbitmap = CreateDIBSection(hdcmem, ref dib, DIB_RGB_COLORS, 0, IntPtr.Zero, 0);
          if (hbitmap != IntPtr.Zero)
          {
            holdmap = SelectObject(hdcmem, hbitmap);
            // Copies the whole bitmap to the target at the rectangle's top-left corner, replacing
            // those pixels outright.
            BitBlt(hdc, winRect.left, winRect.top, winRect.right - winRect.left, winRect.bottom - winRect.top, hdcmem, 0, 0, SRCCOPY);
          }
          // Putting the original bitmap back releases hbitmap from the DC, so DeleteObject can
          // free it.
          SelectObject(hdcmem, holdmap);
          DeleteObject(hbitmap);
          RestoreDC(hdcmem, -1);
          DeleteDC(hdcmem);
        }
        gph.ReleaseHdc();
        #endregion
      }

      /// <summary>
      /// Draws a text using the visual styles font and color onto the control's surface with a glow (aka anti-aliasing) effect
      /// </summary>
      /// <param name="hwnd">The handle to the window to draw on.</param>
      /// <param name="text">The text to render.</param>
      /// <param name="font">The font to use for rendering.</param>
      /// <param name="ctlrct">Area of the control in which the text is placed.</param>
      /// <param name="iglowSize">Size of the glow (aka anti-aliasing) size. Valid values are 0..20</param>
      public void DrawTextOnGlass(IntPtr hwnd, string text, Font font, Rectangle ctlrct, int iglowSize)
      {
        #region Aero
        // When composition is off the method draws nothing and gives the caller no signal.
        if (!IsCompositionEnabled()) return;

        RECT wndrct = new RECT();
        RECT textrct = new RECT();

        // The target area grows by twice the glow size to the right and down so the halo fits.
        // Example: ctlrct at (10,5) sized 100x20 with glow 8 gives left 10, right 126, top 5,
        // bottom 41, which makes a 116x36 bitmap.
        wndrct.left = ctlrct.Left;
        wndrct.right = ctlrct.Right + 2 * iglowSize;
        wndrct.top = ctlrct.Top;
        wndrct.bottom = ctlrct.Bottom + 2 * iglowSize;

        // textrct is in bitmap coordinates and starts at x 7. In the example above it spans 7..116
        // across and 0..36 down, and DT_VCENTER centres the line within those 36 pixels.
        textrct.left = 7; textrct.top = 0; textrct.right = wndrct.right - wndrct.left; textrct.bottom = wndrct.bottom - wndrct.top;

        IntPtr hdc = GetDC(hwnd);
        IntPtr hdcmem = CreateCompatibleDC(hdc);
        IntPtr hbitmap = IntPtr.Zero, holdmap = IntPtr.Zero, hfontmem = IntPtr.Zero, holdfont = IntPtr.Zero;

        // Draws a single line, centred vertically; DT_NOPREFIX keeps '&' as a literal character
        // instead of an underline marker.
        int dwFlags = DT_SINGLELINE | DT_VCENTER | DT_NOPREFIX;

        BITMAPINFO dib = new BITMAPINFO();
        dib.bmiHeader.biHeight = -(wndrct.bottom - wndrct.top);
        dib.bmiHeader.biWidth = wndrct.right - wndrct.left;
        dib.bmiHeader.biPlanes = 1;
        dib.bmiHeader.biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
        dib.bmiHeader.biBitCount = 32;
        dib.bmiHeader.biCompression = BI_RGB;

        if (SaveDC(hdcmem) != 0)
        {
          hbitmap = CreateDIBSection(hdcmem, ref dib, DIB_RGB_COLORS, 0, IntPtr.Zero, 0);
          if (hbitmap != IntPtr.Zero)
          {
            holdmap = SelectObject(hdcmem, hbitmap);
            // ToHfont creates a new GDI font handle that this method owns and frees with
            // DeleteObject below; the previous font is kept so it can be put back first.
            hfontmem = font.ToHfont();
            holdfont = SelectObject(hdcmem, hfontmem);

            try
            {
              // The active caption part of the current visual style supplies the text look.
              // Constructing the renderer throws if that element is not defined, and the catch
              // only reports it through Trace.
              VisualStyleRenderer vsr = new VisualStyleRenderer(VisualStyleElement.Window.Caption.Active);
              DTTOPTS dTTOpts = new DTTOPTS();
              // dwSize must equal the marshalled struct size. The flags tell UxTheme to draw for
              // composition and to read iGlowSize.
              dTTOpts.dwSize = (uint)Marshal.SizeOf(typeof(DTTOPTS));
              dTTOpts.dwFlags = DTT_COMPOSITED | DTT_GLOWSIZE;
              dTTOpts.iGlowSize = iglowSize;

              // An iCharCount of -1 makes the API read the string up to its terminator.
              DrawThemeTextEx(vsr.Handle, hdcmem, 0, 0, text, -1, dwFlags, ref textrct, ref dTTOpts);

              // The whole bitmap, text and glow included, replaces the window pixels at wndrct in
              // one copy.
              BitBlt(hdc, wndrct.left, wndrct.top, wndrct.right - wndrct.left, wndrct.bottom - wndrct.top, hdcmem, 0, 0, SRCCOPY);
            }
            catch (Exception ex)
            {
              Trace.WriteLine(ex.Message);
            }

            // Both selections are undone before the bitmap and font are deleted, since objects
            // still selected into a DC cannot be freed.
            SelectObject(hdcmem, holdmap);
            SelectObject(hdcmem, holdfont);

            DeleteObject(hbitmap);
            DeleteObject(hfontmem);

            RestoreDC(hdcmem, -1);
            DeleteDC(hdcmem);
          }
        }
        // The window's DC from GetDC goes back to the window in every case.
        ReleaseDC(hwnd, hdc);
        #endregion
      }

      #region Structs

      /// <summary>
      /// The field order left, right, top, bottom matches the native MARGINS layout that
      /// DwmExtendFrameIntoClientArea reads by position.
      /// </summary>
      public struct Margins
      {
        public int m_Left;
        public int m_Right;
        public int m_Top;
        public int m_Buttom;
      }
      /// <summary>
      /// Mirrors the native DTTOPTS field by field; only dwSize, dwFlags and iGlowSize are filled,
      /// and the rest stay zero.
      /// </summary>
      private struct DTTOPTS
      {
        public uint dwSize;
        public uint dwFlags;
        public uint crText;
        public uint crBorder;
        public uint crShadow;
        public int iTextShadowType;
        public POINTAPI ptShadowOffset;
        public int iBorderSize;
        public int iFontPropId;
        public int iColorPropId;
        public int iStateId;
        public int fApplyOverlay;
        public int iGlowSize;
        public IntPtr pfnDrawTextCallback;
        public int lParam;
      }
      private struct POINTAPI
      {
        public int x;
        public int y;
      }
      private struct RECT
      {
        public int left;
        public int top;
        public int right;
        public int bottom;
      }
      /// <summary>
      /// With BI_RGB at 32 bits no palette is read, so the single RGBQUAD only completes the native
      /// layout.
      /// </summary>
      private struct BITMAPINFO
      {
        public BITMAPINFOHEADER bmiHeader;
        public RGBQUAD bmiColors;
      }
      private struct RGBQUAD
      {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;
      }
      /// <summary>
      /// Native bitmap header; fields left at zero, such as biSizeImage, are accepted for
      /// uncompressed bitmaps.
      /// </summary>
      private struct BITMAPINFOHEADER
      {
        public int biSize;
        public int biWidth;
        public int biHeight;
        public short biPlanes;
        public short biBitCount;
        public int biCompression;
        public int biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public int biClrUsed;
        public int biClrImportant;
      }
      #endregion

    }

    
  }
}
