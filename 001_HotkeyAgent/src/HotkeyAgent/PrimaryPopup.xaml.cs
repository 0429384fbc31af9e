/*
 * Popup window that is centered on a screen point. The pixel point is divided by the window's
 * device transform scale, and then half the window's size is subtracted.
 */
using System.Windows;
using System.Windows.Media;

namespace HotkeyAgent;

public partial class PrimaryPopup
{
  public PrimaryPopup()
  {
    InitializeComponent();
  }

  public void MoveToPointDpiAware(System.Drawing.Point p)
  {
    var source = PresentationSource.FromVisual(this);
    var scaleX = source?.CompositionTarget?.TransformToDevice.M11 ?? 96;
    var scaleY = source?.CompositionTarget?.TransformToDevice.M22 ?? 96;
    Left = p.X / scaleX - ActualWidth / 2;
    Top = p.Y / scaleY - ActualHeight / 2;
  }
}
