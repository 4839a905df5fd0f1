/*
 * A user control that turns the top strip of its parent form into glass and lets the user drag the
 * form by it. Show stores the form and checks the OS version, colour depth and composition. It
 * then extends the frame down by the control's height and adds a Paint handler that blacks out the
 * control. The mouse handlers move the stored form by the pointer's screen delta between events.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace JaldaRel.OutlookFoldersBackup
{
  partial class AeroToolbar : UserControl
  {
    public AeroToolbar()
    {
      InitializeComponent();
    }

    Form _parentForm;

    #region aero
    [DllImport("dwmapi.dll")]
    static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref AeroGlass.Margins margin);
    [DllImport("dwmapi.dll")]
    static extern int DwmIsCompositionEnabled(ref bool en);

    public bool Show(Form parentForm)
    {
      // Set first, so the toolbar drags its form even without glass.
      _parentForm = parentForm;

      // aero glass is available starting from Vista
      if (Environment.OSVersion.Version.Major < 6)
      {
        return false;
      }

      // aero glass is unavailable, if any monitor is not in 32b color
      if (Screen.AllScreens.Count(s => s.BitsPerPixel != 32) > 0)
      {
          return false;
      }
      bool dwmEnabled = false;
      // Unlike the two checks above, this one throws instead of returning false; a failing HRESULT
      // and a disabled flag both lead here.
      if (DwmIsCompositionEnabled(ref dwmEnabled) != 0 || !dwmEnabled) {
        throw new Exception("Desktop composition is disabled");
      }

      #region Do Aero Magic
      AeroGlass.Margins margin = new AeroGlass.Margins();
      margin.m_Buttom = 0;
      margin.m_Left = 0;
      margin.m_Right = 0;
      // Only the top margin is set, to the toolbar's height, so the glass covers exactly that
      // strip; at the designer height of 30, the top 30 client pixels become glass.
      margin.m_Top = Height;
      DwmExtendFrameIntoClientArea(_parentForm.Handle, ref margin);

      var aero = new AeroGlass();

      // Each call to Show adds another handler; on every repaint the control's surface is filled
      // with transparent black so the glass shows through.
      this.Paint += (sender, e) =>
      {
          try
          {
              aero.FillBlackRegion(e.Graphics, _parentForm.ClientRectangle);
          }
          catch (Exception ex)
          {
              Trace.WriteLine(ex.ToString());
          }
      };
      #endregion
      return true;
    }
    #endregion

    #region Move Form
    /// <summary>
    /// _mouseDown and _startPoint carry drag state between events; _startPoint is in screen
    /// coordinates.
    /// </summary>
    private Boolean _mouseDown = false;
    private Point _startPoint;

    private void AeroToolbar_MouseDown(object sender, MouseEventArgs e)
    {
      // Only the left button starts a drag.
      if (e.Button != MouseButtons.Left) return;
      _mouseDown = true;
      _startPoint = Control.MousePosition;
    }

    private void AeroToolbar_MouseUp(object sender, MouseEventArgs e)
    {
      _mouseDown = false;
    }

    private void AeroToolbar_MouseMove(object sender, MouseEventArgs e)
    {
      try
      {
        if (!_mouseDown) return;

        // Example: a start of (100,100) and a pointer now at (110,95) move the form by (+10,-5).
        // _startPoint then becomes (110,95), so the next move is measured from there rather than
        // from where the drag began.
        var delta = new Point(Control.MousePosition.X - _startPoint.X, Control.MousePosition.Y - _startPoint.Y);

        _parentForm.Location = new Point(_parentForm.Location.X + delta.X, _parentForm.Location.Y + delta.Y);
        _startPoint = Control.MousePosition;
      }
      catch (Exception ex)
      {
          Trace.WriteLine(ex.ToString());
      }
    }
    #endregion
  }
}
