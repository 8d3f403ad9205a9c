/*
 * Declares HelpPlacement, an enum of seven anchor positions (four corners, two edge centers and
 * the center), nested inside the static HelpPlacements class.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common{
  public static class HelpPlacements{
      public enum HelpPlacement{
        TopLeft,
        TopCenter,
        TopRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        Center
      };

  }
}
